namespace Analysis.MainProgram.User.Ticket;

/// <summary>
/// UI 展示专用的工单消息
/// </summary>
public class TicketMessageDisplay
{
    /// <summary>发送方（user/admin）</summary>
    public string SenderType { get; set; } = string.Empty;

    /// <summary>发送方显示名</summary>
    public string SenderName { get; set; } = string.Empty;

    /// <summary>消息内容</summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>时间（已格式化）</summary>
    public string TimeText { get; set; } = string.Empty;

    /// <summary>是否为当前视角自己发出的消息（靠右显示）</summary>
    public bool IsMine { get; set; }

    /// <summary>是否为管理员视角</summary>
    public bool AdminView { get; set; }
}
