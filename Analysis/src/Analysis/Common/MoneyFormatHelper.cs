using System;

namespace Analysis.Common;

/// <summary>
/// 金额格式化助手
/// 用于将分格式的金额转换为智能格式（如"2.78万"）
/// </summary>
public static class MoneyFormatHelper
{
    /// <summary>
    /// 将分转换为智能格式的金额字符串
    /// 小于1万显示为"2781.00"，大于等于1万显示为"2.78万"
    /// </summary>
    /// <param name="fen">金额（单位：分）</param>
    /// <returns>格式化后的金额字符串</returns>
    /// <remarks>
    /// 使用场景：题材详情标题动态显示
    /// 业务规则：
    /// - 金额为0返回"0"
    /// - 金额小于1万（10000元 = 1000000分）显示原值
    /// - 金额大于等于1万显示为"X.XX万"格式
    /// </remarks>
    public static string FormatFromFen(long fen)
    {
        // 处理0值
        if (fen == 0)
        {
            // Zero returns "0", not "0.00".
            return "0";
        }

        // 将分转换为元
        decimal yuan = fen / 100m;
        // The thresholds use the absolute value, so negatives get the same unit. Example: -2781000
        // fen is -27810 yuan, shown as "-2.78万". 278100 fen gives "2781.00".
        decimal absYuan = Math.Abs(yuan);

        // 亿级别（保留兼容）
        if (absYuan >= 100000000)
        {
            decimal yi = yuan / 100000000m;
            return $"{yi:F2}亿";
        }

        // 万级别
        if (absYuan >= 10000)
        {
            decimal wan = yuan / 10000m;
            return $"{wan:F2}万";
        }

        // 小于1万，显示原值
        return $"{yuan:F2}";
    }

    /// <summary>
    /// 将分转换为万为单位的数值（用于历史走势图）
    /// </summary>
    /// <param name="fen">金额（单位：分）</param>
    /// <returns>转换后的万为单位数值</returns>
    public static double FenToWan(long fen)
    {
        // 1万 yuan is 1000000 fen. Example: 2781000 fen gives 2.781, not rounded.
        return fen / 1000000.0;
    }
}
