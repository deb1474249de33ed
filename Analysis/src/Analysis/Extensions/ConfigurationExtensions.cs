/*
 * Reads a time interval from a configuration section, accepting either a bare number in a
 * caller-chosen unit or TimeSpan text.
 */
using System.Globalization;
using Analysis.Config;
using Microsoft.Extensions.Configuration;

namespace Analysis.Extensions;

/// <summary>
/// 配置读取扩展
/// </summary>
public static class ConfigurationExtensions
{
    /// <summary>
    /// 读取时间间隔：缺失或空白 → 默认值；纯数字 → 按 <paramref name="unit"/> 计；否则按 TimeSpan 文本（如 "00:05:00"）解析
    /// </summary>
    public static TimeSpan GetTimeSpan(this IConfigurationSection section, string key, TimeSpan defaultValue, TimeSpanUnit unit)
    {
        var text = section[key];
        if (string.IsNullOrWhiteSpace(text))
            return defaultValue;

        // Uses invariant culture: "1.5" with Minutes gives 90 seconds, while "1,5" is not a number
        // here and falls through to TimeSpan.Parse.
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        {
            return unit switch
            {
                TimeSpanUnit.Hours => TimeSpan.FromHours(number),
                TimeSpanUnit.Minutes => TimeSpan.FromMinutes(number),
                TimeSpanUnit.Seconds => TimeSpan.FromSeconds(number),
                TimeSpanUnit.Milliseconds => TimeSpan.FromMilliseconds(number),
                _ => TimeSpan.FromDays(number)
            };
        }

        // Text such as "00:05:00" ignores the unit; text that fits neither form throws
        // FormatException.
        return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
    }
}
