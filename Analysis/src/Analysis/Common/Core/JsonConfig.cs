/*
 * Shares one JsonSerializerOptions instance that writes camelCase names and, when reading, matches
 * names case-insensitively and accepts trailing commas.
 */
using System.Text.Json;

namespace Analysis.Common.Core;

/// <summary>
/// JSON序列化配置
/// </summary>
public class JsonConfig
{
    public static readonly JsonSerializerOptions DefaultJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}
