using MainService.Shared.Models;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Linq;
using MainService.Shared.Entities;
using MainService.Shared.Enums.Stock;
using MainService.Shared.Extensions;
using MainService.Shared.Models.Validation;

namespace MainService.Shared.Dtos
{
    /// <summary>
    /// 响应数据DTO_东方财富_单只股票详情(JSON)
    /// </summary>
    [JsonSourceGenerationOptions(
       PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified,
       DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
       ReadCommentHandling = JsonCommentHandling.Skip)]
    [JsonSerializable(typeof(List<StockQuotesRealTimeFromJsonDto>))]
    [JsonSerializable(typeof(StockQuotesRealTimeFromJsonDto))]
    public partial class StockJsonContext : JsonSerializerContext
    {

    }
}
