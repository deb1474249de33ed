using SqlSugar;
using System;

namespace MainService.Shared.Entities;

/// <summary>
/// 自选股实体，对应数据库表 user_watchlist
/// </summary>
public class UserWatchlist
{
    /// <summary>
    /// 用户 ID（复合主键的一部分）
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public int UserId { get; set; }


    /// <summary>
    /// 股票完整代码（带市场前缀，如 SH600000），复合主键的一部分
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public string SecuCode { get; set; } = string.Empty;

    /// <summary>
    /// 6 位数字代码
    /// </summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// 股票名称
    /// </summary>
    public string NameAbbr { get; set; } = string.Empty;

    /// <summary>
    /// 是否启用（false 表示暂时移除但保留记录）
    /// </summary>
    public bool IsEnabled { get; set; } = true;
    /// <summary>
    /// Score is nullable unlike the other fields and stays null until set, so readers must not
    /// treat a missing score as zero.
    /// </summary>
    public float? Score { get; set; }
    /// <summary>
    /// Memo is null, not empty, unless assigned.
    /// </summary>
    public string? Memo { get; set; }

    /// <summary>
    /// 创建时间
    /// </summary>
    [SugarColumn(ColumnName = "created_at", IsOnlyIgnoreUpdate = true)]
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// 最后更新时间
    /// </summary>
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
}
