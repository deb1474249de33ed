/*
 * One stock's minute bar: trade time, prices, change rate, volume ratio, main ratio, DDX, and its
 * industry's and the index's change rates.
 */
using System;

namespace MainService.Shared.Dtos;

public class StockMinuteFullDto
{
    public string SecuCode { get; set; } = string.Empty;
    public string NameAbbr { get; set; } = string.Empty;
    public DateTime TradeTime { get; set; }
    /// <summary>
    /// Prices, average price and MainRatio are int, so they hold whole numbers only.
    /// </summary>
    public int Open { get; set; }
    public int High { get; set; }
    public int Low { get; set; }
    public int Close { get; set; }
    public int AvgPrice { get; set; }
    public double StockChangeRate { get; set; }
    public double VolumeRatio { get; set; }
    public int MainRatio { get; set; }
    public double DDX { get; set; }
    public string IndustryName { get; set; } = string.Empty;
    /// <summary>
    /// Industry and index change rates are nullable, so a minute may lack either value.
    /// </summary>
    public double? IndustryChangeRate { get; set; }
    public double? IndexChangeRate { get; set; }
}
