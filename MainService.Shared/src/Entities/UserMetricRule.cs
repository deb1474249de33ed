using SqlSugar;

namespace MainService.Shared.Entities
{
    /// <summary>
    /// 评分指标规则表，实体类，对应数据库表 user_metric_rule
    /// </summary>
    [SugarTable("user_metric_rule")]
    public class UserMetricRule: MetricRuleBase
    {
    }
}
