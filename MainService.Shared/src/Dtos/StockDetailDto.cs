using System;

namespace MainService.Shared.Dtos;

/// <summary>
/// 个股详情DTO - 包含个股基本信息及关联的概念/行业/指数数据
/// </summary>
public record StockDetailDto
{
    /// <summary> 个股代码 </summary>
    public string Code { get; set; } = string.Empty;

    /// <summary> 个股名称 </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary> 最新价格 </summary>
    public decimal NewPrice { get; set; }

    /// <summary> 涨跌幅 </summary>
    public decimal ChangeRate { get; set; }

    /// <summary> 数据更新时间 </summary>
    public DateTime UpdateTime { get; set; }

    /// <summary> 所属概念板块代码 </summary>
    public string PlateCode { get; set; } = string.Empty;

    /// <summary> 主要指数相关代码 </summary>
    public string MainIndexCode { get; set; } = string.Empty;
}
