/*
 * Describes the stocks of one industry or concept on a trading day: price, change, turnover, and
 * net inflow amount and ratio for each order size. IndustryStocksResponseDto wraps the list
 * together with the industry code, name and date. The date is carried as a string rather than a
 * date type.
 */
using System.Collections.Generic;

namespace MainService.Shared.Dtos
{
    public class IndustryStockItemDto
    {
        public string SecuCode { get; set; } = string.Empty;
        public string NameAbbr { get; set; } = string.Empty;
        
        /// <summary>现价</summary>
        public double Price { get; set; }
        
        /// <summary>涨跌幅 (%)</summary>
        public double ChangeRate { get; set; }
        
        /// <summary>成交额 (元)</summary>
        public long TotalAmount { get; set; }
        
        /// <summary>主力净流入 (元)</summary>
        public long MainInflow { get; set; }
        
        /// <summary>主力净流入占比 (%)</summary>
        public double MainRatio { get; set; }

        /// <summary>特大单净流入 (元)</summary>
        public long SuperInflow { get; set; }
        
        /// <summary>特大单净流入占比 (%)</summary>
        public double SuperRatio { get; set; }

        /// <summary>大单净流入 (元)</summary>
        public long LargeInflow { get; set; }
        
        /// <summary>大单净流入占比 (%)</summary>
        public double LargeRatio { get; set; }

        /// <summary>中单净流入 (元)</summary>
        public long MediumInflow { get; set; }
        
        /// <summary>中单净流入占比 (%)</summary>
        public double MediumRatio { get; set; }

        /// <summary>小单净流入 (元)</summary>
        public long SmallInflow { get; set; }
        
        /// <summary>小单净流入占比 (%)</summary>
        public double SmallRatio { get; set; }
    }

    public class IndustryStocksResponseDto
    {
        public string IndustryCode { get; set; } = string.Empty;
        public string IndustryName { get; set; } = string.Empty;
        public string TradeDate { get; set; } = string.Empty;
        /// <summary>
        /// Stocks starts as an empty list, so readers can iterate it without a null check unless
        /// something assigns null.
        /// </summary>
        public List<IndustryStockItemDto> Stocks { get; set; } = new List<IndustryStockItemDto>();
    }
}
