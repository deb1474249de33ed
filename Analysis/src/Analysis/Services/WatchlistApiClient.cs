using Analysis.Interface;

namespace Analysis.Services;

/// <summary>
/// 自选股 API 客户端
/// </summary>
public interface IWatchlistApiClient
{
}

/// <summary>
/// 自选股 API 客户端实现
/// </summary>
public class WatchlistApiClient : IWatchlistApiClient, ITransientDependency
{
}
