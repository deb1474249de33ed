using System.Collections.Generic;

namespace MainService.Shared.Dtos;

/// <summary>
/// AI 投研助手所需的盘面上下文（热门概念板块 + 个股概念归属 + 评分规则摘要）
/// 传给 qwen-mcp 后，AI 可基于此上下文进行板块与个股的关联分析
/// </summary>
public class AiResearchContextDto
{
    /// <summary>当期热门板块（按 TradeDate 查询）</summary>
    public List<HotBoardDto> HotBoards { get; set; } = new();

    /// <summary>个股概念归属（仅包含推送 Top20 股票所属的板块）</summary>
    public List<StockHotBoardDto> StockHotBoards { get; set; } = new();

    /// <summary>评分规则摘要（提供给 AI 作为选股逻辑参考）</summary>
    public List<MetricRuleSummaryDto> ScoreRules { get; set; } = new();
}

/// <summary>热门板块 DTO（映射 view_metric_result）</summary>
public class HotBoardDto
{
    /// <summary>板块代码（如 BK0459 或 000001.SH）</summary>
    public string BoardCode { get; set; } = string.Empty;

    /// <summary>板块名称</summary>
    public string BoardName { get; set; } = string.Empty;

    /// <summary>是否为行业板块</summary>
    public bool IsIndustry { get; set; }

    /// <summary>涨跌幅 %</summary>
    public double ChangeRate { get; set; }

    /// <summary>主力净流入 万元</summary>
    public long MainInflow { get; set; }

    /// <summary>主力占比 %</summary>
    public double MainRatio { get; set; }
}

/// <summary>个股概念归属 DTO</summary>
public class StockHotBoardDto
{
    /// <summary>股票代码（6 位数字）</summary>
    public string SecuCode { get; set; } = string.Empty;

    /// <summary>热门排名</summary>
    public int HotBoardCount { get; set; }

    /// <summary>热门概念名称集合，逗号分隔（空字符串表示无热门概念）</summary>
    public string HotBoardNames { get; set; } = string.Empty;
}

/// <summary>评分规则摘要 DTO（供 AI 了解选股逻辑）</summary>
public class MetricRuleSummaryDto
{
    /// <summary>指标 code</summary>
    public string MetricId { get; set; } = string.Empty;

    /// <summary>指标名称</summary>
    public string MetricName { get; set; } = string.Empty;

    /// <summary>描述</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>权重</summary>
    public double Weight { get; set; }

    /// <summary>是否反向（越小越好）</summary>
    public bool IsReverse { get; set; }
}
