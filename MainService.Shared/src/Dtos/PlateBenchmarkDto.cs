using System;

namespace MainService.Shared.Dtos;

/// <summary>
/// 板块打板策略基准（单日）响应 DTO
/// 口径（与 test_call_load_limit_up.py / .github/workflows/backtest-full.yml 一致）：
///   买入：trade_date = 1/3 09:30，限价 = 09:25 跌停价 × 0.9999，跌停开板撮合
///   卖出：T+1 09:35 以市价限价（跌停价 × 0.97）卖出
///   (exit_price - entry_price) / entry_price × 100
///   机会均值：当日符合 ≥1 条规则的股票的 T+1 收益均值
///   基准：全市场 ≥10:00 首次涨停的所有股票 T+1 收益均值（与评分规则解耦）
/// </summary>
public class PlateBenchmarkDto
{
    /// <summary>交易日（UTC 零点约定）</summary>
    public DateTime TradeDate { get; set; }

    /// <summary>T+1（E1-E2 均退出）；无持仓日 / 数据不足时为 null</summary>
    public DateTime? T1Date { get; set; }

    /// <summary>当日股票池（view_metric_result 行数）</summary>
    public int StockCount { get; set; }

    /// <summary>实际可跑成交／退出的股票数（防止 NULL propagation 导致不可比）</summary>
    public int ComputableCount { get; set; }

    /// <summary>机会均值（现价买入 → T+1 退出，全量可计算股票均值）；无持仓或无可计算股票时为 null</summary>
    public double? AvgT1ReturnPct { get; set; }

    /// <summary>胜率 %（收益率 > 0 的股票占可计算股票比例）</summary>
    public double? WinRatePct { get; set; }

    /// <summary>基准 T+1 收益均值（无规则约束）；无持仓或无基准股票时为 null</summary>
    public double? BenchmarkT1ReturnPct { get; set; }

    /// <summary>状态消息（如「当日无持仓」「数据不足」）；null 表示正常</summary>
    public string? StatusMessage { get; set; }
}
