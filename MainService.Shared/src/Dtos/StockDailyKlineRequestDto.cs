/*
 * Asks for daily candles of the listed codes from a start date to an optional end date, optionally
 * with benchmark candles.
 */
using System;
using System.Collections.Generic;

namespace MainService.Shared.Dtos;

public class StockDailyKlineRequestDto
{
    public List<string> SecuCodes { get; set; } = new();
    public DateTime StartDate { get; set; }       // 必填：区间起点（包含）
    public DateTime? EndDate { get; set; }        // 可选：区间终点（包含）
    public bool IncludeBenchmark { get; set; } = false;  // 可选：是否附带基准日线数据
}
