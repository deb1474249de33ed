/*
 * Loads the active broadcasts through the API client into a bindable collection, selects the first
 * one and sets a status text with the count. After a non-empty load it saves the highest broadcast
 * Id as the user's last-read progress, but only when that Id is newer than the stored one. The
 * refresh command runs once during construction. Its failures go to the ThrownExceptions
 * subscription, which shows the error text and logs it.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;
using RxVoid = ReactiveUI.Primitives.RxVoid;
using ReactiveUI.SourceGenerators;
using MainService.Shared.Apis;
using MainService.Shared.Dtos.System;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using Analysis.MainProgram.User.Login;
using Analysis.Services;
using Microsoft.Extensions.Logging;
using Splat;

namespace Analysis.MainProgram.User.Broadcast;

public partial class BroadcastViewModel : ReactiveObject, IDisposable
{
    private readonly IBroadcastApiClient _broadcastApiClient;
    private readonly IUserSettingsService _userSettingsService;
    private readonly ILogger<BroadcastViewModel> _logger;

    [Reactive] private ObservableCollection<BroadcastDto> _broadcasts = [];
    [Reactive] private BroadcastDto? _selectedBroadcast;
    [Reactive] private string _tipInfo = "正在加载公告...";

    public Action? CloseAction { get; set; }
    public ReactiveCommand<RxVoid, RxVoid> RefreshCommand { get; }
    public ReactiveCommand<RxVoid, RxVoid> CloseCommand { get; }

    private readonly CompositeDisposable _disposables = new();

    public BroadcastViewModel()
    {
        // Services come from the Splat locator, and a missing registration throws here, so the
        // view model is never built with a null dependency.
        _broadcastApiClient = Locator.Current.GetService<IBroadcastApiClient>()
                              ?? throw new InvalidOperationException("无法获取 IBroadcastApiClient 实例");
        _userSettingsService = Locator.Current.GetService<IUserSettingsService>()
                               ?? throw new InvalidOperationException("无法获取 IUserSettingsService 实例");
        _logger = Locator.Current.GetService<ILogger<BroadcastViewModel>>()
                  ?? throw new InvalidOperationException("无法获取 ILogger<BroadcastViewModel> 实例");

        // A command created from a task cannot execute again while a load is still running.
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        // CloseAction is read when the command runs, so the view can set it after construction;
        // while it is null the command does nothing.
        CloseCommand = ReactiveCommand.Create(() => CloseAction?.Invoke());

        // 异常订阅
        RefreshCommand.ThrownExceptions.Subscribe(ex =>
        {
            TipInfo = "公告加载失败：" + ex.Message;
            _logger.LogError(ex, "公告加载失败");
        }).DisposeWith(_disposables);

        // 初始加载（失败已由 ThrownExceptions 处理，这里只需吞掉执行流的错误）
        RefreshCommand.Execute().Subscribe(_ => { }, _ => { });
    }

    private async Task LoadAsync()
    {
        TipInfo = "正在加载公告...";

        var list = await _broadcastApiClient.GetActiveAsync();
        // A new collection is assigned rather than refilled, so the reactive property raises a
        // change for its bindings.
        Broadcasts = new ObservableCollection<BroadcastDto>(list);
        SelectedBroadcast = list.FirstOrDefault();
        
        TipInfo = list.Count == 0 ? "暂无公告" : $"共 {list.Count} 条公告";

        // 记录已读进度
        var maxId = list.Count == 0 ? 0 : list.Max(b => b.Id);
        // For example, Ids 3, 7 and 5 give 7, while an empty list gives 0 and skips saving.
        if (maxId > 0)
        {
            try
            {
                var settings = await _userSettingsService.LoadAsync();
                // Progress is only raised, never lowered, so reloading an older list keeps the
                // stored value.
                if (maxId > settings.Settings.LastReadBroadcastId)
                {
                    settings.Settings.LastReadBroadcastId = maxId;
                    await _userSettingsService.SaveAsync(settings);
                }
            }
            catch (Exception ex)
            {
                // A failed settings load or save is logged as a warning and does not fault the
                // refresh, so the loaded list stays shown.
                _logger.LogWarning(ex, "保存公告已读进度失败");
            }
        }

        _logger.LogInformation("公告加载成功，共 {Count} 条", list.Count);
    }

    public void Dispose()
    {
        // Disposing ends the ThrownExceptions subscription.
        _disposables?.Dispose();
    }
}
