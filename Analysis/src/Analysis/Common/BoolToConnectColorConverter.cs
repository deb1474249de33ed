/*
 * Turns a bound bool into one of two brushes for a connection indicator. An optional
 * comma-separated parameter overrides the SuccessColor and FailedColor properties. Those
 * properties also serve as fallbacks when a parameter color cannot be parsed. Splitting and
 * parsing are done by ConverterTools, the same helpers the stock change converter uses.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Analysis.Common
{
    /// <summary>
    /// 布尔值转连接状态颜色转换器
    /// 参数格式：成功色在前，失败色在后，用逗号隔开
    /// 颜色支持色名、#十六进制色号或 RGB(r,g,b)
    /// </summary>
    /// <example>
    /// 参数格式：Green,Gray  /  RGB(76,175,80),Gray  /  RGB(76,175,80),RGB(245,123,98)
    /// </example>
    public class BoolToConnectColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 1. 初始颜色（使用属性中的默认值）
            Brush successColor = SuccessColor;
            Brush failedColor = FailedColor;

            // 2. 解析参数
            var paramStr = parameter as string;   // 将参数转为字符串
            if (!string.IsNullOrWhiteSpace(paramStr))  // 参数不为空白时解析
            {
                // SplitColors keeps the commas inside RGB(...) together, so "RGB(76,175,80),Gray"
                // yields two entries, not four.
                var colors = ConverterTools.SplitColors(paramStr);  // 分割参数（以括号外的逗号为分隔符）
                if (colors.Length >= 1)  // 前值为成功色
                {
                    // ParseColorToBrush returns null for blank or unparseable text, so a bad entry
                    // falls back to the property default instead of failing the binding.
                    successColor = ConverterTools.ParseColorToBrush(colors[0].Trim()) ?? SuccessColor; // 解析并转换颜色
                }
                if (colors.Length >= 2)  // 第二个值为失败色
                {
                    failedColor = ConverterTools.ParseColorToBrush(colors[1].Trim()) ?? FailedColor; // 解析并转换颜色
                }
            }

            // 3. 转换逻辑
            bool isSuccess = false;
            // Any value that is not a bool, including null or the string "True", is treated as
            // failure and gets the failed color.
            if (value is bool b)  // 是否为bool 类型
            {
                isSuccess = b; // 转换为bool 类型
            }

            return isSuccess ? successColor : failedColor; // 返回成功或失败颜色
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work; a binding that writes back from the target will throw
            // here.
            throw new NotImplementedException("BoolToConnectColorConverter仅支持单向转换");
        }

        /// <summary>
        /// 成功状态默认颜色：绿色
        /// 参数未传时使用
        /// </summary>
        public Brush SuccessColor { get; set; } = Brushes.Green;

        /// <summary>
        /// 失败状态默认颜色：灰色
        /// 参数未传时使用
        /// </summary>
        public Brush FailedColor { get; set; } = Brushes.Gray;
    }
}
