/*
 * One system announcement as returned by IBroadcastApiClient.GetActiveAsync: an id, title, body
 * text and publish time.
 */
using System;

namespace MainService.Shared.Dtos.System;

/// <summary>
/// 系统广播（公告）
/// </summary>
public class BroadcastDto
{
    public long Id { get; set; }
    /// <summary>标题</summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>正文</summary>
    public string Content { get; set; } = string.Empty;
    /// <summary>发布时间</summary>
    public DateTime CreatedAt { get; set; }
}
