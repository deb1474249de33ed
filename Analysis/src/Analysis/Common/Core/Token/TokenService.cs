/*
 * Keeps the access and refresh token pair in memory behind a one-permit semaphore, so storing,
 * reading with refresh and clearing never interleave. GetAccessTokenAsync returns the stored token
 * as is, unless a refresh is forced or the token is near expiry; in that case it calls the
 * refresher while still holding the gate. A null pair from the refresher starts a back-off and
 * keeps the old token, and a rejection clears everything. LoggedOut is raised only after the gate
 * is released, because SemaphoreSlim is not reentrant and a handler that called back in would
 * otherwise wait forever.
 */
using Microsoft.Extensions.Logging;

namespace Analysis.Common.Core.Token;

/// <summary>
/// 令牌服务实现：内存保存令牌对，强制或临近过期时通过 <see cref="ITokenRefresher"/> 刷新
/// </summary>
/// <remarks>
/// 刷新串行执行：服务端每次刷新都会作废旧的 RefreshToken，并发刷新会让后到者被拒绝。
/// 刷新返回 null（可重试故障）时保留当前令牌，在 RefreshRetryInterval 内不再重试；
/// 刷新被拒绝（LogoutCategory.RefreshRejected）时清除令牌，视为登出。
/// </remarks>
public class TokenService(ITokenRefresher tokenRefresher, IJwtParser jwtParser, TokenServiceOptions options,
    ILogger<TokenService> logger) : ITokenService
{
    private readonly SemaphoreSlim _gate = new(1, 1);
    private string? _accessToken;
    private string? _refreshToken;
    /// <summary>
    /// MinValue means no back-off; a failed refresh moves it forward and Store resets it.
    /// </summary>
    private DateTime _noRefreshBeforeUtc = DateTime.MinValue;

    /// <inheritdoc />
    public JwtPayload? CurrentUser { get; private set; }

    /// <inheritdoc />
    public event Action<LogoutCategory>? LoggedOut;

    /// <inheritdoc />
    public async Task SetTokensAsync(string accessToken, string refreshToken)
    {
        await _gate.WaitAsync();
        try
        {
            Store(accessToken, refreshToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<string?> GetAccessTokenAsync(bool forceRefresh = false)
    {
        LogoutCategory? loggedOut = null;
        await _gate.WaitAsync();
        try
        {
            if (_accessToken is null || _refreshToken is null)
                return null;

            var due = forceRefresh || jwtParser.IsNearExpiry(_accessToken, options.TokenRefreshLeadTimeMinutes);
            // During back-off even forceRefresh returns the old token: after a failed refresh at
            // time T, a refresh is tried again only once T plus RefreshRetryInterval has passed.
            if (!due || DateTime.UtcNow < _noRefreshBeforeUtc)
                return _accessToken;

            try
            {
                // Awaited inside the gate, so concurrent callers queue behind one refresh and then
                // see the new token.
                var pair = await tokenRefresher.RefreshAsync(_accessToken, _refreshToken);
                if (pair is null)
                {
                    _noRefreshBeforeUtc = DateTime.UtcNow + options.RefreshRetryInterval;
                    logger.LogWarning("令牌刷新失败，保留当前令牌，{Interval} 后重试", options.RefreshRetryInterval);
                    return _accessToken;
                }

                Store(pair.Value.AccessToken, pair.Value.RefreshToken);
                return _accessToken;
            }
            catch (RefreshTokenRejectedException ex)
            {
                logger.LogWarning(ex, "刷新令牌被服务端拒绝，已登出（{Category}）", LogoutCategory.RefreshRejected);
                Clear();
                // Only recorded here; the event fires in finally, after Release.
                loggedOut = LogoutCategory.RefreshRejected;
                return null;
            }
        }
        finally
        {
            _gate.Release();
            if (loggedOut is { } category)
                LoggedOut?.Invoke(category);
        }
    }

    /// <inheritdoc />
    public async Task ClearAllTokensAsync()
    {
        await _gate.WaitAsync();
        try
        {
            Clear();
        }
        finally
        {
            _gate.Release();
        }
        logger.LogInformation("已清除本地令牌");
        LoggedOut?.Invoke(LogoutCategory.UserLogout);
    }

    private void Store(string accessToken, string refreshToken)
    {
        _accessToken = accessToken;
        _refreshToken = refreshToken;
        _noRefreshBeforeUtc = DateTime.MinValue;
        CurrentUser = jwtParser.ParsePayload(accessToken);
    }

    private void Clear()
    {
        _accessToken = null;
        _refreshToken = null;
        CurrentUser = null;
    }
}
