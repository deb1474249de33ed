namespace MainService.Shared.Entities;

/// <summary>
/// 个股盘口报价表
/// </summary>
public class StockQuotes
{
    /// <summary>内盘</summary>
    public long InnerDisk { get; set; }
    /// <summary>外盘</summary>
    public long OuterDisk { get; set; }
    /// <summary>内外盘比率</summary>
    public double InnerOuterRatio { get; set; }
}
