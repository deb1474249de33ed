/*
 * Drives a support-ticket screen: it lists tickets, shows the selected ticket's conversation,
 * polls that conversation on a timer, sends replies, and creates and closes tickets. Login state
 * and the admin role are read once in the constructor. The admin role picks the admin endpoints
 * and the admin list, which holds only open tickets. When not logged in, demo data is shown, and
 * the list, detail and send methods return early. Changing SelectedTicket loads its detail through
 * a reactive subscription, and _suppressDetailLoad lets code set the selection without that. The
 * computed properties are not generated reactive properties, so methods raise their change
 * notifications by hand after changing the selection or a status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Analysis.Common.Core;
using Analysis.Common.Core.Token;
using Analysis.Config;
using Analysis.MainProgram.User.Login;
using HandyControl.Controls;
using MainService.Shared.Dtos.Admin;
using MainService.Shared.Dtos.Ticket;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using RxVoid = ReactiveUI.Primitives.RxVoid;
using Serilog;
using Splat;
using MessageBox = HandyControl.Controls.MessageBox;

namespace Analysis.MainProgram.User.Ticket;

/// <summary>
/// 工单中心视图模型
/// </summary>
public partial class TicketCenterViewModel : ReactiveObject
{
    /// <summary>
    /// Maps category keys to display labels. It feeds both the category picker and
    /// SelectedCategoryLabel.
    /// </summary>
    private static readonly Dictionary<string, string> CategoryNames = new()
    {
        ["payment"] = "支付问题",
        ["activation"] = "会员激活",
        ["account"] = "账号问题",
        ["bug"] = "缺陷反馈",
        ["suggestion"] = "功能建议",
        ["other"] = "其他"
    };
    
    /// <summary>
    /// Interval comes from configuration in the constructor. The timer is started only when logged
    /// in, and each tick runs a quiet detail refresh on the dispatcher thread.
    /// </summary>
    private readonly DispatcherTimer _refreshTimer;

    /// <summary>
    /// Copied from CategoryNames once in the constructor, so its order is the dictionary's
    /// enumeration order.
    /// </summary>
    public List<KeyValuePair<string, string>> CategoryItems { get; }

    /// <summary>
    /// 是否正在加载
    /// </summary>
    [Reactive]
    private bool _isLoading;

    /// <summary>
    /// 错误消息
    /// </summary>
    [Reactive]
    private string _errorMessage = string.Empty;

    /// <summary>
    /// 是否正在新建工单
    /// </summary>
    [Reactive]
    private bool _isCreating;

    /// <summary>
    /// 选中工单
    /// </summary>
    [Reactive]
    private TicketItemDto? _selectedTicket;

    /// <summary>
    /// For example, category "bug" gives its label, while an unknown key such as "xyz" is shown as
    /// "xyz". Nothing is selected gives an empty string.
    /// </summary>
    public string SelectedCategoryLabel =>
        SelectedTicket is null
            ? string.Empty
            : CategoryNames.GetValueOrDefault(SelectedTicket.Category, SelectedTicket.Category);

    /// <summary>
    /// Unknown statuses are shown as they are, and no selection gives an empty string. Like the
    /// other computed properties, it changes only when a method raises its notification.
    /// </summary>
    public string SelectedStatusText =>
        SelectedTicket?.Status switch
        {
            "open" => "待处理",
            "replied" => "已回复",
            "closed" => "已关闭",
            _ => SelectedTicket?.Status ?? string.Empty
        };

    /// <summary>
    /// Only a closed ticket blocks replies. SendCommand's canSend repeats this test and also
    /// requires text and no send in flight.
    /// </summary>
    public bool CanReply => SelectedTicket is not null && SelectedTicket.Status != "closed";

    /// <summary>聊天区上方的状态提示。</summary>
    public string InputHintText => !IsLoggedIn
        ? "登录后即可提交工单并与客服沟通"
        : IsAdmin
            ? "以管理员身份回复，发送后工单转为「已回复」。"
            : "提示：客服回复后会显示在上方对话中。";

    /// <summary>
    /// 新建工单标题
    /// </summary>
    [Reactive]
    private string _createTitle = string.Empty;

    /// <summary>
    /// 新建工单分类
    /// </summary>
    [Reactive]
    private string _createCategory = "other";

    /// <summary>
    /// 新建工单内容
    /// </summary>
    [Reactive]
    private string _createContent = string.Empty;

    /// <summary>
    /// 输入框文本
    /// </summary>
    [Reactive]
    private string _inputText = string.Empty;

    /// <summary>
    /// 工单列表
    /// </summary>
    [Reactive]
    private ObservableCollection<TicketItemDto> _tickets = new();

    /// <summary>
    /// 消息列表
    /// </summary>
    [Reactive]
    private ObservableCollection<TicketMessageDisplay> _messages = new();

    /// <summary>
    /// 是否正在发送
    /// </summary>
    [Reactive]
    private bool _isSending;

    /// <summary>
    /// 当前登录用户是否为管理员
    /// </summary>
    [Reactive]
    private bool _isAdmin;

    /// <summary>
    /// 是否已登录
    /// </summary>
    [Reactive]
    private bool _isLoggedIn = true;

    /// <summary>
    /// 左侧列表标题
    /// </summary>
    [Reactive]
    private string _listTitleText = "我的工单";

    /// <summary>
    /// The subscription's Where reads this synchronously at the moment SelectedTicket is assigned,
    /// before ObserveOn. Setting it true around an assignment therefore skips exactly that one
    /// detail load.
    /// </summary>
    private bool _suppressDetailLoad;

    /// <summary>
    /// Commands bound by the view. Refresh, close and start-create have no canExecute observable of
    /// their own.
    /// </summary>
    public ReactiveCommand<RxVoid, RxVoid> RefreshCommand { get; }
    public ReactiveCommand<RxVoid, RxVoid> StartCreateCommand { get; }
    public ReactiveCommand<RxVoid, RxVoid> SubmitCreateCommand { get; }
    public ReactiveCommand<RxVoid, RxVoid> SendCommand { get; }
    public ReactiveCommand<RxVoid, RxVoid> CloseTicketCommand { get; }

    /// <summary>
    /// 停止轮询
    /// </summary>
    public void Dispose()
    {
        // Only the timer is stopped, which ends polling. Without this call, ticks keep firing for
        // as long as the timer runs.
        _refreshTimer.Stop();
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public TicketCenterViewModel()
    {
        CategoryItems = CategoryNames.ToList();

        // Read once per instance, so a later login or logout is not reflected here.
        var user = Locator.Current.GetService<ITokenService>()?.CurrentUser;
        // A null user or null Roles compares as not true, so the user counts as non-admin.
        IsAdmin = user?.Roles?.Contains("admin") == true;
        ListTitleText = IsAdmin ? "待处理工单" : "我的工单";
        IsLoggedIn = user != null && user.IsValid();
        if (!IsLoggedIn)
        {
            // Preview mode: the demo ticket and messages are loaded, and the timer is not started.
            ErrorMessage = "当前为预览模式 · 登录后即可提交工单";
            ListTitleText = "工单预览";
            LoadDemoData();
        }

        // Defaults to 3 seconds. A configured value above 0 is clamped to 1–60, so 120 becomes 60,
        // while 0 or a negative value keeps 3. An exception while resolving the options also keeps
        // the default.
        var pollSeconds = 3;
        try
        {
            var opts = Locator.Current.GetService<ApiServiceOptions>();
            if (opts is { TicketPollSeconds: > 0 })
                pollSeconds = Math.Clamp(opts.TicketPollSeconds, 1, 60);
        }
        catch { /* 配置异常时使用默认值 */ }

        _refreshTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(pollSeconds)
        };

        // Each non-null selection loads that ticket's conversation on the main thread.
        // LoadDetailAsync catches its own exceptions, so nothing escapes this async subscription.
        this.WhenAnyValue(x => x.SelectedTicket)
            .Where(t => t is not null && !_suppressDetailLoad)
            .ObserveOn(SchedulerProvider.MainThread)
            .Subscribe(async t => await SelectTicketAsync(t!));

        // RefreshSelectedQuietAsync skips a tick while a foreground load runs, while the create
        // form is open, or when nothing is selected.
        _refreshTimer.Tick += async (_, _) => await RefreshSelectedQuietAsync();

        if (IsLoggedIn)
            _refreshTimer.Start();

        // Submitting needs a non-whitespace title and content. DistinctUntilChanged passes on only
        // real changes of the flag.
        var canCreate = this.WhenAnyValue(x => x.CreateTitle, x => x.CreateContent,
            (title, content) => !string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(content))
            .ObserveOn(SchedulerProvider.MainThread)
            .DistinctUntilChanged();
        SubmitCreateCommand = ReactiveCommand.CreateFromTask(SubmitCreateAsync, canCreate);
        // SubmitCreateAsync has no catch block, so its exceptions surface here, where they are
        // logged and shown.
        SubmitCreateCommand.ThrownExceptions.Subscribe(ex =>
        {
            Log.Error(ex, "创建工单异常");
            ErrorMessage = $"创建失败：{ex.Message}";
        });

        // Also disabled while IsSending is true, so a second send can't start while one is in
        // flight.
        var canSend = this.WhenAnyValue(x => x.InputText, x => x.SelectedTicket, x => x.IsSending,
            (input, ticket, sending) => !string.IsNullOrWhiteSpace(input) && ticket is not null &&
                                        ticket.Status != "closed" && !sending)
            .ObserveOn(SchedulerProvider.MainThread)
            .DistinctUntilChanged();

        SendCommand = ReactiveCommand.CreateFromTask(SendAsync, canSend);
        // SendAsync has no catch block either; network exceptions land here.
        SendCommand.ThrownExceptions.Subscribe(ex =>
        {
            Log.Error(ex, "工单回复异常");
            ErrorMessage = $"发送失败：{ex.Message}";
        });

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadTicketsAsync);
        RefreshCommand.ThrownExceptions.Subscribe(ex => ErrorMessage = $"刷新失败：{ex.Message}");

        CloseTicketCommand = ReactiveCommand.CreateFromTask(CloseTicketAsync);
        CloseTicketCommand.ThrownExceptions.Subscribe(ex => ErrorMessage = $"关闭失败：{ex.Message}");

        // Opening the form clears the previous input and resets the category to "other". In
        // preview mode it does nothing.
        StartCreateCommand = ReactiveCommand.Create(() =>
        {
            if (!IsLoggedIn) return;
            IsCreating = true;
            CreateTitle = string.Empty;
            CreateCategory = "other";
            CreateContent = string.Empty;
        });

        // Initial load is fire-and-forget. LoadTicketsAsync catches and reports its own
        // exceptions.
        if (IsLoggedIn)
            _ = LoadTicketsAsync();
    }

    /// <summary>
    /// 加载工单列表
    /// </summary>
    private async Task LoadTicketsAsync()
    {
        // Admins get page 1 (up to 50) of open tickets from the admin list, and others get page 1
        // of their own tickets. On a transport failure the message is shown and the current list
        // is left as it is.
        if (!IsLoggedIn) return;
        IsLoading = true;
        ErrorMessage = string.Empty;
        try
        {
            if (IsAdmin)
            {
                // Only status "open" is requested, so replied and closed tickets do not appear in
                // the admin list.
                var adminResult = await AuthApi.PostWithTokenAsync<TicketAdminListRequestDto, AdminPageResult<TicketItemDto>>(
                    "api/ticket/admin-list",
                    new TicketAdminListRequestDto
                    {
                        Status = "open",
                        PageIndex = 1,
                        PageSize = 50
                    });
                if (!adminResult.TransportOk)
                {
                    ErrorMessage = adminResult.Message;
                    return;
                }

                // The whole collection is replaced, not edited in place. Null Data gives an empty
                // list.
                Tickets = new ObservableCollection<TicketItemDto>(adminResult.Data?.Items ?? []);
                Log.Information("工单中心（管理员）：待处理工单 {Count} 个", Tickets.Count);
                return;
            }

            var myResult = await AuthApi.PostWithTokenAsync<TicketMyListRequestDto, AdminPageResult<TicketItemDto>>(
                "api/ticket/my-list",
                new TicketMyListRequestDto { PageIndex = 1, PageSize = 50 });
            if (!myResult.TransportOk)
            {
                ErrorMessage = myResult.Message;
                return;
            }

            Tickets = new ObservableCollection<TicketItemDto>(myResult.Data?.Items ?? []);
            Log.Information("工单中心：已加载 {Count} 个工单", Tickets.Count);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "加载工单列表异常");
            ErrorMessage = "加载失败：" + ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// 未登录时展示的预览工单。
    /// </summary>
    private void LoadDemoData()
    {
        // Id -1 marks the demo ticket, and its status "replied" makes CanReply true.
        var demoTicket = new TicketItemDto
        {
            Id = -1,
            TicketNo = "DEMO-0001",
            Title = "示例：会员如何激活？",
            Category = "activation",
            Status = "replied",
            LastReplyAt = DateTime.Now
        };
        Tickets = new ObservableCollection<TicketItemDto>
        {
            demoTicket
        };
        // Suppressed so the selection change does not start a detail load for the demo ticket.
        _suppressDetailLoad = true;
        SelectedTicket = demoTicket;
        _suppressDetailLoad = false;
        // Message times are 30, 25 and 20 minutes before now, formatted like server messages.
        Messages = new ObservableCollection<TicketMessageDisplay>
        {
            new()
            {
                SenderType = "user",
                SenderName = "我",
                Content = "您好，购买之后要怎么激活会员呢？",
                TimeText = DateTime.Now.AddMinutes(-30).ToString("MM-dd HH:mm"),
                IsMine = true,
                AdminView = false
            },
            new()
            {
                SenderType = "admin",
                SenderName = "小优助理",
                Content = "您好！支付成功后把支付记录发给客服，客服会尽快开通。",
                TimeText = DateTime.Now.AddMinutes(-25).ToString("MM-dd HH:mm"),
                IsMine = false,
                AdminView = false
            },
            new()
            {
                SenderType = "user",
                SenderName = "我",
                Content = "好的，了解了，响应真快，谢谢！",
                TimeText = DateTime.Now.AddMinutes(-20).ToString("MM-dd HH:mm"),
                IsMine = true,
                AdminView = false
            }
        };
        // These computed properties depend on SelectedTicket, so bindings are told to re-read
        // them.
        this.RaisePropertyChanged(nameof(SelectedCategoryLabel));
        this.RaisePropertyChanged(nameof(SelectedStatusText));
        this.RaisePropertyChanged(nameof(CanReply));
        this.RaisePropertyChanged(nameof(InputHintText));
    }

    /// <summary>
    /// 切换选中工单并加载对话
    /// </summary>
    private async Task SelectTicketAsync(TicketItemDto item)
    {
        if (item is null || !IsLoggedIn) return;
        await LoadDetailAsync(item);
    }

    /// <summary>
    /// 静默刷新当前工单（后台轮询用）
    /// </summary>
    private async Task RefreshSelectedQuietAsync()
    {
        var current = SelectedTicket;
        // Polling is skipped with no selection, during a foreground load, or while the create form
        // is open.
        if (current is null || IsLoading || IsCreating)
            return;

        await LoadDetailAsync(current, quiet: true);
    }

    /// <summary>
    /// 加载工单对话详情
    /// </summary>
    private async Task LoadDetailAsync(TicketItemDto item, bool quiet = false)
    {
        if (!IsLoggedIn) return;
        // A quiet poll leaves IsLoading and ErrorMessage untouched, so polling neither flashes the
        // loading state nor overwrites a shown error. Its transport failures are dropped silently,
        // and its exceptions are only logged.
        if (!quiet)
        {
            IsLoading = true;
            ErrorMessage = string.Empty;
        }
        try
        {
            // Admins read through the admin detail endpoint; the ticket Id is the same in both
            // cases.
            var result = await AuthApi.PostWithTokenAsync<TicketDetailRequestDto, TicketDetailDto>(
                IsAdmin ? "api/ticket/admin-detail" : "api/ticket/detail",
                new TicketDetailRequestDto { TicketId = item.Id });
            if (!result.TransportOk)
            {
                if (!quiet) ErrorMessage = result.Message;
                return;
            }

            // A result for a ticket that is no longer selected, or a poll that ends while the create
            // form is open, is dropped so it neither moves the selection back nor closes the form.
            if (SelectedTicket != item || (quiet && IsCreating))
                return;

            // Kept to spot new replies from a poll; for example, 3 messages before and 4 after
            // logs one line.
            var prevCount = Messages.Count;
            SelectedTicket = item;
            // A foreground load closes the create form. A quiet load never reaches here while the
            // form is open.
            IsCreating = false;
            // The message list is rebuilt from the server each time, which also replaces any
            // locally appended reply.
            Messages = new ObservableCollection<TicketMessageDisplay>(
                (result.Data?.Messages ?? []).Select(m => ToDisplay(m, IsAdmin)));
            this.RaisePropertyChanged(nameof(SelectedCategoryLabel));
            this.RaisePropertyChanged(nameof(SelectedStatusText));
            this.RaisePropertyChanged(nameof(CanReply));
            this.RaisePropertyChanged(nameof(InputHintText));

            if (quiet && Messages.Count > prevCount)
                Log.Information("工单 {TicketNo} 收到新回复，共 {Count} 条", item.TicketNo, Messages.Count);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "加载工单详情异常");
            if (!quiet)
                ErrorMessage = "加载失败：" + ex.Message;
        }
        finally
        {
            if (!quiet)
                IsLoading = false;
        }
    }

    /// <summary>
    /// 发送回复
    /// </summary>
    private async Task SendAsync()
    {
        // The canSend conditions are checked again here.
        if (!IsLoggedIn) return;
        if (SelectedTicket is null || string.IsNullOrWhiteSpace(InputText))
            return;

        IsSending = true;
        ErrorMessage = string.Empty;
        // The reply belongs to the ticket selected when it was sent, even if the user selects
        // another ticket while it is on its way.
        var ticket = SelectedTicket;
        try
        {
            // On either failure level, a transport failure or Succeeded not true, InputText is
            // kept so the user can retry.
            var result = await AuthApi.PostWithTokenAsync<TicketReplyRequestDto, AdminResultDto>(
                IsAdmin ? "api/ticket/admin-reply" : "api/ticket/reply",
                new TicketReplyRequestDto
                {
                    TicketId = ticket.Id,
                    Content = InputText.Trim()
                });
            if (!result.TransportOk)
            {
                ErrorMessage = result.Message;
                return;
            }

            if (result.Data?.Succeeded != true)
            {
                ErrorMessage = result.Data?.Message ?? "发送失败";
                return;
            }

            // The sent message is appended locally instead of reloaded, and only while its ticket is
            // still shown; the next detail load replaces the whole list from the server.
            var sent = InputText.Trim();
            if (SelectedTicket == ticket)
                Messages.Add(new TicketMessageDisplay
                {
                    SenderType = IsAdmin ? "admin" : "user",
                    SenderName = IsAdmin ? "小优助理" : "我",
                    Content = sent,
                    TimeText = DateTime.Now.ToString("MM-dd HH:mm"),
                    IsMine = true,
                    AdminView = IsAdmin
                });
            // Input is cleared only after a successful send.
            InputText = string.Empty;
            // Status is updated locally on the ticket captured at send time: an admin reply gives
            // "replied", and a user reply gives "open".
            ticket.Status = IsAdmin ? "replied" : "open";
            ticket.LastReplyAt = DateTime.Now;
            this.RaisePropertyChanged(nameof(SelectedStatusText));
            this.RaisePropertyChanged(nameof(CanReply));
            Log.Information("工单回复已发送：{TicketNo}（身份：{Role}）", ticket.TicketNo, IsAdmin ? "管理员" : "用户");
        }
        finally
        {
            IsSending = false;
        }
    }

    /// <summary>
    /// 关闭工单
    /// </summary>
    private async Task CloseTicketAsync()
    {
        // Nothing to do without a selection or for an already closed ticket.
        if (SelectedTicket is null || SelectedTicket.Status == "closed")
            return;

        // Modal confirmation on the UI thread, so nothing below runs until the user answers.
        var confirm = MessageBox.Show(
            $"确定关闭工单 {SelectedTicket.TicketNo} 吗？关闭后用户不能再回复。",
            "关闭确认",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);
        if (confirm != MessageBoxResult.Yes)
            return;

        IsLoading = true;
        ErrorMessage = string.Empty;
        try
        {
            var closeResult = await AuthApi.PostWithTokenAsync<TicketSetStatusRequestDto, AdminResultDto>(
                "api/ticket/set-status",
                new TicketSetStatusRequestDto
                {
                    TicketId = SelectedTicket.Id,
                    Status = "closed",
                    Reason = "管理员客户端关闭"
                });
            if (!closeResult.TransportOk)
            {
                ErrorMessage = closeResult.Message;
                return;
            }
            if (closeResult.Data?.Succeeded != true)
            {
                ErrorMessage = closeResult.Data?.Message ?? "关闭失败";
                return;
            }

            Log.Information("工单已关闭：{TicketNo}", SelectedTicket.TicketNo);
            // Marked closed locally so the status text and CanReply update before the ticket
            // leaves the list.
            SelectedTicket.Status = "closed";
            this.RaisePropertyChanged(nameof(SelectedStatusText));
            this.RaisePropertyChanged(nameof(CanReply));
            Tickets.Remove(SelectedTicket);
            // Selects the first remaining ticket, or null if none is left. A non-null selection
            // triggers its detail load through the subscription.
            SelectedTicket = Tickets.FirstOrDefault();
            // Then the list is reloaded from the server, which replaces Tickets entirely.
            await LoadTicketsAsync();
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// 提交新建工单
    /// </summary>
    private async Task SubmitCreateAsync()
    {
        IsLoading = true;
        ErrorMessage = string.Empty;
        try
        {
            // Title and content are trimmed; the category key is sent as it is.
            var createResult = await AuthApi.PostWithTokenAsync<TicketCreateRequestDto, TicketDetailDto>(
                "api/ticket/ticket-create",
                new TicketCreateRequestDto
                {
                    Title = CreateTitle.Trim(),
                    Category = CreateCategory,
                    Content = CreateContent.Trim()
                });
            if (!createResult.TransportOk)
            {
                ErrorMessage = createResult.Message;
                return;
            }

            // Data is taken to be present whenever the transport succeeded.
            var detail = createResult.Data!;
            // A list row is built from the returned detail, with LastReplyAt set to the local time
            // now.
            var newTicket = new TicketItemDto
            {
                Id = detail.Id,
                TicketNo = detail.TicketNo,
                Title = detail.Title,
                Category = detail.Category,
                Status = detail.Status,
                LastReplyAt = DateTime.Now
            };
            // Inserted at the top, so the new ticket appears first until the next list reload.
            Tickets.Insert(0, newTicket);
            IsCreating = false;
            // The subscription is suppressed so the detail load below runs once and is awaited
            // inside this method, instead of also starting fire-and-forget.
            _suppressDetailLoad = true;
            SelectedTicket = newTicket;
            _suppressDetailLoad = false;
            await SelectTicketAsync(newTicket);
            Log.Information("工单创建成功：{TicketNo}", detail.TicketNo);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Admin senders always get the fixed assistant name. IsMine depends on the viewer: in the
    /// admin view an "admin" message is the viewer's own, and in the user view a "user" message is.
    /// Times are converted to local time and formatted as month-day hour:minute.
    /// </summary>
    private static TicketMessageDisplay ToDisplay(TicketMessageDto m, bool adminView) => new()
    {
        SenderType = m.SenderType,
        SenderName = m.SenderType == "admin" ? "小优助理" : m.SenderName,
        Content = m.Content,
        TimeText = m.CreatedAt.ToLocalTime().ToString("MM-dd HH:mm"),
        IsMine = adminView ? m.SenderType == "admin" : m.SenderType == "user",
        AdminView = adminView
    };
}
