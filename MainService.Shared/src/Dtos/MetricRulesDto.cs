/*
 * Carries metric scoring rules between client and service. A list response adds the template
 * version, an update flag and the caller's admin flag. A sync request sends rules back with a
 * force-overwrite switch, and a reset request names a single user by id. The rules only store
 * settings such as weight, score bounds and passing score; no scoring happens in these types.
 */
using System;
using System.Collections.Generic;

namespace MainService.Shared.Dtos
{
    /// <summary>
    /// 指标规则 DTO
    /// </summary>
    public class MetricRuleDto
    {
        /// <summary>
        /// Unlike the other DTOs, the string properties here have no initializer, so they stay null
        /// until assigned.
        /// </summary>
        public string MetricId { get; set; }
        public int Sort { get; set; }
        public int TypeId { get; set; }
        public bool IsEnable { get; set; }
        public bool IsReverse { get; set; }
        public bool IsScore { get; set; }
        public string DataSource { get; set; }
        public double ExtremeValue { get; set; }
        public double ScoreMin { get; set; }
        public double ScoreMax { get; set; }
        public double Weight { get; set; }
        public double PassingScore { get; set; }

        public string MetricName { get; set; }
        public string Unit { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public long ScaleFactor { get; set; }
        public float PercentileScaleFactor { get; set; }
        /// <summary>
        /// ExtremeValueRaw and ExtremeValue are separate fields; nothing here converts between them
        /// or applies ScaleFactor.
        /// </summary>
        public long ExtremeValueRaw { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// 获取指标规则列表响应
    /// </summary>
    public class MetricRulesResponseDto
    {
        public List<MetricRuleDto> Rules { get; set; } = new List<MetricRuleDto>();
        public long TemplateVersion { get; set; }
        public bool HasTemplateUpdate { get; set; }
        public bool IsAdmin { get; set; }
    }

    /// <summary>
    /// 同步指标规则请求 DTO
    /// </summary>
    public class SyncRulesRequestDto
    {
        public List<MetricRuleDto> Rules { get; set; } = new List<MetricRuleDto>();
        public bool ForceOverwrite { get; set; }
    }

    /// <summary>
    /// 管理员重置用户规则请求 DTO
    /// </summary>
    public class ResetUserRulesRequestDto
    {
        public int UserId { get; set; }
    }
}
