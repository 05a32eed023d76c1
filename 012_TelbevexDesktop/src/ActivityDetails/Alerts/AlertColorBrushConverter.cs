/*
 * Turns a bound ActivityAlert into a frozen solid brush built from its three colour bytes, for
 * one-way WPF bindings; any other value, null included, yields a transparent brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Telbevex.Base.Business;

namespace Telbevex.Desktop.ActivityDetails.Alerts
{
    public class AlertColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value is ActivityAlert alert)
            {
                var brush = new SolidColorBrush(Color.FromRgb(
                    alert.colorR, alert.colorG, alert.colorB));
                // Freezing makes the brush immutable, so WPF can share it across threads and skip
                // change tracking.
                brush.Freeze();
                return brush;
            }
            return System.Windows.Media.Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; a binding that writes back through this
            // converter throws.
            throw new NotSupportedException();
        }
    }
}
