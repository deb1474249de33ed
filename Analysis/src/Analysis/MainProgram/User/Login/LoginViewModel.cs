/*
 * Signs a user in with name and password, either through LoginCommand or automatically from saved
 * settings when the window activates. LoginAsync checks the agreement and input, optionally writes
 * a backup BaseUrl to the user config and reloads configuration, and posts the credentials without
 * a token. It then stores the returned pair in ITokenService and saves the remember and auto-login
 * choices along with the encrypted password. Every expected failure comes back as a LoginResult
 * with a message rather than as an exception. Auto-login results travel through a Subject, so the
 * view can react to them separately from LoginCommand.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security;
using System.Text.Json.Nodes;
using Analysis.Common.Core;
using Analysis.Common.Core.Token;
using Analysis.Common.Core.Utils;
using Analysis.Config;
using Analysis.Services;
using MainService.Shared.Dtos.Auth;
using Microsoft.Extensions.Configuration;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;
using Splat;
using RxVoid = ReactiveUI.Primitives.RxVoid;

namespace Analysis.MainProgram.User.Login;

/// <summary>
/// 登录视图模型：协议勾选、账号密码登录、记住我 / 自动登录、备用鉴权域名
/// </summary>
public partial class LoginViewModel : ReactiveObject, IDisposable
{
    public const string LoginPath = "api/auth/login";

    private readonly ITokenService _tokenService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IPasswordEncryptionService _encryptionService;
    /// <summary>
    /// OnNext after Dispose throws ObjectDisposedException, so auto-login must finish before the
    /// view model is disposed.
    /// </summary>
    private readonly Subject<LoginResult> _autoLoginResults = new();

    [Reactive] private string _userName = string.Empty;
    [Reactive] private bool _isAgreeChecked;
    [Reactive] private bool _isRememberChecked = true;
    [Reactive] private bool _isAutoLoginChecked;
    [Reactive] private string _backupDomain = string.Empty;

    /// <summary>
    /// 密码：由视图的 PasswordBox 传入；"记住我"时也可能来自已保存的加密密码
    /// </summary>
    public SecureString? Password { get; set; }

    /// <summary>
    /// 登录命令；参数为备用域名时先启用该域名再登录（UseBackupDomainCommand）
    /// </summary>
    public ReactiveCommand<string?, LoginResult> LoginCommand { get; }

    /// <summary>使用备用鉴权域名登录（结果经 LoginCommand 发出）</summary>
    public ReactiveCommand<RxVoid, LoginResult> UseBackupDomainCommand { get; }

    /// <summary>激活时自动登录的结果</summary>
    public IObservable<LoginResult> AutoLoginResults => _autoLoginResults;

    public LoginViewModel()
    {
        _tokenService = Locator.Current.GetService<ITokenService>()
                        ?? throw new InvalidOperationException("无法获取 ITokenService 实例");
        _userSettingsService = Locator.Current.GetService<IUserSettingsService>()
                               ?? throw new InvalidOperationException("无法获取 IUserSettingsService 实例");
        _encryptionService = Locator.Current.GetService<IPasswordEncryptionService>()
                             ?? throw new InvalidOperationException("无法获取 IPasswordEncryptionService 实例");

        LoginCommand = ReactiveCommand.CreateFromTask<string?, LoginResult>(LoginAsync);
        // BackupDomain is always passed as a non-null string, so the backup path always runs and
        // blank text fails with the enter-domain message; these results also surface on
        // LoginCommand.
        UseBackupDomainCommand = ReactiveCommand.CreateFromObservable(() => LoginCommand.Execute(BackupDomain ?? string.Empty));
        LoginCommand.ThrownExceptions.Subscribe(ex => Log.Error(ex, "登录命令执行异常"));
    }

    /// <summary>
    /// 窗口激活时读取保存的设置；开启自动登录且有保存的密码时直接登录
    /// </summary>
    public async Task InitializeOnActivatedAsync()
    {
        var settings = await _userSettingsService.LoadAsync();
        UserName = settings.CurrentUser.UserName;
        IsRememberChecked = settings.Settings.RememberMe;
        IsAutoLoginChecked = settings.Settings.AutoLogin;
        // Without remember or a stored password, the form is filled in but no auto-login happens.
        if (!IsRememberChecked || string.IsNullOrEmpty(settings.CurrentUser.EncryptedPassword))
            return;

        Password = await _encryptionService.DecryptAsync(settings.CurrentUser.EncryptedPassword);
        if (IsAutoLoginChecked && !string.IsNullOrWhiteSpace(UserName) && Password.Length > 0)
        {
            // Saved credentials exist only after a sign-in that required the agreement.
            IsAgreeChecked = true;
            Log.Information("自动登录：{UserName}", UserName);
            // Calls LoginAsync directly, so the result goes to AutoLoginResults and not
            // LoginCommand; null means no backup domain.
            _autoLoginResults.OnNext(await LoginAsync(null));
        }
    }

    private async Task<LoginResult> LoginAsync(string? backupDomain)
    {
        // The order matters: the backup domain is written only after the agreement and inputs
        // pass.
        if (!IsAgreeChecked)
            return Fail("请先阅读并同意《用户协议》");

        var userName = (UserName ?? string.Empty).Trim();
        var password = PublicHelper.SecureStringToString(Password ?? new SecureString()) ?? string.Empty;
        if (userName.Length == 0 || password.Length == 0)
            return Fail("请输入账号和密码");

        // Null keeps the current BaseUrl; any string, even a blank one, goes through
        // ApplyBackupDomain.
        if (backupDomain is not null && ApplyBackupDomain(backupDomain) is { } domainError)
            return Fail(domainError);

        var settings = await _userSettingsService.LoadAsync();
        // A new device id is persisted only by the save that follows a successful login, so a
        // failed attempt discards it.
        if (string.IsNullOrEmpty(settings.Settings.DeviceId))
            settings.Settings.DeviceId = DeviceIdHelper.GenerateDeviceId();

        var apiResult = await AuthApi.PostNoTokenAsync<LoginRequestDto, LoginOrRefreshTokenResponseDto>(LoginPath,
            new LoginRequestDto { UserName = userName, Password = password, DeviceId = settings.Settings.DeviceId });
        // Once transport succeeded, Data is treated as non-null.
        if (!apiResult.TransportOk)
            return Fail(apiResult.Message);

        var data = apiResult.Data!;
        if (!data.Succeeded)
            return Fail(data.Message ?? "登录失败，请稍后重试");
        if (string.IsNullOrWhiteSpace(data.AccessToken) || string.IsNullOrWhiteSpace(data.RefreshToken))
            return Fail("登录失败：服务端未返回令牌");

        // Setting tokens makes CurrentUser non-null, which MainView checks when the login window
        // closes.
        await _tokenService.SetTokensAsync(data.AccessToken, data.RefreshToken);

        settings.CurrentUser.UserName = userName;
        // Password is non-null here because an empty password already failed; unchecking remember
        // erases any stored password.
        settings.CurrentUser.EncryptedPassword = IsRememberChecked ? await _encryptionService.EncryptAsync(Password!) : string.Empty;
        settings.Settings.RememberMe = IsRememberChecked;
        settings.Settings.AutoLogin = IsAutoLoginChecked;
        await _userSettingsService.SaveAsync(settings);

        Log.Information("登录成功：{UserName}", userName);
        return new LoginResult { IsSuccess = true, Message = data.Message ?? "登录成功", UserName = userName };
    }

    private LoginResult Fail(string message)
    {
        Log.Warning("登录失败：{Message}", message);
        // Echoes the untrimmed UserName.
        return new LoginResult { IsSuccess = false, Message = message, UserName = UserName };
    }

    /// <summary>
    /// 把备用域名写入用户配置（ApiService:BaseUrl）并立即生效；返回错误信息，成功返回 null
    /// </summary>
    private static string? ApplyBackupDomain(string domain)
    {
        domain = domain.Trim();
        if (domain.Length == 0)
            return "请输入备用鉴权域名";
        if (!domain.Contains("://"))
            domain = "https://" + domain;
        if (!Uri.TryCreate(domain, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return "备用鉴权域名格式不正确";

        var path = InstallLayout.UserConfigPath;
        // The existing user config is merged so other keys survive; a missing file or a non-object
        // root starts from an empty object, and invalid JSON throws.
        var root = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? [] : [];
        if (root["ApiService"] is not JsonObject apiService)
            root["ApiService"] = apiService = [];
        apiService["BaseUrl"] = uri.ToString();
        // Creates the config folder on first use.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // After writing, the configuration root is reloaded, firing the reload token that
        // ServiceRegistration watches to update the Hub and refresh URLs.
        File.WriteAllText(path, root.ToJsonString(new() { WriteIndented = true }));

        (Locator.Current.GetService<IConfiguration>() as IConfigurationRoot)?.Reload();
        Log.Information("已启用备用鉴权域名：{BaseUrl}", uri);
        return null;
    }

    public void Dispose()
    {
        _autoLoginResults.Dispose();
    }
}
