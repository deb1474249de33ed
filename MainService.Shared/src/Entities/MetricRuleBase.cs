namespace MainService.Shared.Entities;

/// <summary>
/// 评分指标规则基类
/// </summary>
public abstract class MetricRuleBase
{
}
