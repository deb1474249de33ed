/*
 * Daily candles for the requested stocks, with benchmark candles kept in a separate list.
 */
using System.Collections.Generic;

namespace MainService.Shared.Dtos;

public class StockDailyKlineResponseDto
{
    public List<StockDailyKlineDto> Stocks { get; set; } = new();
    public List<StockDailyKlineDto> Benchmark { get; set; } = new();
}
