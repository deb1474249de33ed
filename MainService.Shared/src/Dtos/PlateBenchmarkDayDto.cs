using System;

namespace MainService.Shared.Dtos;

/// <summary>
/// 单日板块基准结果（14:45 买入，T+1 退出）
/// 返回「全量 vs 过滤后」各自独立的均价、胜率、机会均价、机会数，便于对比选股规则效果。
/// 字段与当前选股规则表达式 / 买入卖出口径保持绝对同步（见 quant-service migrations）。
/// </summary>
public class PlateBenchmarkDayDto
{
    /// <summary>交易日（UTC 零点）</summary>
    public DateTime TradeDate { get; set; }

    /// <summary>T+1 交易日（UTC 零点约定）</summary>
    public DateTime? T1Date { get; set; }

    /// <summary>当日全量股票池数量（14:45|150 涨停标的）</summary>
    public int StockCountAll { get; set; }

    /// <summary>全量平均 T+1 收益 %（无数据时为 null）</summary>
    public double? AvgT1All { get; set; }

    /// <summary>全量胜率 %</summary>
    public double? WinRateAll { get; set; }

    /// <summary>过滤后股票数量（符合选股规则的股票）</summary>
    public int StockCountFiltered { get; set; }

    /// <summary>过滤后平均 T+1 收益 %（无数据时为 null）</summary>
    public double? AvgT1Filtered { get; set; }

    /// <summary>过滤后胜率 %</summary>
    public double? WinRateFiltered { get; set; }

    /// <summary>benchmark_t1_pct：全量市场 T+1 均值（与评分规则解耦；无基准股票时为 null）</summary>
    public double? BenchT1 { get; set; }
}
