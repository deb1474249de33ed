using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MainService.Shared.Dtos;

/// <summary>
/// 实时报价解析结果项（东方财富 push2 接口，JSON 格式）
/// </summary>
[JsonSerializable(typeof(StockQuotesRealTimeFromJsonDto))]
[JsonSerializable(typeof(List<StockQuotesRealTimeFromJsonDto>))]
[JsonSourceGenerationOptions(
PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified,
DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
ReadCommentHandling = JsonCommentHandling.Skip
)]
public partial class StockJsonContext : JsonSerializerContext
{
}
