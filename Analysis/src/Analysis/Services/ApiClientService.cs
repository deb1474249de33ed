/*
 * Sends authenticated JSON requests to a backend API and turns every outcome into a
 * ResponseDto<T>. Each public verb method passes ExecuteRequestAsync a lambda that builds and
 * sends one request. ExecuteRequestAsync first requires a non-blank access token, then runs the
 * lambda under the shared retry policy. It converts success bodies, HTTP errors, timeouts and
 * other exceptions into a ResponseDto<T> with Succeeded, Errors and StatusCode. Only cancellation
 * requested by the caller escapes as an exception, while LogOutAsync throws ApiException when its
 * result is unsuccessful.
 */
using Analysis.Interface;
using Analysis.Common.Core.Token;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using MainService.Shared.Dtos.Common;

namespace Analysis.Services;

/// <summary>
/// API 通用请求实现
/// </summary>
public class ApiClientService : IApiClientService, ITransientDependency
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ITokenService _tokenService;
    private readonly ILogger<ApiClientService> _logger;
    /// <summary>
    /// Built once in the constructor and reused by every request this instance makes.
    /// </summary>
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    /// <summary>
    /// Used both for request bodies and for response parsing: property names are written in
    /// camelCase and matched case-insensitively when read.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    // Created per request, so a BaseUrl changed by a backup-domain sign-in applies to clients made before it.
    private HttpClient _httpClient => _httpClientFactory.CreateClient("TokenClient");

    public ApiClientService(IHttpClientFactory httpClientFactory, ITokenService tokenService,
        ILogger<ApiClientService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _tokenService = tokenService;
        _logger = logger;

        // Retries a thrown HttpRequestException or a response with status 500 or above, up to 3
        // times after the first attempt. The waits are 2^attempt seconds (2, 4 and 8), so there
        // are at most 4 sends and 14 seconds of waiting. A 4xx response is returned at once
        // without retrying.
        _retryPolicy = Policy.Handle<HttpRequestException>()
            .OrResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode && (int)r.StatusCode >= 500)
            .WaitAndRetryAsync(3,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryCount, context) =>
                {
                    // Result is null when the attempt threw, and Exception is null when it
                    // returned a 5xx response, hence the null-conditional access on both.
                    _logger.LogWarning("API 请求重试 {RetryCount}，等待 {Timespan}秒。状态码: {StatusCode}, 异常: {ExceptionMessage}",
                        retryCount, timespan.TotalSeconds, outcome.Result?.StatusCode, outcome.Exception?.Message);
                    // 丢弃的响应在重试前释放
                    outcome.Result?.Dispose();
                });
    }

    /// <summary>
    /// 退出登录
    /// </summary>
    /// <returns>响应结果</returns>
    public async Task<JsonObject> LogOutAsync(CancellationToken cancellationToken = default)
    {
        var relativeUrl = "api/auth/logout";
        // Sends no body; a failed result becomes an ApiException carrying the Errors text and
        // status code.
        var response = await ExecuteRequestAsync<JsonObject>(() => _httpClient.PostAsync(relativeUrl, null, cancellationToken), cancellationToken);
                
        if (!response.Succeeded)
        {
            throw new ApiException(response.Errors!, response.StatusCode);
        }
        return response.Data!;
    }

    /// <summary>
    /// Get 请求
    /// </summary>
    /// <typeparam name="T">返回数据类型</typeparam>
    /// <param name="relativeUrl">相对路径</param>
    /// <returns>响应结果</returns>
    public async Task<ResponseDto<T>> GetAsync<T>(string relativeUrl, CancellationToken cancellationToken = default)
    {
        // A lambda is passed rather than a started task so the retry policy can make a fresh call
        // on each attempt.
        return await ExecuteRequestAsync<T>(() => _httpClient.GetAsync(relativeUrl, cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Post 请求
    /// </summary>
    /// <typeparam name="T">返回数据类型</typeparam>
    /// <typeparam name="TRequest">请求参数类型</typeparam>
    /// <param name="relativeUrl">相对路径</param>
    /// <returns>响应结果</returns>
    public async Task<ResponseDto<T>> PostAsync<T,TRequest>(string relativeUrl, TRequest data, CancellationToken cancellationToken = default)
    {
        return await ExecuteRequestAsync<T>(() => _httpClient.PostAsJsonAsync(relativeUrl, data, _jsonOptions, cancellationToken), cancellationToken);
    }
    
    /// <summary>
    /// Delete 请求
    /// </summary>
    /// <typeparam name="T">返回数据类型</typeparam>
    /// <param name="relativeUrl">相对路径</param>
    /// <returns>响应结果</returns>
    public async Task<ResponseDto<T>> DeleteAsync<T>(string relativeUrl, CancellationToken cancellationToken = default)
    {
        return await ExecuteRequestAsync<T>(() => _httpClient.DeleteAsync(relativeUrl,cancellationToken),cancellationToken);
    }
    
    public async Task<ResponseDto<T>> DeleteAsync<T, TRequest>(string relativeUrl, TRequest data, CancellationToken cancellationToken = default)
    {
        // The request is built in a local function so each retry gets a new HttpRequestMessage,
        // because HttpClient refuses to send the same message instance twice.
        HttpRequestMessage CreateRequest() => new HttpRequestMessage(HttpMethod.Delete, relativeUrl)
        {
            Content = JsonContent.Create(data, options: _jsonOptions)
        };

        return await ExecuteRequestAsync<T>(() => _httpClient.SendAsync(CreateRequest(), cancellationToken), cancellationToken);
    }

    /// <summary>
    /// 使用 JSON 格式发送 PUT 请求
    /// </summary>
    /// <typeparam name="T">响应数据类型</typeparam>
    /// <typeparam name="TRequest">请求数据类型</typeparam>
    /// <param name="relativeUrl">相对路径</param>
    /// <param name="data">请求数据</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>响应结果</returns>
    public async Task<ResponseDto<T>> PutAsync<T, TRequest>(string relativeUrl, TRequest data,
        CancellationToken cancellationToken = default)
    {
        return await ExecuteRequestAsync<T>(() => _httpClient.PutAsJsonAsync(relativeUrl, data, _jsonOptions, cancellationToken), cancellationToken);
    }
    
    /// <summary>
    /// 使用 JSON 格式发送 PUT 请求
    /// </summary>
    /// <typeparam name="T">响应数据类型</typeparam>
    /// <param name="relativeUrl">相对路径</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>响应结果</returns>
    public async Task<ResponseDto<T>> PutAsync<T>(string relativeUrl,
        CancellationToken cancellationToken = default)
    {
        // Sends a PUT with no content, creating a new message per attempt for the same reason as
        // the DELETE overload with a body.
        HttpRequestMessage CreateRequest() => new HttpRequestMessage(HttpMethod.Put, relativeUrl);
        return await ExecuteRequestAsync<T>(
            () => _httpClient.SendAsync(CreateRequest(), cancellationToken),
            cancellationToken);
    }

    /// <summary>
    /// 统一处理请求流程
    /// </summary>
    private async Task<ResponseDto<T>> ExecuteRequestAsync<T>(Func<Task<HttpResponseMessage>> requestAction, CancellationToken cancellationToken)
    {
        try
        {
            // Forces a token refresh before every request, and a blank token stops the request
            // with a 401 result before anything is sent.
            var token = await _tokenService.GetAccessTokenAsync(forceRefresh: true);
            if (string.IsNullOrWhiteSpace(token))
            {
                _logger.LogWarning("请求被拦截：本地未找到有效 Token");
                return new ResponseDto<T>
                {
                    Succeeded = false,
                    Errors = "用户未登录或凭证已过期，请重新登录",
                    StatusCode = 401
                };
            }
        }
        catch (Exception ex)
        {
            // Any failure while getting the token is reported as 500, and the request is not
            // attempted.
            _logger.LogError(ex, "获取 Token 时发生异常");
            return new ResponseDto<T>
            {
                Succeeded = false,
                Errors = "认证服务异常",
                StatusCode = 500
            };
        }

        try
        {
            // The policy yields the last response after any retries, and the using statement
            // disposes it on every path below once the body has been read.
            using var httpResponse = await _retryPolicy.ExecuteAsync(requestAction);
            if (httpResponse.IsSuccessStatusCode)
            {
                var dto = await httpResponse.Content.ReadFromJsonAsync<ResponseDto<T>>(_jsonOptions, cancellationToken);
                // A body that deserializes to null, such as the literal JSON null, gives a failed
                // DTO with no status code set.
                return dto ?? new ResponseDto<T> { Succeeded = false, Errors = "响应为空" };
            }

            // HTTP 错误处理
            var errorContent = await httpResponse.Content.ReadAsStringAsync(cancellationToken);
            // Default message: a 404, for example, gives "HTTP Error 404: Not Found". It is
            // replaced below when the body parses as a ResponseDto with non-empty Errors.
            var errorMsg = $"HTTP Error {(int)httpResponse.StatusCode}: {httpResponse.ReasonPhrase}";

            if (!string.IsNullOrEmpty(errorContent))
            {
                try
                {
                    var standardError = JsonSerializer.Deserialize<ResponseDto<T>>(errorContent, _jsonOptions);
                    if (standardError is not null && !string.IsNullOrEmpty(standardError.Errors))
                    {
                        errorMsg = standardError.Errors;
                    }
                }
                catch (JsonException)
                {
                    // An error body that is not JSON keeps the default message, and the raw text
                    // is only logged.
                    _logger.LogWarning("错误响应不是有效的 JSON，内容: {Content}", errorContent);
                }
            }

            _logger.LogError("API 请求失败: {StatusCode}, {Content}", httpResponse.StatusCode, errorContent);

            return new ResponseDto<T>
            {
                Succeeded = false,
                Errors = errorMsg,
                StatusCode = (int)httpResponse.StatusCode
            };
        }
        catch (TaskCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // 请求被调用方主动取消，向上传播让调用方感知
            _logger.LogInformation("API 请求被调用方主动取消");
            // The when filter separates caller cancellation, which is rethrown here, from
            // HttpClient timeouts. Timeouts also surface as TaskCanceledException but leave the
            // caller's token unsignalled.
            throw;
        }
        catch (TaskCanceledException)
        {
            // 内部超时
            _logger.LogWarning("API 请求超时");
            // A timeout is reported as 408, so callers handle it like any other failed response.
            return new ResponseDto<T> { Succeeded = false, Errors = "请求超时，请检查网络连接", StatusCode = 408 };
        }
        catch (Exception ex)
        {
            // Catches deserialization and other errors. The exception message is appended to the
            // Errors text, and StatusCode keeps the DTO's default.
            _logger.LogError(ex, "API 客户端发生未处理异常");
            return new ResponseDto<T>
            {
                Succeeded = false,
                Errors = "系统异常: " + ex.Message
            };
        }
    }
}
/// <summary>
/// API 异常类
/// </summary>
/// <param name="message">异常信息</param>
/// <param name="statusCode">状态码</param>
public class ApiException(string message, int statusCode) : Exception(message)
{
    /// <summary>
    /// 状态码
    /// </summary>
    public int StatusCode { get; } = statusCode;
}
