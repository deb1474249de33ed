/*
 * Resolves its services from Splat, mirrors the SignalR connection status into the status bar and
 * listens for the token service's LoggedOut event. Sign-in is driven from MainView through
 * OnSignedInAsync, which starts the push connection and refreshes the broadcast ticker. Sign-out
 * asks the server to log out, then clears tokens, which raises LoggedOut and resets the UI through
 * OnLoggedOut. After that it stops SignalR and wipes the saved password and auto-login flag.
 * Dispose detaches from the singleton token service, which would otherwise keep this view model
 * reachable.
 */
using Analysis.Common;
using Analysis.Common.Core.Token;
using Analysis.MainProgram.Core;
using Analysis.MainProgram.Dashboard;
using Analysis.Services;
using Analysis.Services.SignalR;
using MainService.Shared.Apis;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;
using Splat;
using RxVoid = ReactiveUI.Primitives.RxVoid;

namespace Analysis.MainProgram;

/// <summary>
/// 主窗口视图模型：登录态、行情推送连接、状态栏与看板组件
/// </summary>
public partial class MainViewModel : ReactiveObject, IDisposable
{
    private readonly ITokenService _tokenService;
    private readonly IStockSignalRService _signalRService;
    private readonly IApiClientService _apiClient;
    private readonly IBroadcastApiClient _broadcastApiClient;
    private readonly IUserSettingsService _userSettingsService;
    /// <summary>
    /// Disposed in Dispose to stop status updates.
    /// </summary>
    private readonly IDisposable _statusSubscription;

    [Reactive] private string _userText = "未登录";
    [Reactive] private bool _isSignedIn;
    [Reactive] private string _stockCode = "600519";

    /// <summary>状态栏</summary>
    public MainStatusBarModel StatusBar { get; } = new();

    /// <summary>分时走势组件</summary>
    public IntradayViewModel Intraday { get; } = new();

    /// <summary>主力资金组件</summary>
    public MainCapitalFlowViewModel CapitalFlow { get; } = new();

    /// <summary>按股票代码加载两个看板组件</summary>
    public ReactiveCommand<RxVoid, RxVoid> LoadStockCommand { get; }

    /// <summary>退出登录</summary>
    public ReactiveCommand<RxVoid, RxVoid> SignOutCommand { get; }

    public MainViewModel()
    {
        _tokenService = Locator.Current.GetService<ITokenService>()
                        ?? throw new InvalidOperationException("无法获取 ITokenService 实例");
        _signalRService = Locator.Current.GetService<IStockSignalRService>()
                          ?? throw new InvalidOperationException("无法获取 IStockSignalRService 实例");
        _apiClient = Locator.Current.GetService<IApiClientService>()
                     ?? throw new InvalidOperationException("无法获取 IApiClientService 实例");
        _broadcastApiClient = Locator.Current.GetService<IBroadcastApiClient>()
                              ?? throw new InvalidOperationException("无法获取 IBroadcastApiClient 实例");
        _userSettingsService = Locator.Current.GetService<IUserSettingsService>()
                               ?? throw new InvalidOperationException("无法获取 IUserSettingsService 实例");

        _statusSubscription = _signalRService.ConnectionStatus.Subscribe(text =>
        {
            StatusBar.ConnectionStatusText = text;
            // IsRunning is true only for the exact text 已连接; any other status text shows as not
            // running.
            StatusBar.IsRunning = text == "已连接";
        });
        _tokenService.LoggedOut += OnLoggedOut;

        // Both widgets load in parallel with the same StockCode; API failures appear in each
        // widget, and exceptions go to ThrownExceptions.
        LoadStockCommand = ReactiveCommand.CreateFromTask(() => Task.WhenAll(Intraday.LoadAsync(StockCode), CapitalFlow.LoadAsync(StockCode)));
        LoadStockCommand.ThrownExceptions.Subscribe(ex => Log.Error(ex, "看板数据加载异常"));
        SignOutCommand = ReactiveCommand.CreateFromTask(SignOutAsync);
        SignOutCommand.ThrownExceptions.Subscribe(ex => Log.Error(ex, "退出登录异常"));
    }

    /// <summary>
    /// 登录成功后：建立行情推送连接、刷新公告滚动条
    /// </summary>
    public async Task OnSignedInAsync()
    {
        var user = _tokenService.CurrentUser;
        if (user is null)
            return;

        IsSignedIn = true;
        UserText = $"当前用户：{user.UserName}";
        // An exception from StartAsync skips the ticker refresh and propagates to the caller.
        await _signalRService.StartAsync();
        await RefreshBroadcastTickerAsync();
    }

    /// <summary>
    /// 状态栏公告：最新一条未读公告（Id 大于已读进度）
    /// </summary>
    public async Task RefreshBroadcastTickerAsync()
    {
        try
        {
            var list = await _broadcastApiClient.GetActiveAsync();
            var settings = await _userSettingsService.LoadAsync();
            // Example: active ids 3, 5 and 8 with LastReadBroadcastId 5 give 8; with 8 already
            // read the filter is empty and MaxBy returns null, which hides the ticker.
            var newest = list.Where(b => b.Id > settings.Settings.LastReadBroadcastId).MaxBy(b => b.Id);
            StatusBar.HasBroadcast = newest is not null;
            StatusBar.BroadcastTickerText = newest is null ? string.Empty : $"【公告】{newest.Title}：{newest.Content}";
        }
        catch (Exception ex)
        {
            // A failure leaves the status bar showing its previous ticker.
            Log.Warning(ex, "公告滚动条加载失败");
        }
    }

    private async Task SignOutAsync()
    {
        try
        {
            // Only ApiException is tolerated, so local sign-out still completes; any other
            // exception ends the command before tokens are cleared.
            await _apiClient.LogOutAsync();
        }
        catch (ApiException ex)
        {
            Log.Warning(ex, "服务端登出失败（{StatusCode}），继续清理本地登录态", ex.StatusCode);
        }

        // Raises LoggedOut with UserLogout synchronously, so OnLoggedOut resets the UI before
        // SignalR is stopped.
        await _tokenService.ClearAllTokensAsync();
        await _signalRService.StopAsync();

        // 退出后下次打开登录窗口不再自动登录：清除保存的密码与自动登录（保留用户名）
        var settings = await _userSettingsService.LoadAsync();
        // The user name is left in place for the next login form.
        settings.CurrentUser.EncryptedPassword = string.Empty;
        settings.Settings.AutoLogin = false;
        await _userSettingsService.SaveAsync(settings);
        Log.Information("已退出登录");
    }

    private void OnLoggedOut(LogoutCategory category)
    {
        IsSignedIn = false;
        // Runs on whichever thread raised LoggedOut; for a rejected refresh, that is the thread
        // that called GetAccessTokenAsync.
        UserText = category == LogoutCategory.RefreshRejected ? "登录已失效，请重新登录" : "未登录";
        StatusBar.HasBroadcast = false;
        StatusBar.BroadcastTickerText = string.Empty;
        // 刷新被拒绝时同样断开行情推送（主动退出由 SignOutAsync 断开）
        if (category == LogoutCategory.RefreshRejected)
            _signalRService.StopAsync().FireAndForgetSafe();
    }

    public void Dispose()
    {
        _tokenService.LoggedOut -= OnLoggedOut;
        _statusSubscription.Dispose();
    }
}
