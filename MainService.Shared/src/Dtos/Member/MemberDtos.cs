/*
 * Shapes the caller's membership summary: effective role codes plus two lists of
 * MemberMembershipItemDto, the records in force and the recent ones. The same record type serves
 * both lists, and DaysLeft is nullable so that records no longer in force carry no count.
 */
using System;
using System.Collections.Generic;

namespace MainService.Shared.Dtos.Member;

/// <summary>我的会员信息</summary>
public class MyMembershipDto
{
    public string UserName { get; set; } = string.Empty;
    /// <summary>角色（如 premium_vip、admin、free_user）</summary>
    public List<string> Roles { get; set; } = new();
    /// <summary>生效中的会员</summary>
    public List<MemberMembershipItemDto> ActiveMemberships { get; set; } = new();
    /// <summary>最近的会员记录</summary>
    public List<MemberMembershipItemDto> RecentMemberships { get; set; } = new();
}

/// <summary>一条会员记录</summary>
public class MemberMembershipItemDto
{
    /// <summary>会员类型（等级角色）</summary>
    public string MembershipType { get; set; } = string.Empty;
    /// <summary>状态（如 active、expired）</summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// StartAt and EndAt bound the record's period; no order between them is enforced here.
    /// </summary>
    public DateTime StartAt { get; set; }
    public DateTime EndAt { get; set; }
    /// <summary>剩余天数（已失效为空）</summary>
    public int? DaysLeft { get; set; }
    /// <summary>支付方式（manual = 管理员开通）</summary>
    public string? PaymentMethod { get; set; }
}
