/*
 * Fetches the currently active broadcasts through the injected API client and turns a failed
 * ResponseDto into an ApiException.
 */
using MainService.Shared.Apis;
using MainService.Shared.Dtos.System;
using Analysis.Interface;

namespace Analysis.Services;

/// <summary>
/// 广播 API 客户端
/// </summary>
public class BroadcastApiClient : IBroadcastApiClient, ITransientDependency
    {
        private readonly IApiClientService _apiClient;

        public BroadcastApiClient(IApiClientService apiClient)
        {
            _apiClient = apiClient;
        }

        /// <summary>
        /// 获取有效广播列表
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns></returns>
        public async Task<List<BroadcastDto>> GetActiveAsync(CancellationToken cancellationToken = default)
        {
            // This goes through the same token check and retry handling as any other GET on the
            // injected client.
            var result = await _apiClient.GetAsync<List<BroadcastDto>>("api/broadcast/active", cancellationToken);
            if (!result.Succeeded)
            {
                throw new ApiException(result.Errors!, result.StatusCode);
            }
            // A successful response with null Data becomes an empty list, so callers never receive
            // null.
            return result.Data ?? new List<BroadcastDto>();
        }
    }
