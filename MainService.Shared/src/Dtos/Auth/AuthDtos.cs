/*
 * Request and response bodies for the account calls: login, token refresh, registration, SMS code
 * sending and password change. Each response pairs Succeeded with an optional Message. Required
 * strings default to empty rather than null, so a body that omits them still yields non-null
 * values.
 */
namespace MainService.Shared.Dtos.Auth;

/// <summary>登录请求</summary>
public class LoginRequestDto
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    /// <summary>设备ID</summary>
    public string DeviceId { get; set; } = string.Empty;
}

/// <summary>登录 / 刷新令牌响应</summary>
public class LoginOrRefreshTokenResponseDto
{
    public bool Succeeded { get; set; }
    public string? Message { get; set; }
    /// <summary>
    /// Both tokens are nullable, so a response can carry a message without any token.
    /// </summary>
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
}

/// <summary>刷新令牌请求</summary>
public class RefreshTokenRequestDto
{
    /// <summary>
    /// Both tokens travel together; neither is optional in this shape.
    /// </summary>
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
}

/// <summary>注册请求</summary>
public class RegisterRequestDto
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    /// <summary>
    /// Carried next to Password for a match check; this type does not compare them.
    /// </summary>
    public string ConfirmPassword { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string Phone { get; set; } = string.Empty;
    /// <summary>短信验证码（短信验证关闭时为空）</summary>
    public string? SmsCode { get; set; }
}

/// <summary>注册响应</summary>
public class RegisterResponseDto
{
    public bool Succeeded { get; set; }
    public string? Message { get; set; }
    /// <summary>
    /// Stays 0 and UserName stays null when the response does not set them, for example when
    /// registration fails.
    /// </summary>
    public long UserId { get; set; }
    public string? UserName { get; set; }
}

/// <summary>发送短信验证码请求</summary>
public class SendSmsCodeRequestDto
{
    public string Phone { get; set; } = string.Empty;
    /// <summary>用途（如 register）</summary>
    public string Purpose { get; set; } = string.Empty;
}

/// <summary>发送短信验证码响应</summary>
public class SendSmsCodeResponseDto
{
    public bool Succeeded { get; set; }
    public string? Message { get; set; }
    /// <summary>可重发前需等待的秒数</summary>
    public int RetryAfterSeconds { get; set; }
}

/// <summary>修改密码请求</summary>
public class ChangePasswordRequestDto
{
    public string OldPassword { get; set; } = string.Empty;
    public string NewPassword { get; set; } = string.Empty;
    /// <summary>
    /// Sent alongside NewPassword for a match check that this type does not perform.
    /// </summary>
    public string ConfirmNewPassword { get; set; } = string.Empty;
}

/// <summary>修改密码响应</summary>
public class ChangePasswordResponseDto
{
    public bool Succeeded { get; set; }
    public string? Message { get; set; }
}
