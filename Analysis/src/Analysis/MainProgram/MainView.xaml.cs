/*
 * Creates its MainViewModel, hands the two dashboard widgets their child view models, shows the
 * login window once loaded and disposes the view model on close. The login window is kept in a
 * field so at most one exists; when it closes, a signed-in user in the token service starts the
 * view model's sign-in flow. Each menu click builds a fresh window and view model and opens it
 * owned by this window.
 */
using System.Windows;
using Analysis.Common.Core.Token;
using Analysis.Demo;
using Analysis.MainProgram.User.Broadcast;
using Analysis.MainProgram.User.Login;
using Analysis.MainProgram.User.Member;
using Analysis.MainProgram.User.Ticket;
using ReactiveUI;
using Splat;

namespace Analysis.MainProgram;

/// <summary>
/// 主窗口：启动时先登录，菜单打开各功能窗口，看板显示所选股票
/// </summary>
public partial class MainView : ReactiveWindow<MainViewModel>
{
    public MainView()
    {
        InitializeComponent();
        ViewModel = new MainViewModel();
        DataContext = ViewModel;
        IntradayWidget.ViewModel = ViewModel.Intraday;
        CapitalFlowWidget.ViewModel = ViewModel.CapitalFlow;
        Loaded += (_, _) => ShowLogin();
        Closed += (_, _) => ViewModel?.Dispose();
    }

    /// <summary>
    /// Non-null only while a login window is open; its Closed handler clears it.
    /// </summary>
    private LoginView? _loginView;

    /// <summary>
    /// 非模态显示登录窗口：未登录时主窗口与菜单（注册等）仍可使用；登录成功关闭窗口后进入登录态
    /// </summary>
    private void ShowLogin()
    {
        if (_loginView is not null)
        {
            _loginView.Activate();
            return;
        }

        _loginView = new LoginView { ViewModel = new LoginViewModel(), Owner = this };
        _loginView.Closed += async (_, _) =>
        {
            _loginView = null;
            // CurrentUser is set only by storing tokens, so closing the window without signing in
            // leaves the app signed out.
            if (Locator.Current.GetService<ITokenService>()?.CurrentUser is not null)
                await ViewModel!.OnSignedInAsync();
        };
        _loginView.Show();
    }

    private void ShowWindow(Window window, bool modal = false)
    {
        // Owned windows stay above this one and close with it.
        window.Owner = this;
        if (modal) window.ShowDialog();
        else window.Show();
    }

    private void Login_Click(object sender, RoutedEventArgs e) => ShowLogin();

    private void Register_Click(object sender, RoutedEventArgs e)
        => ShowWindow(new RegisterView { ViewModel = new RegisterViewModel() }, modal: true);

    private void ChangePassword_Click(object sender, RoutedEventArgs e)
        => ShowWindow(new ChangePasswordView { ViewModel = new ChangePasswordViewModel() }, modal: true);

    private void MemberCenter_Click(object sender, RoutedEventArgs e)
        => ShowWindow(new MemberCenterView { ViewModel = new MemberCenterViewModel() });

    private void TicketCenter_Click(object sender, RoutedEventArgs e)
        => ShowWindow(new TicketCenterView { ViewModel = new TicketCenterViewModel() });

    private async void Broadcast_Click(object sender, RoutedEventArgs e)
    {
        ShowWindow(new BroadcastWindow { ViewModel = new BroadcastViewModel() }, modal: true);
        // Runs only after the modal broadcast window closes, since ShowDialog blocks until then.
        await ViewModel!.RefreshBroadcastTickerAsync();
    }

    private void SearchDemo_Click(object sender, RoutedEventArgs e) => ShowWindow(new StartView());

    private void WatchlistDemo_Click(object sender, RoutedEventArgs e)
        => ShowWindow(new WatchlistView { ViewModel = new WatchlistViewModel() });
}
