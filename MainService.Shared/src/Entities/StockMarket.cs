using System;

namespace MainService.Shared.Entities;

/// <summary>
/// 个股行情表（用户自选股四表关联的主表）
/// </summary>
public class StockMarket
{
    /// <summary>股票代码（带市场前缀，如 SH600000）</summary>
    public string SecuCode { get; set; } = string.Empty;
    /// <summary>股票简称</summary>
    public string NameAbbr { get; set; } = string.Empty;
    /// <summary>最新价</summary>
    public int Price { get; set; }
    /// <summary>涨跌幅 (%)</summary>
    public double ChangeRate { get; set; }
    /// <summary>量比</summary>
    public double VolumeRatio { get; set; }
    /// <summary>换手率 (%)</summary>
    public double TurnoverRate { get; set; }
    /// <summary>成交量</summary>
    public long Volume { get; set; }
    /// <summary>成交额</summary>
    public long Amount { get; set; }
    /// <summary>预测换手率 (%)</summary>
    public double PredictedTurnoverRate { get; set; }
    /// <summary>预测主力净流入比例</summary>
    public double PredictedMainRatio { get; set; }
    /// <summary>主力净流入比例 (%)</summary>
    public double MainRatio { get; set; }
    /// <summary>主力净流入金额</summary>
    public long MainInflow { get; set; }
    /// <summary>大单差值 (DDX)</summary>
    public double DDX { get; set; }
    /// <summary>预测 DDX</summary>
    public double PredictedDDX { get; set; }
    /// <summary>近10日涨跌幅</summary>
    public double ChangeRate10D { get; set; }
    /// <summary>人气榜排名</summary>
    public int PopularityRank { get; set; }
    /// <summary>交易日</summary>
    public DateOnly TradeDate { get; set; }
}
