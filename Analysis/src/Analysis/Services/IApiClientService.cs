using System.Text.Json.Nodes;
using MainService.Shared.Dtos.Common;

namespace Analysis.Services;

/// <summary>
/// API 通用请求（带 Token）
/// </summary>
public interface IApiClientService
{
    /// <summary>退出登录</summary>
    Task<JsonObject> LogOutAsync(CancellationToken cancellationToken = default);

    /// <summary>Get 请求</summary>
    Task<ResponseDto<T>> GetAsync<T>(string relativeUrl, CancellationToken cancellationToken = default);

    /// <summary>Post 请求</summary>
    Task<ResponseDto<T>> PostAsync<T, TRequest>(string relativeUrl, TRequest data, CancellationToken cancellationToken = default);

    /// <summary>Delete 请求</summary>
    Task<ResponseDto<T>> DeleteAsync<T>(string relativeUrl, CancellationToken cancellationToken = default);

    /// <summary>带请求体的 Delete 请求</summary>
    Task<ResponseDto<T>> DeleteAsync<T, TRequest>(string relativeUrl, TRequest data, CancellationToken cancellationToken = default);

    /// <summary>Put 请求</summary>
    Task<ResponseDto<T>> PutAsync<T, TRequest>(string relativeUrl, TRequest data, CancellationToken cancellationToken = default);

    /// <summary>无请求体的 Put 请求</summary>
    Task<ResponseDto<T>> PutAsync<T>(string relativeUrl, CancellationToken cancellationToken = default);
}
