/*
 * Keeps at most one SignalR connection to options.HubUrl and publishes its state as text through a
 * BehaviorSubject. StartAsync disposes any earlier connection through StopAsync, then builds one
 * that gets its bearer token from ITokenService, reconnects automatically and forwards reconnect
 * and close events to the status stream. A failed start is logged and reported as status text
 * instead of being thrown. StopAsync clears the field before disposing, so IsConnectedSync turns
 * false at once.
 */
using System.Reactive.Subjects;
using Analysis.Common.Core.Token;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;

namespace Analysis.Services.SignalR;

/// <summary>
/// SignalR 配置项 - 绑定 appsettings.json 中 "SignalR" 节点
/// </summary>
public class StockSignalROptions
{
    /// <summary>Hub 相对路径</summary>
    public string HubPath { get; set; } = string.Empty;

    /// <summary>Hub 完整地址（BaseUrl + HubPath）</summary>
    public string HubUrl { get; set; } = string.Empty;
}

/// <summary>
/// 行情推送连接
/// </summary>
public interface IStockSignalRService
{
    /// <summary>当前是否已连接</summary>
    bool IsConnectedSync { get; }

    /// <summary>连接状态文本（状态栏显示）</summary>
    IObservable<string> ConnectionStatus { get; }

    /// <summary>建立连接（登录后）</summary>
    Task StartAsync(CancellationToken cancellationToken = default);

    /// <summary>断开连接（登出后）</summary>
    Task StopAsync();
}

/// <summary>
/// 以访问令牌连接 HubUrl 的 SignalR 客户端
/// </summary>
public class StockSignalRService(StockSignalROptions options, ITokenService tokenService,
    ILogger<StockSignalRService> logger) : IStockSignalRService
{
    /// <summary>
    /// Starts with an initial text, so a subscriber that attaches before StartAsync still gets a
    /// value, because BehaviorSubject replays the latest text to each new subscriber.
    /// </summary>
    private readonly BehaviorSubject<string> _status = new("待连接");
    private HubConnection? _connection;

    /// <inheritdoc />
    public bool IsConnectedSync => _connection?.State == HubConnectionState.Connected;

    /// <inheritdoc />
    public IObservable<string> ConnectionStatus => _status;

    /// <inheritdoc />
    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        // Calling StartAsync again replaces the connection instead of opening a second one.
        if (_connection is not null)
            await StopAsync();

        var connection = new HubConnectionBuilder()
            .WithUrl(options.HubUrl, o => o.AccessTokenProvider = () => tokenService.GetAccessTokenAsync())
            .WithAutomaticReconnect()
            .Build();
        // The handlers are attached before the start, so no later state change is missed; each
        // returns a completed Task through SetStatus because these events take Task-returning
        // handlers.
        connection.Reconnecting += _ => SetStatus("重连中");
        connection.Reconnected += _ => SetStatus("已连接");
        connection.Closed += _ => SetStatus("已断开");
        // Kept even if the start below fails, so the next StartAsync or StopAsync disposes it.
        _connection = connection;

        _status.OnNext("连接中");
        try
        {
            await connection.StartAsync(cancellationToken);
            _status.OnNext("已连接");
            logger.LogInformation("SignalR 已连接：{HubUrl}", options.HubUrl);
        }
        catch (Exception ex)
        {
            // Cancellation through cancellationToken also lands here and is reported as a failed
            // connection.
            _status.OnNext("连接失败");
            logger.LogError(ex, "SignalR 连接失败：{HubUrl}", options.HubUrl);
        }
    }

    /// <inheritdoc />
    public async Task StopAsync()
    {
        // Cleared before the await, so a repeated call sees null and returns without publishing a
        // second status.
        var connection = _connection;
        _connection = null;
        if (connection is null)
            return;

        await connection.DisposeAsync();
        _status.OnNext("已断开");
        logger.LogInformation("SignalR 已断开");
    }

    private Task SetStatus(string text)
    {
        _status.OnNext(text);
        return Task.CompletedTask;
    }
}
