using System.Collections.Generic;
using System;

namespace MainService.Shared.Dtos
{
    /// <summary>
    /// 板块需求指标区间DTO
    /// </summary>
    public class PlateBenchmarkRangeDto
    {
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 每日的统计数据
        /// </summary>
        public List<PlateBenchmarkDayDto> Days { get; set; } = new List<PlateBenchmarkDayDto>();
    }

    /// <summary>
    /// 板块需求指标详情DTO
    /// </summary>
    public class PlateBenchmarkDetailDto
    {
        /// <summary>
        /// 交易日期
        /// </summary>
        public DateTime TradeDate { get; set; }

        /// <summary>
        /// T1日期
        /// </summary>
        public DateTime? T1Date { get; set; }

        /// <summary>
        /// 最新数据日期
        /// </summary>
        public DateTime? LatestDate { get; set; }

        /// <summary>
        /// 是否为盘中
        /// </summary>
        public bool Intraday { get; set; }

        /// <summary>
        /// 状态描述信息
        /// </summary>
        public string StatusMessage { get; set; }

        /// <summary>
        /// 前十个股列表
        /// </summary>
        public List<PlateBenchmarkDetailItemDto> Items { get; set; } = new List<PlateBenchmarkDetailItemDto>();
    }

    /// <summary>
    /// 板块需求指标详情项DTO
    /// </summary>
    public class PlateBenchmarkDetailItemDto
    {
        /// <summary>
        /// 个股代码（例如：000001）
        /// </summary>
        public string SecuCode { get; set; } = string.Empty;

        /// <summary>
        /// 名称简写
        /// </summary>
        public string NameAbbr { get; set; } = string.Empty;

        /// <summary>
        /// 强势评分（例如： 81.14）
        /// </summary>
        public double Score { get; set; }

        /// <summary>
        /// 评分排名（例如：1）
        /// </summary>
        public int ScoreRank { get; set; }

        /// <summary>
        /// 当日收盘涨跌幅（例如：9.9857）
        /// </summary>
        public double ChangeRate { get; set; }

        /// <summary>
        /// 运行日收盘价（例如：178.8）
        /// </summary>
        public double? RunClose { get; set; }

        /// <summary>
        /// T1收盘价（例如：19.69）
        /// </summary>
        public double? T1Close { get; set; }

        /// <summary>
        /// T+1涨跌幅%（例如：-5.66）
        /// </summary>
        public double? T1ReturnPct { get; set; }

        /// <summary>
        /// T5收盘价（例如：17.18）
        /// </summary>
        public double? T5Close { get; set; }

        /// <summary>
        /// T+5涨跌幅%（例如：-12.65）
        /// </summary>
        public double? T5ReturnPct { get; set; }

        /// <summary>
        /// 最新收盘价（例如：17.6）
        /// </summary>
        public double? LatestClose { get; set; }

        /// <summary>
        /// 最新涨跌幅%（例如：-11.69）
        /// </summary>
        public double? LatestReturnPct { get; set; }
    }
}
