// Stand-in for the product's API server: answers only the paths the client calls, from in-memory state.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ApiServer;

/// <summary>访问令牌内容（JWT 形式的 payload）</summary>
internal sealed record TokenPayload(long UserId, string UserName, string[] Roles, long Iat, long Exp);

/// <summary>
/// 签发与校验 JWT 形式的访问令牌：base64url(header).base64url(payload).base64url(HMAC-SHA256 签名)。
/// </summary>
internal sealed class TokenService(IConfiguration config)
{
    private static readonly string Header = Base64Url.EncodeToString("""{"alg":"HS256","typ":"JWT"}"""u8);

    /// <summary>为用户签发访问令牌，有效期取 Auth:AccessTokenMinutes（默认 30 分钟）</summary>
    public string Create(UserRecord user, IEnumerable<string> roles)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var exp = now + config.GetValue("Auth:AccessTokenMinutes", 30) * 60L;
        var payload = JsonSerializer.SerializeToUtf8Bytes(
            new TokenPayload(user.Id, user.UserName, [.. roles], now, exp), JsonSerializerOptions.Web);
        var body = $"{Header}.{Base64Url.EncodeToString(payload)}";
        return $"{body}.{Base64Url.EncodeToString(Sign(body))}";
    }

    /// <summary>校验签名（及可选的过期时间），通过时返回内容，否则为 null</summary>
    public TokenPayload? Validate(string? token, bool checkExpiry)
    {
        if (token?.Split('.') is not [var header, var payload, var signature]) return null;
        try
        {
            if (!CryptographicOperations.FixedTimeEquals(Sign($"{header}.{payload}"), Base64Url.DecodeFromChars(signature)))
                return null;
            var p = JsonSerializer.Deserialize<TokenPayload>(Base64Url.DecodeFromChars(payload), JsonSerializerOptions.Web);
            return p is null || (checkExpiry && p.Exp <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) ? null : p;
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return null;
        }
    }

    private byte[] Sign(string data) =>
        HMACSHA256.HashData(Encoding.UTF8.GetBytes(config["Auth:SigningKey"] ?? "stand-in-signing-key"), Encoding.UTF8.GetBytes(data));
}
