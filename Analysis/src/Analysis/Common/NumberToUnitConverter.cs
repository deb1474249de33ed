/*
 * Formats a numeric binding value as display text with a Chinese magnitude or lot suffix. The
 * value is first normalized to decimal from a decimal, a numeric string or any IConvertible, and a
 * value that cannot be read is returned as its own text. With no parameter, the value is treated
 * as fen and divided by 100, and ApplySmartLogic then picks 亿, 万 or plain yuan. "元" or "yuan"
 * skips the division by 100. Any other parameter is read as "unit[,divisor]", handled by the unit
 * branches and finished by FormatResult.
 */
using System.Globalization;
using System.Windows.Data;

namespace Analysis.Common
{
    /// <summary>
    /// 数字转单位转换器 - 将原始数字转换为带单位的显示格式
    /// </summary>
    /// <remarks>
    /// 转换规则：
    /// - 输入值（传入源数据）默认为分，例如：10000代表100元
    /// - 转换为元（value / 100）
    /// - 根据parameter参数转换为目标单位
    /// - 智能小数位数显示
    /// </remarks>
    public class NumberToUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and DBNull give empty text, so missing database values render blank.
            if (value == null || value == DBNull.Value) return string.Empty;

            // 1. 初始化原始数值（转换为decimal，避免浮点精度问题）
            decimal rawValue = 0;
            if (value is decimal decValue)
            {
                rawValue = decValue;
            }
            else if (value is string strValue)
            {
                // Parsing uses the binding culture, so group and decimal separators follow that
                // culture.
                if (!decimal.TryParse(strValue, NumberStyles.Number, culture, out rawValue))
                {
                    return strValue; // 解析失败返回原始值
                }
            }
            else if (value is IConvertible convertible)
            {
                try
                {
                    rawValue = convertible.ToDecimal(culture);
                }
                catch
                {
                    // If conversion throws, for example on overflow or a non-numeric IConvertible,
                    // the value's own ToString is shown instead of failing the binding.
                    return value.ToString();
                }
            }
            else
            {
                return value.ToString();
            }

            // 2. 解析参数逻辑
            var paramStr = parameter as string;

            // 默认：源数据为分 -> 转为元：value / 100 -> 智能显示
            if (string.IsNullOrWhiteSpace(paramStr))
            {
                // Example: 1234500 fen → 12345 yuan → "1.23万".
                return ApplySmartLogic(rawValue / 100m, culture);
            }

            // 处理特殊别名
            if (paramStr.Trim().ToLower() == "元" || paramStr.Trim().ToLower() == "yuan")
            {
                return ApplySmartLogic(rawValue, culture);
            }

            // 处理复合单位参数: "万,100", "值:确定", etc.
            string targetUnit = "";
            decimal targetZeroCount = 1;

            var parts = paramStr.Split(',');
            if (parts.Length > 0) targetUnit = parts[0].Trim().ToLower();
            // On failure TryParse leaves targetZeroCount at 0, and the next line turns 0 back into
            // 1, so a missing, bad or zero divisor means no division. Example: "万,100" divides the
            // 万 value by 100.
            if (parts.Length > 1) decimal.TryParse(parts[1], out targetZeroCount);
            if (targetZeroCount == 0) targetZeroCount = 1;

            // 定义单位倍率
            // 元 -> 万: 1 / 10000
            // 元 -> 亿: 1 / 100,000,000
            // 元 -> 手: 1 / 100 (1手=100股)

            decimal convertedValue = rawValue;
            string suffix = "";

            if (targetUnit == "万")
            {
                // 元 → 万元：1万元 = 10000元
                convertedValue = rawValue / 10000m;
                suffix = "万";
            }
            else if (targetUnit == "亿")
            {
                // 元 → 亿元：1亿元 = 100000000元
                convertedValue = rawValue / 100000000m;
                suffix = "亿";
            }
            else if (targetUnit == "手")
            {
                // 传入的是股数，转换为手数（1手 = 100股）
                decimal handsValue = rawValue / 100m; // 股数转手数

                // 手数显示：超过1万手转换为万手
                if (Math.Abs(handsValue) >= 10000)
                {
                    convertedValue = handsValue / 10000m;
                    suffix = "万手";
                }
                else
                {
                    convertedValue = handsValue;
                    suffix = "手";
                }
            }
            else if (targetUnit.StartsWith("值"))
            {
                // 特殊自定义单位，例如 "值:确定"
                convertedValue = rawValue;
                // 取冒号后面的
                if (targetUnit.Contains(":"))
                {
                    // targetUnit was lowercased, so the suffix comes out lowercased too. A unit
                    // starting with 值 but with no ':' gets no suffix, and because the parameter
                    // was split on ',' the suffix cannot contain a comma.
                    var split = targetUnit.Split(':');
                    suffix = split.Length > 1 ? split[1] : "";
                }
            }
            else
            {
                // 如果单位不认识，直接原值
                convertedValue = rawValue;
            }

            // 3. 除以零位数系数
            convertedValue = convertedValue / targetZeroCount;

            // 4. 格式化输出
            return FormatResult(convertedValue, suffix, culture);
        }

        /// <summary>
        /// 智能单位逻辑：
        /// 1亿 (100,000,000) 以上 -> 显示为 "x.xx亿"
        /// 1万 (10,000) 以上 -> 显示为 "x.xx万"
        /// 小于1万 -> 显示为 "x.xx" (元 )
        /// </summary>
        private string ApplySmartLogic(decimal valueInYuan, CultureInfo culture)
        {
            // Thresholds compare absolute values, so negative amounts get the same units. Large
            // units round to at most two decimals, while plain yuan always shows two: 5 → "5.00",
            // 123456789 → "1.23亿".
            if (Math.Abs(valueInYuan) >= 100000000m) // 1亿
            {
                return (valueInYuan / 100000000m).ToString("0.##", culture) + "亿";
            }
            if (Math.Abs(valueInYuan) >= 10000m) // 1万
            {
                return (valueInYuan / 10000m).ToString("0.##", culture) + "万";
            }
            return valueInYuan.ToString("0.00", culture);
        }

        private string FormatResult(decimal value, string suffix, CultureInfo culture)
        {
            // 如果非常小接近0，显示为0，避免 1E-05
            if (Math.Abs(value) < 0.001m && value != 0)
            {
                // Nonzero magnitudes below 0.001 are shown with one significant digit, for example
                // 0.00042 → "0.0004", because the "0.##" format below would print them as "0".
                // Other values drop trailing zeros, so 3.10 → "3.1".
                return value.ToString("G1", culture) + suffix;
            }

            // 最多保留两位小数
            return value.ToString("0.##", culture) + suffix;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("仅支持单向绑定");
        }
    }
}
