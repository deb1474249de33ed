/*
 * One daily candle for a code: its trade date with open, high, low and close as doubles.
 */
using System;

namespace MainService.Shared.Dtos;

public class StockDailyKlineDto
{
    public string Code { get; set; } = string.Empty;
    public DateTime TradeDate { get; set; }
    public double Open { get; set; }
    public double High { get; set; }
    public double Low { get; set; }
    public double Close { get; set; }
}
