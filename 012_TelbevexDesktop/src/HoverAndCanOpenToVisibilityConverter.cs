using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Telbevex.Desktop
{
    /// <summary>
    /// Converts two boolean values (hover state and whether opening is allowed) into
    /// a Visibility value that is visible only when both conditions are true
    /// </summary>
    public sealed class HoverAndCanOpenToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two bindings, or none, hides the element rather than throwing.
            if (values == null || values.Length < 2)
            {
                return Visibility.Hidden;
            }

            // A non-bool value, such as an unset binding, counts as false, so the element stays
            // hidden.
            bool isMouseOver = false;
            bool canOpen = false;
            // First value is the hover state
            switch (values[0])
            {
                case bool b1:
                    isMouseOver = b1;
                    break;
                default:
                    isMouseOver = false;
                    break;
            }
            // Second value is whether opening is allowed
            switch (values[1])
            {
                case bool b2:
                    canOpen = b2;
                    break;
                default:
                    canOpen = false;
                    break;
            }

            bool isVisible = isMouseOver && canOpen;

            // Hidden rather than Collapsed keeps the layout space, so nothing shifts while
            // hovering.
            return isVisible ? Visibility.Visible : Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
