/*
 * Returns sector fund flows for a trading day, split into an industry list and a concept list that
 * share one item type. IsIndustry also marks each item.
 */
using System.Collections.Generic;

namespace MainService.Shared.Dtos;

public class SectorFundFlowItemDto
{
    public string IndustryCode { get; set; } = string.Empty;
    public string IndustryName { get; set; } = string.Empty;
    public bool IsIndustry { get; set; }
    public double ChangeRate { get; set; }
    public double Price { get; set; }
    /// <summary>
    /// Inflow amounts are doubles here, unlike the long inflows in the stock-level DTOs.
    /// </summary>
    public double MainInflow { get; set; }
    public double MainRatio { get; set; }
    public double SuperInflow { get; set; }
    public double SuperRatio { get; set; }
    public double LargeInflow { get; set; }
    public double LargeRatio { get; set; }
    public double MediumInflow { get; set; }
    public double MediumRatio { get; set; }
    public double SmallInflow { get; set; }
    public double SmallRatio { get; set; }
}

public class SectorFundFlowResponseDto
{
    public List<SectorFundFlowItemDto> Industries { get; set; } = new();
    public List<SectorFundFlowItemDto> Concepts { get; set; } = new();
    public string TradeDate { get; set; } = string.Empty;
}
