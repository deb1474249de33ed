/*
 * One stock's capital flow at one trade time, split into main, super, large, medium and small
 * tiers, each as an inflow amount and a ratio.
 */
using System;
using SqlSugar;

namespace MainService.Shared.Dtos;

public class StockCapitalFlowDto
{
    /// <summary>
    /// SecuCode with TradeTime forms the SqlSugar composite primary key, so one row per stock per
    /// trade time.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public string SecuCode { get; set; } = string.Empty;
    public string NameAbbr { get; set; } = string.Empty;
    [SugarColumn(IsPrimaryKey = true)]
    public DateTime TradeTime { get; set; }
    
    public long MainInflow { get; set; }
    public long SuperInflow { get; set; }
    public long LargeInflow { get; set; }
    public long MediumInflow { get; set; }
    public long SmallInflow { get; set; }
    
    public double MainRatio { get; set; }
    public double SuperRatio { get; set; }
    public double LargeRatio { get; set; }
    public double MediumRatio { get; set; }
    public double SmallRatio { get; set; }
}
