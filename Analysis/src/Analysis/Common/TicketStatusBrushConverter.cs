/*
 * Maps a ticket status string to a brush: "open", "replied" and "closed" get fixed amber, blue and
 * slate colors. Anything else, including null, gets gray. Matching is exact and case-sensitive,
 * and each call creates a new brush for the three known statuses.
 */
using System.Globalization;
using System.Windows.Data;

namespace Analysis.Common
{
    /// <summary>
    /// 工单状态 → 标识色
    /// </summary>
    public class TicketStatusBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value?.ToString()) switch
            {
                "open" => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(217, 119, 6)),   // amber
                "replied" => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(37, 99, 235)), // blue
                "closed" => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(148, 163, 184)), // slate
                _ => System.Windows.Media.Brushes.Gray
            };
        }
        /// <summary>
        /// One-way only; writing back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
