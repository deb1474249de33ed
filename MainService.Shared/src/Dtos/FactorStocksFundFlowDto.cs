/*
 * Carries per-stock fund-flow figures for one trading day. The response holds the date as text and
 * a list of items, and each item pairs score and rank with net inflow amounts and ratios split by
 * order size.
 */
using System.Collections.Generic;

namespace MainService.Shared.Dtos;

public class FactorStockFundFlowItemDto
{
    public double Score { get; set; }
    public int ScoreRank { get; set; }
    public string SecuCode { get; set; } = string.Empty;
    public string NameAbbr { get; set; } = string.Empty;
    public double ChangeRate { get; set; }
    /// <summary>
    /// Inflows are whole-number longs here, while SectorFundFlowItemDto stores the same kinds of
    /// figures as doubles.
    /// </summary>
    public long MainInflow { get; set; }
    public double MainRatio { get; set; }
    public long SuperInflow { get; set; }
    public double SuperRatio { get; set; }
    public long LargeInflow { get; set; }
    public double LargeRatio { get; set; }
    public long MediumInflow { get; set; }
    public double MediumRatio { get; set; }
    public long SmallInflow { get; set; }
    public double SmallRatio { get; set; }
}

public class FactorStocksFundFlowResponseDto
{
    public string TradeDate { get; set; } = string.Empty;
    public List<FactorStockFundFlowItemDto> Stocks { get; set; } = new();
}
