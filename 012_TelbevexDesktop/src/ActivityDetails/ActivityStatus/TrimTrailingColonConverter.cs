using System.Windows.Data;

namespace Telbevex.Desktop.ActivityDetails.ActivityStatus;

/// <summary>
/// Trims trailing colons and spaces from a label string; other values pass through unchanged.
/// </summary>
public class TrimTrailingColonConverter : IValueConverter
{
    /// <summary>
    /// Only trailing colons and spaces go, so "Name: :" becomes "Name", while "a:b" stays as it is.
    /// </summary>
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => value is string s ? s.TrimEnd(':', ' ') : value;

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new System.NotSupportedException();
}
