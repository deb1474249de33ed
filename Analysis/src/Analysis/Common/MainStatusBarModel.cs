/*
 * Reactive model for the main status bar. It holds a running flag with its inverse, title and info
 * text slots, a connection status text and broadcast ticker fields. The constructor links
 * NotRunning to IsRunning and then clears state through ReSetConfig.
 */
using Analysis.Common;
using HandyControl.Controls;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Analysis.Common;

public partial class MainStatusBarModel : ReactiveObject
{
    [Reactive]
    private bool _isRunning;

    /// <summary>
    /// Written only by the constructor's subscription, never by the NotRunning setter.
    /// </summary>
    private bool _notRunning;

    public bool NotRunning
    {
        get => _notRunning;
        set
        {
            // NotRunning is always !IsRunning: setting it sets IsRunning, and the constructor's
            // subscription updates the field and raises the change.
            IsRunning = !value;
        }
    }

    [Reactive]
    private string title = string.Empty;

    [Reactive]
    private string infoTime = "";

    [Reactive]
    private string infoMain = "";

    [Reactive]
    private string info1 = "";

    [Reactive]
    private string info2 = "";

    [Reactive]
    private string info3 = "";

    [Reactive]
    private string info4 = "";

    /// <summary>
    /// 连接状态文本（用于显示数据同步状态）
    /// </summary>
    [Reactive]
    private string connectionStatusText = "待连接";

    /// <summary>
    /// 广播滚动文本（优先显示：多通道覆盖提示、告警摘要、最后收到一条广播）。
    /// </summary>
    [Reactive]
    private string _broadcastTickerText = string.Empty;

    /// <summary>
    /// 是否有可展示的广播内容
    /// </summary>
    [Reactive]
    private bool _hasBroadcast = false;

    public MainStatusBarModel()
    {
        // WhenAnyValue emits the current value at once, so NotRunning is already true before
        // ReSetConfig runs.
        this.WhenAnyValue(x => x.IsRunning)
            .Subscribe(running => this.RaiseAndSetIfChanged(ref _notRunning, !running, nameof(NotRunning)));
        ReSetConfig();
    }

    /// <summary>
    /// Leaves InfoTime, the connection status and the broadcast fields unchanged.
    /// </summary>
    public void ReSetConfig()
    {
        IsRunning = false;
        Title = "";
        InfoMain = "";
        Info1 = "";
        Info2 = "";
        Info3 = "";
        Info4 = "";
    }

}
