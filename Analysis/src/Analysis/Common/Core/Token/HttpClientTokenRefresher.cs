/*
 * Exchanges an access/refresh token pair for a new pair by posting both as JSON to the configured
 * refresh URL through the "NoTokenClient" named client. Input problems, unexpected HTTP errors,
 * unreadable or incomplete bodies, timeouts and other exceptions all end in a logged null. A 400
 * or 401 status, or a body whose Data is missing or not Succeeded, instead throws
 * RefreshTokenRejectedException. A dedicated catch rethrows that exception so the final catch-all
 * cannot turn it into null. Logs identify the refresh token only by its last six characters.
 */
using Analysis.Common.Core.Token;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Text;
using System.Net;
using System.Text.Json;
using MainService.Shared.Dtos.Auth;
using MainService.Shared.Dtos.Common;

namespace Analysis.Common.Core.Token;

/// <summary>
/// 基于HttpClient的令牌刷新执行器实现（Core内置默认实现）
/// </summary>
/// <remarks>
/// <para>使用独立的`NoTokenClient`实例（无Token注入、无刷新逻辑），复用现有JsonConfig序列化规则</para>
/// </remarks>
public class HttpClientTokenRefresher : ITokenRefresher
{
    /// <summary>
    /// A client is created from this factory on every call rather than held in a field.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly TokenServiceOptions _options;
    private readonly ILogger<HttpClientTokenRefresher> _logger;

    /// <summary>
    /// 创建HttpClientTokenRefresher实例
    /// </summary>
    /// <param name="httpClientFactory">HttpClient工厂，必须注册名为“NoTokenClient”的客户端</param>
    /// <param name="options">令牌刷新配置选项，包含刷新令牌请求地址</param>
    /// <param name="logger">可选日志实例，未传递时使用空实现</param>
    public HttpClientTokenRefresher(
        IHttpClientFactory httpClientFactory,
        TokenServiceOptions options,
        ILogger<HttpClientTokenRefresher>? logger = null)
    {
        // Both dependencies fail fast at construction, so RefreshAsync never has to check them for
        // null.
        _httpClientFactory = httpClientFactory
            ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _options = options
            ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? NullLogger<HttpClientTokenRefresher>.Instance;
    }

    /// <inheritdoc />
    public async Task<(string AccessToken, string RefreshToken)?> RefreshAsync(string accessToken, string refreshToken)
    {
        // 入参校验
        if(string.IsNullOrWhiteSpace(refreshToken))
        {
            // The refresh token is checked first, so when both tokens are blank only this warning
            // is written.
            _logger.LogWarning("刷新令牌失败：RefreshToken为空，无法发起刷新请求");
            return null;
        }

        if(string.IsNullOrWhiteSpace(accessToken))
        {
            _logger.LogWarning("刷新令牌失败：AccessToken为空，无法发起刷新请求");
            return null;
        }

        // 对RefreshToken脱敏，生成用于日志排查的标识字符串
        var refreshTokenDesensitize = refreshToken.Length > 6 ? refreshToken.Substring(refreshToken.Length - 6) : refreshToken;
        
        // Each log line below carries only the token suffix. For example, a token ending in
        // "9fK2xQ" logs as "9fK2xQ", and a token of six or fewer characters is logged whole.
        try
        {
            // 构建请求参数
            var httpClient = _httpClientFactory.CreateClient("NoTokenClient");
            // Both the current access token and the refresh token go in the body, so the request
            // cannot be built from the refresh token alone.
            var requestBody = new RefreshTokenRequestDto { AccessToken = accessToken, RefreshToken = refreshToken };
            var requestContent = new StringContent(JsonSerializer.Serialize(requestBody, JsonConfig.DefaultJsonOptions), Encoding.UTF8, "application/json");

            _logger.LogInformation("开始发起刷新令牌请求，RefreshToken脱敏标识：{RefreshTokenDesensitize}", refreshTokenDesensitize);
            // Timeouts and network failures are not returned as responses. They surface as
            // exceptions and are handled by the catch blocks below.
            var response = await httpClient.PostAsync(_options.RefreshTokenUrl, requestContent);
            // The body is read before the status check so that it can be put into the rejection
            // message or the error log on failure.
            var responseContent = await response.Content.ReadAsStringAsync();

            // 处理HTTP非200响应
            if(!response.IsSuccessStatusCode)
            {
                // 400/401：Refresh Token被服务端拒绝，属于永久性失败（或AT结构异常拒绝无法解析Claims），抛出异常由服务层转换为LogoutCategory.RefreshRejected
                if(response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // This throw happens inside the try block and reaches the rethrowing catch
                    // below. The message carries the numeric code and raw body, for example
                    // "(401)".
                    throw new RefreshTokenRejectedException(
                        $"刷新令牌被服务端拒绝（{(int)response.StatusCode}）：{responseContent}");
                }

                // 其他HTTP错误状态码，返回null
                _logger.LogError("刷新令牌HTTP请求失败，RefreshToken脱敏标识：{RefreshTokenDesensitize}，状态码：{StatusCode}，服务端响应：{ResponseContent}",
                    refreshTokenDesensitize, response.StatusCode, responseContent);
                // Any other failure status, such as 500 or 503, returns null instead of throwing,
                // so the caller sees it the same way as a timeout.
                return null;
            }

            // 解析业务响应：ResponseDto是统一包裹模型，Data为LoginOrRefreshTokenResponseDto
            var responseDto = System.Text.Json.JsonSerializer.Deserialize<ResponseDto<LoginOrRefreshTokenResponseDto>>(responseContent, JsonConfig.DefaultJsonOptions);
            // Deserialize returns null only for a literal JSON null body. A malformed body throws
            // JsonException instead, which the catch below turns into null.
            if(responseDto == null)
            {
                _logger.LogError("刷新令牌响应反序列化失败，RefreshToken脱敏标识：{RefreshTokenDesensitize}，服务端响应：{ResponseContent}", refreshTokenDesensitize, responseContent);
                return null;
            }

            // Data为null或业务失败（刷新失败是永久性故障，抛RefreshTokenRejectedException）
            if(responseDto.Data == null || !responseDto.Data.Succeeded)
            {
                // When Data itself is absent there is no message to forward, so this fixed
                // fallback text is used.
                var failMsg = responseDto.Data?.Message ?? "服务端未返回失败信息";
                throw new RefreshTokenRejectedException($"刷新令牌业务拒绝：{failMsg}");
            }

            // 校验双Token完整性：AccessToken和RefreshToken均不能为空
            if(string.IsNullOrWhiteSpace(responseDto.Data.AccessToken) || string.IsNullOrWhiteSpace(responseDto.Data.RefreshToken))
            {
                // Succeeded with a blank token counts as a soft failure, so it is logged and
                // returns null rather than being treated as a rejection.
                var tokenMsg = responseDto.Data.Message ?? "Token获取失败，服务端返回空的AccessToken/RefreshToken";
                _logger.LogError("刷新令牌成功但返回空Token，RefreshToken脱敏标识：{RefreshTokenDesensitize}，错误信息：{TokenError}", refreshTokenDesensitize, tokenMsg);
                return null;
            }

            // Only the length of the new access token is logged, never its value.
            _logger.LogInformation("刷新令牌成功，RefreshToken脱敏标识：{RefreshTokenDesensitize}，新AccessToken长度：{ATLength} bytes",
                refreshTokenDesensitize, responseDto.Data.AccessToken.Length);
            return (responseDto.Data.AccessToken, responseDto.Data.RefreshToken);
        }
        // 超时异常单独捕获
        catch(TaskCanceledException ex) when(ex.InnerException is TimeoutException)
        {
            // The filter only matches cancellations caused by a TimeoutException. Any other
            // TaskCanceledException falls through to the catch-all below.
            _logger.LogError(ex, "刷新令牌请求超时，RefreshToken脱敏标识：{RefreshTokenDesensitize}", refreshTokenDesensitize);
            return null;
        }
        // JSON反序列化异常单独捕获
        catch(System.Text.Json.JsonException ex)
        {
            // This catches only errors from deserializing the response body. Serializing the
            // request uses the same options but comes before the network call.
            _logger.LogError(ex, "刷新令牌响应反序列化异常，RefreshToken脱敏标识：{RefreshTokenDesensitize}", refreshTokenDesensitize);
            return null;
        }
        catch(RefreshTokenRejectedException)
        {
            // 永久性刷新失败异常必须重新抛出，不被下面的通用catch(Exception)吞掉，确保服务层能够识别并抛LogoutCategory.RefreshRejected
            throw;
        }
        // 兜底异常捕获
        catch(Exception ex)
        {
            // Any exception not matched above, including network errors from PostAsync, ends here
            // and returns null.
            _logger.LogError(ex, "刷新令牌发生未预期异常，RefreshToken脱敏标识：{RefreshTokenDesensitize}", refreshTokenDesensitize);
            return null;
        }
    }
}
