using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Analysis.Common
{
    /// <summary>
    /// 股票涨跌对应颜色转换器
    /// 
    /// 参数格式：颜色1,颜色2,颜色3 （逗号分隔，各项首尾空格会被忽略）
    /// 1. 第一个颜色：涨（数值 > 0）的颜色
    /// 2. 第二个颜色：跌（数值 < 0）的颜色
    /// 3. 第三个颜色：平（数值 = 0）的颜色
    /// 
    /// 颜色格式：
    /// 色名：Red / Green / Black等
    /// RGB值：RGB(255,0,0) / RGB(0,128,0)等
    /// #十六进制色号：#FF0000等
    /// 
    /// 示例：
    /// 1. 默认参数：Red, Green, Black
    /// 2. RGB形式：RGB(128,0,0),RGB(215,0,0),RGB(0,0,0)
    /// </summary>
    /// <example>
    /// 格式1：Red, Green, Black
    /// 格式2：RGB(213,0,0), RGB(4,172,0), Black
    /// 格式3：RGB(128,0,0),RGB(215,0,0),RGB(0,0,0)
    /// </example>
    public class StockChangeToColorConverter : IValueConverter
    {
        /// <summary>
        /// The Rise, Fall and Flat properties are defaults that a converter parameter overrides
        /// position by position.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 1. 初始颜色（使用属性中的默认值）
            Brush riseColor = RiseColor;  // 默认红色
            Brush fallColor = FallColor;  // 默认绿色
            Brush flatColor = FlatColor;  // 默认黑色

            // 2. 解析参数（优先使用参数中的颜色）
            var paramStr = parameter as string;  // 将参数转为字符串
            if (!string.IsNullOrWhiteSpace(paramStr))  // 参数不为空白时解析
            {
                // 以括号外的逗号分隔："Red, Green, Black" → ["Red", " Green", " Black"]，各项随后去除首尾空格
                var colors = ConverterTools.SplitColors(paramStr);
                if (colors.Length >= 1)  // 第一个值为涨色
                {
                    // A missing or empty segment (for example ",Blue") keeps the default colour
                    // for that position.
                    riseColor = ConverterTools.ParseColorToBrush(colors[0].Trim()) ?? RiseColor;  // 解析并转换颜色（先Trim去除首尾空格）
                }
                if (colors.Length >= 2)  // 第二个值为跌色
                {
                    fallColor = ConverterTools.ParseColorToBrush(colors[1].Trim()) ?? FallColor;  // 解析并转换颜色
                }
                if (colors.Length >= 3)  // 第三个值为平色
                {
                    flatColor = ConverterTools.ParseColorToBrush(colors[2].Trim()) ?? FlatColor;  // 解析并转换颜色
                }
            }

            // 3. 解析数值：统一转为double类型
            double change = 0;  // 初始为0
            // Null or values that aren't IConvertible keep change at 0 and therefore get the flat
            // colour.
            if (value is IConvertible convertible)  // 转换为IConvertible类型
            {
                try
                {
                    // Uses the binding culture, so the decimal separator in a numeric string has
                    // to match it.
                    change = convertible.ToDouble(culture);  // 转换为double类型
                }
                catch
                {
                    // 转换失败时返回平色
                    return flatColor;
                }
            }

            // 4. 根据涨跌返回对应颜色
            if (change > 0) return riseColor;    // 涨：返回涨色
            // NaN fails both comparisons and falls through to the flat colour.
            if (change < 0) return fallColor;    // 跌：返回跌色
            return flatColor;                    // 平：返回平色
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("StockChangeToColorConverter仅支持单向转换");
        }

        /// <summary>
        /// 默认涨色：红色（符合A股涨红习惯）
        /// </summary>
        public Brush RiseColor { get; set; } = Brushes.Red;

        /// <summary>
        /// 默认跌色：绿色（符合A股跌绿习惯）
        /// </summary>
        public Brush FallColor { get; set; } = Brushes.Green;

        /// <summary>
        /// 默认平色：黑色（保持中性）
        /// </summary>
        public Brush FlatColor { get; set; } = Brushes.Black;
    }

    /// <summary>
    /// 统一颜色解析工具（供颜色转换器复用）
    /// 支持格式：RGB(r,g,b) / #hex色号 / 标准色名
    /// </summary>
    internal static class ConverterTools
    {
        /// <summary>
        /// 按逗号拆分颜色参数，RGB(r,g,b) 括号内的逗号不拆分
        /// </summary>
        internal static string[] SplitColors(string paramStr) =>
            System.Text.RegularExpressions.Regex.Split(paramStr, @",(?![^(]*\))");

        internal static SolidColorBrush ParseColorToBrush(string colorStr)
        {
            // 空值检查
            if (string.IsNullOrWhiteSpace(colorStr)) return null;

            try
            {
                // 优先解析 RGB(r,g,b) 自定义格式
                if (colorStr.StartsWith("RGB(", StringComparison.OrdinalIgnoreCase))
                {
                    // "RGB(1,2,3)" splits into three parts; anything that isn't exactly three
                    // bytes from 0 to 255 falls through to the named/hex parser below.
                    var rgbParts = colorStr.Substring(4).TrimEnd(')').Split(',');  // 去掉前缀和右括号后按逗号拆分
                    if (rgbParts.Length == 3 &&
                        byte.TryParse(rgbParts[0].Trim(), out byte r) &&
                        byte.TryParse(rgbParts[1].Trim(), out byte g) &&
                        byte.TryParse(rgbParts[2].Trim(), out byte b))
                    {
                        return new SolidColorBrush(Color.FromRgb(r, g, b));
                    }
                }

                // 支持 #hex色号、标准色名
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorStr));
            }
            catch
            {
                // Any parse failure returns null so that callers can fall back with ??.
                return null;
            }
        }
    }
}
