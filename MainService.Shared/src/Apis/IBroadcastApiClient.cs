using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MainService.Shared.Dtos.System;

namespace MainService.Shared.Apis;

/// <summary>
/// 广播 API
/// </summary>
public interface IBroadcastApiClient
{
    /// <summary>获取有效广播列表</summary>
    Task<List<BroadcastDto>> GetActiveAsync(CancellationToken cancellationToken = default);
}
