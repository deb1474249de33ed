using System.Net;
using System.Reactive.Linq;
using Analysis.Common.Core.Token;
using Analysis.MainProgram;
using Analysis.MainProgram.User.Login;
using Analysis.Services;
using Analysis.Services.SignalR;
using ApiServer;
using MainService.Shared.Dtos.Admin;
using MainService.Shared.Dtos.Auth;
using MainService.Shared.Dtos.Ticket;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Analysis.Tests.Login;

public class SessionTests
{
    [Fact]
    public async Task Sign_in_refuses_without_the_agreement_and_shows_the_servers_message_for_a_wrong_password()
    {
        // The first attempt never ticks the agreement. The second has it ticked but a wrong
        // password, whose refusal text comes from the server.
        var unagreed = await TestApp.SignInAsync(TestApp.AdminName, TestApp.AdminPassword, agree: false);
        var wrong = await TestApp.SignInAsync(TestApp.AdminName, "wrong-password");

        Assert.Equal((false, "请先阅读并同意《用户协议》"), (unagreed.IsSuccess, unagreed.Message));
        Assert.Equal((false, "用户名或密码错误"), (wrong.IsSuccess, wrong.Message));
    }

    [Fact]
    public async Task Sign_in_keeps_the_tokens_and_user_and_saves_the_name_and_flags()
    {
        var result = await TestApp.SignInAsync(TestApp.AdminName, TestApp.AdminPassword);

        Assert.True(result.IsSuccess, result.Message);
        var tokens = TestApp.Get<ITokenService>();
        Assert.Equal(TestApp.AdminName, tokens.CurrentUser!.UserName);
        Assert.Contains("admin", tokens.CurrentUser.Roles);
        Assert.False(string.IsNullOrEmpty(await tokens.GetAccessTokenAsync()));

        // A fresh login window reads the saved settings: the name is kept and, as this sign-in
        // left them, remember and auto login are off.
        using var next = new LoginViewModel();
        await next.InitializeOnActivatedAsync();
        Assert.Equal((TestApp.AdminName, false, false), (next.UserName, next.IsRememberChecked, next.IsAutoLoginChecked));
        Assert.Equal(32, (await TestApp.Get<IUserSettingsService>().LoadAsync()).Settings.DeviceId.Length);
    }

    [Fact]
    public async Task After_a_backup_domain_sign_in_refresh_push_dashboard_and_sign_out_reach_that_domain()
    {
        TestApp.EnsureStarted();
        // A second stand-in with its own signing key: the startup domain would refuse its tokens.
        await using var backup = ApiServerHost.Build(["--urls=http://127.0.0.1:0", "--Auth:SigningKey=backup-domain-key"]);
        await backup.StartAsync();
        // Port 0 lets the system pick a free port, and Urls then holds the bound address. The
        // trailing slash lets relative API paths append to it.
        var backupUrl = backup.Urls.First() + "/";
        var backupStore = backup.Services.GetRequiredService<StandInStore>();
        // The startup domain points at an address where nothing is expected to listen, so the main
        // window's calls can only succeed through the backup domain.
        TestApp.PointUserConfigAt("http://127.0.0.1:9/");
        using var main = new MainViewModel { StockCode = "000001" };
        using var vm = new LoginViewModel
        {
            UserName = TestApp.AdminName,
            Password = Common.Core.PublicHelper.StringToSecureString(TestApp.AdminPassword),
            IsAgreeChecked = true,
            IsRememberChecked = false,
            BackupDomain = backupUrl
        };

        try
        {
            // Signing in through the backup domain also rewrites ApiService:BaseUrl, which every
            // later call in this test goes through.
            var result = await vm.UseBackupDomainCommand.Execute();
            Assert.True(result.IsSuccess, result.Message);
            Assert.Equal(backupUrl, TestApp.Config["ApiService:BaseUrl"]);
            // The refresh token from sign-in, kept to prove that a later refresh went to the
            // backup store.
            var signedInToken = backupStore.FindUser(TestApp.AdminName)!.RefreshToken;

            await main.OnSignedInAsync();
            await main.LoadStockCommand.Execute();
            Assert.Equal("已连接", main.StatusBar.ConnectionStatusText);
            Assert.Equal((5, ""), (main.Intraday.Rows.Count, main.Intraday.ErrorMessage));
            // A changed refresh token shows a refresh ran against the backup domain, whose signing
            // key the startup domain would not accept.
            Assert.NotEqual(signedInToken, backupStore.FindUser(TestApp.AdminName)!.RefreshToken);

            await main.SignOutCommand.Execute();
            // Sign-out revoked the refresh token on the backup domain.
            Assert.Null(backupStore.FindUser(TestApp.AdminName)!.RefreshToken);
        }
        finally
        {
            // Shared state is restored whatever fails: the push connection is stopped, the tokens
            // are cleared and the base URL points back at the startup server for later tests.
            await TestApp.Get<IStockSignalRService>().StopAsync();
            await TestApp.SignOutLocallyAsync();
            TestApp.PointUserConfigAt(TestApp.BaseUrl);
        }
    }

    [Fact]
    public async Task After_sign_in_the_connection_starts_and_sign_out_logs_out_clears_tokens_and_stops_it()
    {
        var userName = await TestApp.RegisterUserAsync("session");
        Assert.True((await TestApp.SignInAsync(userName, "Passw0rd1")).IsSuccess);
        using var main = new MainViewModel();
        var signalR = TestApp.Get<IStockSignalRService>();

        await main.OnSignedInAsync();
        Assert.True(signalR.IsConnectedSync);
        Assert.Equal(("已连接", true), (main.StatusBar.ConnectionStatusText, main.IsSignedIn));

        // As a "remember me" + "auto login" sign-in leaves them (DPAPI does not run here).
        var settingsService = TestApp.Get<IUserSettingsService>();
        var settings = await settingsService.LoadAsync();
        (settings.Settings.RememberMe, settings.Settings.AutoLogin, settings.CurrentUser.EncryptedPassword) = (true, true, "saved");
        // Saving these flags as on makes the sign-out below prove that it turns auto login off.
        await settingsService.SaveAsync(settings);

        await main.SignOutCommand.Execute();
        // Sign-out revoked the refresh token on the server, cleared the local tokens and closed
        // the push connection.
        Assert.Null(TestApp.Store.FindUser(userName)!.RefreshToken);
        Assert.Null(await TestApp.Get<ITokenService>().GetAccessTokenAsync());
        Assert.False(signalR.IsConnectedSync);
        Assert.Equal(("已断开", false, "未登录"), (main.StatusBar.ConnectionStatusText, main.IsSignedIn, main.UserText));
        Assert.True(main.StatusBar.NotRunning);

        // The next login window keeps the name but does not sign in by itself.
        using var next = new LoginViewModel();
        await next.InitializeOnActivatedAsync();
        // Auto login was saved as on, so reading it back as off shows sign-out cleared it while
        // keeping the name.
        Assert.Equal((userName, false), (next.UserName, next.IsAutoLoginChecked));
        Assert.Null(TestApp.Get<ITokenService>().CurrentUser);
    }

    [Fact]
    public async Task Api_client_answers_401_itself_without_a_token_and_passes_on_a_4xx_bodys_errors()
    {
        var api = TestApp.Get<IApiClientService>();
        await TestApp.SignOutLocallyAsync();
        // With no token, the client returns 401 and the sign-in prompt text itself.
        var noToken = await api.GetAsync<object>("api/member/my");

        var userName = await TestApp.RegisterUserAsync("plain");
        await TestApp.SignInAsync(userName, "Passw0rd1");
        // A plain registered user is not an admin, so the server refuses the admin list with 403,
        // and the body's error text is passed on.
        var forbidden = await api.PostAsync<AdminPageResult<TicketItemDto>, TicketAdminListRequestDto>(
            "api/ticket/admin-list", new TicketAdminListRequestDto { PageIndex = 1, PageSize = 10 });

        Assert.Equal((401, "用户未登录或凭证已过期，请重新登录"), (noToken.StatusCode, noToken.Errors));
        Assert.Equal((403, "无权限"), (forbidden.StatusCode, forbidden.Errors));
    }

    [Fact]
    public async Task Refresh_success_renews_the_pair_and_a_rejection_signs_the_user_out_and_stops_the_push()
    {
        var userName = await TestApp.RegisterUserAsync("refresh");
        await TestApp.SignInAsync(userName, "Passw0rd1");
        using var main = new MainViewModel();
        await main.OnSignedInAsync();
        var tokens = TestApp.Get<ITokenService>();
        var loggedOut = new List<LogoutCategory>();
        // LoggedOut reports each sign-out's category. The handler is removed in finally because
        // the token service is shared with later tests.
        tokens.LoggedOut += loggedOut.Add;
        try
        {
            var before = TestApp.Store.FindUser(userName)!.RefreshToken;
            Assert.NotNull(await tokens.GetAccessTokenAsync(forceRefresh: true));
            Assert.NotEqual(before, TestApp.Store.FindUser(userName)!.RefreshToken);

            // Signing in again elsewhere replaces the refresh token this client holds.
            await AuthApi.PostNoTokenAsync<LoginRequestDto, LoginOrRefreshTokenResponseDto>(LoginViewModel.LoginPath,
                new LoginRequestDto { UserName = userName, Password = "Passw0rd1", DeviceId = "other-device" });
            // The replaced refresh token is rejected. So the forced refresh yields no access
            // token, drops the current user and raises exactly one RefreshRejected sign-out.
            Assert.Null(await tokens.GetAccessTokenAsync(forceRefresh: true));
            Assert.Null(tokens.CurrentUser);
            Assert.Equal([LogoutCategory.RefreshRejected], loggedOut);
            Assert.Equal("登录已失效，请重新登录", main.UserText);
            // The push connection stops after the sign-out, so the status text is polled rather
            // than checked at once.
            await TestApp.WaitUntil(() => main.StatusBar.ConnectionStatusText == "已断开");
        }
        finally
        {
            tokens.LoggedOut -= loggedOut.Add;
        }
    }

    [Fact]
    public async Task A_failing_refresh_server_keeps_the_token_and_waits_the_retry_interval()
    {
        // Counts refresh requests; the endpoint below increments it and always answers 503.
        var calls = 0;
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var failing = builder.Build();
        failing.MapPost("/refresh", () => { calls++; return Results.StatusCode((int)HttpStatusCode.ServiceUnavailable); });
        await failing.StartAsync();

        // The one-minute retry interval is far longer than the test runs, so the second forced
        // refresh must fall inside it.
        var options = new TokenServiceOptions
        {
            RefreshTokenUrl = failing.Urls.First() + "/refresh",
            TokenRefreshLeadTimeMinutes = TimeSpan.FromMinutes(5),
            RefreshRetryInterval = TimeSpan.FromMinutes(1)
        };
        var refresher = new HttpClientTokenRefresher(TestApp.Get<IHttpClientFactory>(), options);
        // A TokenService built by hand, so this test neither uses nor changes the app's shared
        // token state.
        var service = new TokenService(refresher, new JwtParser(), options, NullLogger<TokenService>.Instance);
        await service.SetTokensAsync("header.payload.signature", "refresh");

        // The 503 makes the refresh fail, yet the old access token is still returned instead of
        // null.
        Assert.Equal("header.payload.signature", await service.GetAccessTokenAsync(forceRefresh: true));
        Assert.Equal("header.payload.signature", await service.GetAccessTokenAsync(forceRefresh: true));
        // The second forced refresh falls inside the retry interval and sends no request, so the
        // server counted one call.
        Assert.Equal(1, calls);
    }
}
