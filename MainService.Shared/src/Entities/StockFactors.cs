namespace MainService.Shared.Entities;

/// <summary>
/// 个股因子表
/// </summary>
public class StockFactors
{
    /// <summary>趋势主力净流入 (万元)</summary>
    public double TrendMainInflow { get; set; }
    /// <summary>趋势板块变动</summary>
    public double TrendIndustryChange { get; set; }
    /// <summary>异动次数</summary>
    public int AbnormalOccurrencesBuy { get; set; }
    /// <summary>换手数</summary>
    public int HslCount { get; set; }
    /// <summary>大单买入次数</summary>
    public int LargeBuyCount { get; set; }
    /// <summary>涉及的热门板块数量</summary>
    public int HotBoardCount { get; set; }
    /// <summary>概念板块平均涨跌幅</summary>
    public double ConceptAvgChangeRate { get; set; }
}
