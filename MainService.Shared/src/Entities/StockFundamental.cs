namespace MainService.Shared.Entities;

/// <summary>
/// 个股基本面表
/// </summary>
public class StockFundamental
{
    /// <summary>行业板块代码</summary>
    public string IndustryCode2 { get; set; } = string.Empty;
    /// <summary>行业名称</summary>
    public string IndustryName2 { get; set; } = string.Empty;
    /// <summary>动态市盈率</summary>
    public double PeDynamic { get; set; }
}
