/*
 * Shapes for the support-ticket calls: list items, a detail with its message thread, and the
 * requests to create, read, reply to, change the status of and page through tickets. Status,
 * category and sender type are plain strings whose allowed values appear only in the comments, so
 * nothing here rejects other text. The list and detail shapes repeat the same ticket fields
 * instead of sharing a base type.
 */
using System;
using System.Collections.Generic;

namespace MainService.Shared.Dtos.Ticket;

/// <summary>工单列表项</summary>
public class TicketItemDto
{
    public long Id { get; set; }
    public string TicketNo { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    /// <summary>分类（payment/activation/account/bug/suggestion/other）</summary>
    public string Category { get; set; } = string.Empty;
    /// <summary>状态（open/replied/closed）</summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a list item can be sent without a last reply time.
    /// </summary>
    public DateTime? LastReplyAt { get; set; }
}

/// <summary>工单消息</summary>
public class TicketMessageDto
{
    /// <summary>发送方（user/admin）</summary>
    public string SenderType { get; set; } = string.Empty;
    public string SenderName { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

/// <summary>工单详情（含对话）</summary>
public class TicketDetailDto
{
    public long Id { get; set; }
    public string TicketNo { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to an empty list, never null, when the body omits it.
    /// </summary>
    public List<TicketMessageDto> Messages { get; set; } = new();
}

/// <summary>新建工单请求</summary>
public class TicketCreateRequestDto
{
    public string Title { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
}

/// <summary>工单详情请求</summary>
public class TicketDetailRequestDto
{
    public long TicketId { get; set; }
}

/// <summary>工单回复请求</summary>
public class TicketReplyRequestDto
{
    public long TicketId { get; set; }
    public string Content { get; set; } = string.Empty;
}

/// <summary>设置工单状态请求</summary>
public class TicketSetStatusRequestDto
{
    public long TicketId { get; set; }
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Optional text that goes with the status change.
    /// </summary>
    public string? Reason { get; set; }
}

/// <summary>我的工单列表请求</summary>
public class TicketMyListRequestDto
{
    /// <summary>
    /// No range is enforced here; both default to 0 when omitted, so the receiver has to decide
    /// what 0 means.
    /// </summary>
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

/// <summary>管理员工单列表请求</summary>
public class TicketAdminListRequestDto
{
    /// <summary>
    /// Nullable unlike the other status fields, so a list request can leave it out.
    /// </summary>
    public string? Status { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
