using SqlSugar;
using System;

namespace MainService.Shared.Entities;

/// <summary>
/// Candidate stocks computed per user and trading day. The key is the composite of TradeDate,
/// UserId and SecuCode, so each user holds at most one row per stock per day, and writing the same
/// triple again hits the existing row. Being a record, two instances compare equal when every
/// property matches, not just the key. CreatedAt is skipped on SqlSugar updates, so the first
/// insert must set it. UpdatedAt has no default, so every write must set it.
/// </summary>
[SugarTable("user_dynamic_stocks")]
public record UserDynamicStocks
{
    /// <summary>
    /// 交易日期（复合主键的一部分）
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public DateOnly TradeDate { get; set; }

    /// <summary>
    /// UserId is part of the composite key. The same SecuCode on the same TradeDate can exist once
    /// for each user, so per-user queries must filter on UserId.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public int UserId { get; set; }

    /// <summary>
    /// 股票代码（带市场前缀，如 SH600000），主键的一部分
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public string SecuCode { get; set; } = string.Empty;

    /// <summary>
    /// 6 位数字代码
    /// </summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// 股票类型名称
    /// </summary>
    public string StockTypeName { get; set; } = string.Empty;

    /// <summary>
    /// 股票名称
    /// </summary>
    public string NameAbbr { get; set; } = string.Empty;

    /// <summary>
    /// 行业板块代码
    /// </summary>
    public string IndustryCode { get; set; } = string.Empty;

    /// <summary>
    /// 行业名称
    /// </summary>
    public string IndustryName { get; set; } = string.Empty;

    /// <summary>
    /// 股票评分
    /// </summary>
    public double Score { get; set; }

    /// <summary>
    /// 近 N 日涨跌幅 (%)
    /// </summary>
    [SugarColumn(ColumnName = "change_rate_10d")]
    public double ChangeRate10D { get; set; }

    /// <summary>
    /// 主力资金净流入 (万元)
    /// </summary>
    [SugarColumn(ColumnName = "ddx")]
    public double DDX { get; set; }

    /// <summary>
    /// 机构资金净流入预测 (万元)
    /// </summary>
    [SugarColumn(ColumnName = "predicted_ddx")]
    public double PredictedDDX { get; set; }

    /// <summary>
    /// 动态市盈率
    /// </summary>
    [SugarColumn(ColumnName = "pe_dynamic")]
    public double PeDynamic { get; set; }

    /// <summary>
    /// 评分排名（热门排名）
    /// </summary>
    public int ScoreRank { get; set; }

    /// <summary>
    /// 最新价
    /// </summary>
    public int Price { get; set; }

    /// <summary>
    /// 涨跌幅 (%)
    /// </summary>
    public double ChangeRate { get; set; }

    /// <summary>
    /// 量比
    /// </summary>
    public double VolumeRatio { get; set; }

    /// <summary>
    /// 换手率 (%)
    /// </summary>
    public double TurnoverRate { get; set; }

    /// <summary>
    /// 预测换手率 (%)
    /// </summary>
    public double PredictedTurnoverRate { get; set; }

    /// <summary>
    /// 成交量
    /// </summary>
    public long Volume { get; set; }

    /// <summary>
    /// 成交额
    /// </summary>
    public long Amount { get; set; }

    /// <summary>
    /// 异动次数
    /// </summary>
    public int AbnormalOccurrencesBuy { get; set; }

    /// <summary>
    /// 内盘
    /// </summary>
    public long InnerDisk { get; set; }

    /// <summary>
    /// 外盘
    /// </summary>
    public long OuterDisk { get; set; }

    /// <summary>
    /// 内外盘比率
    /// </summary>
    public double InnerOuterRatio { get; set; }

    /// <summary>
    /// 预测主力净流入比例
    /// </summary>
    public double PredictedMainRatio { get; set; }

    /// <summary>
    /// 趋势主力净流入 (万元)
    /// </summary>
    public double TrendMainInflow { get; set; }

    /// <summary>
    /// 趋势板块变动
    /// </summary>
    public double TrendIndustryChange { get; set; }

    /// <summary>
    /// 主力净流入比例 (%)
    /// </summary>
    public double MainRatio { get; set; }

    /// <summary>
    /// 主力净流入金额
    /// </summary>
    public long MainInflow { get; set; }

    /// <summary>
    /// 换手数 (近 31 日换手>2% 的天数)
    /// </summary>
    public int HslCount { get; set; }

    /// <summary>
    /// 大单买入次数
    /// </summary>
    public int LargeBuyCount { get; set; }

    /// <summary>
    /// 热门排名
    /// </summary>
    public int PopularityRank { get; set; }

    /// <summary>
    /// 成交额预测排名
    /// </summary>
    public int HotBoardCount { get; set; }

    /// <summary>
    /// 概念板块平均涨跌幅
    /// </summary>
    public double ConceptAvgChangeRate { get; set; }

    /// <summary>
    /// 标签
    /// </summary>
    public string Tags { get; set; } = string.Empty;

    /// <summary>
    /// 备忘
    /// </summary>
    public string Memo { get; set; } = string.Empty;

    /// <summary>
    /// 状态（0=过滤/排除, 1=未过滤/候选）
    /// </summary>
    public bool State { get; set; }


    // ==================== 基础审计字段 ====================

    /// <summary>
    /// 创建时间（入库时间，更新时不修改）
    /// </summary>
    [SugarColumn(IsOnlyIgnoreUpdate = true)]
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// 最后更新时间（记录更改时间）
    /// </summary>
    public DateTime UpdatedAt { get; set; }
}
