namespace MainService.Shared.Dtos;

/// <summary>
/// 实时报价解析结果项（JSON）
/// </summary>
public class StockQuotesRealTimeFromJsonDto
{
}
