/*
 * A stock's code, name, latest price, change rate and update time, plus plate and main index
 * codes, the same fields StockDetailDto holds as a record.
 */
using System;

namespace MainService.Shared.Dtos;

public class StockMetricsDto
{
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Price and change rate are decimal here, unlike the double values in most other DTOs.
        /// </summary>
        public decimal NewPrice { get; set; }
        public decimal ChangeRate { get; set; }
        public DateTime UpdateTime { get; set; }

        /// <summary> 最近板块代码 </summary>
        public string PlateCode { get; set; } = string.Empty;

        /// <summary> 主指数标识 </summary>
        public string MainIndexCode { get; set; } = string.Empty;
}
