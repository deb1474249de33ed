namespace Analysis.Common.Core.Token;

/// <summary>
/// 令牌刷新执行器
/// </summary>
public interface ITokenRefresher
{
    /// <summary>
    /// 刷新令牌：成功返回新的令牌对；可重试的失败返回 null；服务端拒绝时抛出 <see cref="RefreshTokenRejectedException"/>
    /// </summary>
    Task<(string AccessToken, string RefreshToken)?> RefreshAsync(string accessToken, string refreshToken);
}

/// <summary>
/// JWT 解析器
/// </summary>
public interface IJwtParser
{
    /// <summary>解析 Payload，失败返回 null</summary>
    JwtPayload? ParsePayload(string token);

    /// <summary>剩余有效期（秒），无法解析返回 null</summary>
    long? GetRemainingExpirySeconds(string token);

    /// <summary>是否已过期</summary>
    bool IsExpired(string token);

    /// <summary>是否将在阈值内过期（默认5分钟）</summary>
    bool IsNearExpiry(string token, TimeSpan? threshold = null);
}

/// <summary>
/// 令牌服务配置项 - 绑定 appsettings.json 中 "TokenService" 节点
/// </summary>
public class TokenServiceOptions
{
    /// <summary>刷新令牌的相对路径</summary>
    public string RefreshTokenPath { get; set; } = string.Empty;

    /// <summary>刷新令牌的完整地址（BaseUrl + RefreshTokenPath）</summary>
    public string RefreshTokenUrl { get; set; } = string.Empty;

    /// <summary>到期前多久开始刷新</summary>
    public TimeSpan TokenRefreshLeadTimeMinutes { get; set; }

    /// <summary>刷新失败后的重试间隔</summary>
    public TimeSpan RefreshRetryInterval { get; set; }
}

/// <summary>
/// 刷新令牌被服务端拒绝（永久性失败，需重新登录）
/// </summary>
public class RefreshTokenRejectedException(string message) : Exception(message);

/// <summary>
/// 登出类别
/// </summary>
public enum LogoutCategory
{
    /// <summary>用户主动登出（或清除登录态）</summary>
    UserLogout,

    /// <summary>刷新令牌被服务端拒绝</summary>
    RefreshRejected
}

/// <summary>
/// 令牌服务：保存令牌、按需刷新、登出
/// </summary>
public interface ITokenService
{
    /// <summary>当前登录用户（未登录为 null）</summary>
    JwtPayload? CurrentUser { get; }

    /// <summary>登出时触发（用户登出或刷新被拒绝）</summary>
    event Action<LogoutCategory>? LoggedOut;

    /// <summary>保存登录得到的令牌对</summary>
    Task SetTokensAsync(string accessToken, string refreshToken);

    /// <summary>
    /// 获取访问令牌：强制或临近过期时先刷新；未登录返回 null
    /// </summary>
    Task<string?> GetAccessTokenAsync(bool forceRefresh = false);

    /// <summary>清除全部令牌（登出）</summary>
    Task ClearAllTokensAsync();
}
