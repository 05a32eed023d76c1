/*
 * Makes an element visible only when two bound values, mouse-directly-over and can-open, are both
 * the boolean true. Missing, short or non-bool input gives Hidden rather than Collapsed, so the
 * element keeps its layout space either way.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Telbevex.Desktop.Dashboard.Operations
{
    public sealed class HoverAndCanOpenToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 2)
                return Visibility.Hidden;

            bool isMouseDirectlyOver = values[0] is bool v1 && v1;
            bool canOpen = values[1] is bool v2 && v2;

            return isMouseDirectlyOver && canOpen
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way only; writing back to the sources is not supported.
            throw new NotSupportedException();
        }
    }

}
