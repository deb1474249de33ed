/*
 * Reads JWT claims without checking the signature. ParsePayload splits the token on dots, decodes
 * the middle segment from base64url and deserializes it into JwtPayload. Each of the three expiry
 * helpers calls ParsePayload and compares the exp claim, read as Unix seconds, with the current
 * UTC time. If parsing fails, GetRemainingExpirySeconds returns null, while IsExpired and
 * IsNearExpiry return true.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Analysis.Common.Core.Token;

/// <summary>
/// JWT 解析器实现（Core 内置默认实现）
/// </summary>
public class JwtParser : IJwtParser
{
    // JsonSerializerOptions配置，和API层保持一致
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        AllowTrailingCommas = true
    };
    
    private readonly ILogger<JwtParser> _logger;

    /// <summary>
    /// 创建 JwtParser 实例
    /// </summary>
    /// <param name="logger">可选日志实例，未传递时使用空实现</param>
    public JwtParser(ILogger<JwtParser>? logger = null)
    {
        _logger = logger ?? NullLogger<JwtParser>.Instance;
    }

    /// <inheritdoc />
    public JwtPayload? ParsePayload(string token)
    {
        // A blank token returns null without any log entry, unlike the malformed cases below.
        if(string.IsNullOrWhiteSpace(token))
        {
            return null;
        }

        // 拆分JWT三段：Header.Payload.Signature
        var segments = token.Split('.');
        // "a.b" fails here with two segments. "h.p." still has three segments, because an empty
        // signature is never examined.
        if(segments.Length != 3)
        {
            _logger.LogWarning("JWT 格式错误，不是三段式结构");
            return null;
        }

        try
        {
            // 标准化Base64 Payload：从URL安全Base64转换为标准Base64
            var base64String = segments[1].Replace('-', '+').Replace('_', '/');
            // 计算需要的padding（=符号数量）
            var padding = base64String.Length % 4;
            // For example, a 22-character segment gives 22 % 4 = 2, so two '=' are added to reach
            // 24. A remainder of 1 becomes three '=', which is still invalid, so the
            // FormatException catch receives it.
            if(padding > 0)
            {
                base64String = base64String.PadRight(base64String.Length + (4 - padding), '=');
            }

            // 解码并解析Payload
            var payloadBytes = Convert.FromBase64String(base64String);
            var payloadJson = Encoding.UTF8.GetString(payloadBytes);
            // Claim names match case-insensitively. Any missing claim keeps its default, so a
            // missing exp becomes 0, which is the 1970 epoch. A literal "null" payload returns
            // null.
            return System.Text.Json.JsonSerializer.Deserialize<JwtPayload>(payloadJson, _jsonOptions);
        }
        catch(FormatException ex)
        {
            _logger.LogError(ex, "JWT Payload Base64 解码失败");
            return null;
        }
        catch(System.Text.Json.JsonException ex)
        {
            _logger.LogError(ex, "JWT Payload JSON 解析失败");
            return null;
        }
    }

    /// <inheritdoc />
    public long? GetRemainingExpirySeconds(string token)
    {
        try
        {
            // ParsePayload handles its own decode errors. This catch covers the rest, such as the
            // ArgumentOutOfRangeException that FromUnixTimeSeconds throws for an exp outside the
            // DateTimeOffset range.
            var payload = ParsePayload(token);
            if(payload == null)
            {
                return null;
            }

            // 转换Unix时间戳到UTC时间，计算剩余有效期
            var expiryTime = DateTimeOffset.FromUnixTimeSeconds(payload.Expires).UtcDateTime;
            // The result is negative once the token has expired; for example, exp 100 seconds ago
            // gives -100. The cast truncates toward zero, so 59.9 seconds left becomes 59.
            return (long)(expiryTime - DateTime.UtcNow).TotalSeconds;
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "获取 Token 剩余有效期失败");
            return null;
        }
    }

    /// <inheritdoc />
    public bool IsExpired(string token)
    {
        try
        {
            var payload = ParsePayload(token);
            if(payload == null)
            {
                return true; // 解析失败视为已过期
            }

            var expiryTime = DateTimeOffset.FromUnixTimeSeconds(payload.Expires).UtcDateTime;
            // A token whose exp equals the current instant already counts as expired.
            return expiryTime <= DateTime.UtcNow;
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "检查 Token 是否过期失败，判定为过期");
            return true; // 异常时视为过期，更安全
        }
    }

    /// <inheritdoc />
    public bool IsNearExpiry(string token, TimeSpan? threshold = null)
    {
        try
        {
            var payload = ParsePayload(token);
            if(payload == null)
            {
                return true; // 解析失败视为即将过期
            }

            var thresholdValue = threshold ?? TimeSpan.FromMinutes(5); // 默认阈值5分钟
            var expiryTime = DateTimeOffset.FromUnixTimeSeconds(payload.Expires).UtcDateTime;
            var remaining = expiryTime - DateTime.UtcNow;
            // The second condition only matters for a negative threshold. For example, with a
            // threshold of -1 minute and 30 seconds already past expiry, the first test fails but
            // the second returns true.
            return remaining <= thresholdValue || remaining <= TimeSpan.Zero;
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "检查 Token 是否即将过期失败，判定为即将过期");
            return true; // 异常时视为即将过期，更安全
        }
    }
}

/// <summary>
/// JWT Payload 实体类（Core 层本地定义，与 API 层 JwtPayload 结构保持一致）
/// 用于 JWT 解析，与 API 层 JwtPayload 结构一致，保证解析兼容性
/// </summary>
public class JwtPayload
{
    /// <summary>
    /// 用户 UID
    /// </summary>
    [JsonPropertyName("userId")]
    public long UserId { get; set; }

    /// <summary>
    /// 用户名
    /// </summary>
    [JsonPropertyName("userName")]
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// 过期时间（Unix 时间戳）
    /// </summary>
    [JsonPropertyName("exp")]
    public long Expires { get; set; } // 单位：Unix时间戳(秒)

    /// <summary>
    /// 用户角色
    /// </summary>
    [JsonPropertyName("roles")]
    public string[] Roles { get; set; } = Array.Empty<string>();

    /// <summary>
    /// 签发时间（Unix 时间戳）
    /// </summary>
    [JsonPropertyName("iat")]
    public long IssuedAt { get; set; } // 单位：Unix时间戳(秒)

    /// <summary>
    /// 生效时间（Unix 时间戳）
    /// </summary>
    [JsonPropertyName("nbf")]
    public long NotBefore { get; set; } // 单位：Unix时间戳(秒)

    /// <summary>
    /// 是否为有效的登录用户（含用户ID与用户名）
    /// </summary>
    public bool IsValid() => UserId > 0 && !string.IsNullOrWhiteSpace(UserName);
}
