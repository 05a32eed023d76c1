/*
 * Converts a 0–1 magnitude into a bar width: the ratio is clamped, then scaled by a maximum taken
 * from the converter parameter, defaulting to 260.
 */
using System.Globalization;
using System.Windows.Data;

namespace Telbevex.Desktop.Dashboard.Evms;

public sealed class MagnitudeToWidthConverter : IValueConverter
{
    public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
    {
        double ratio = value is double d ? Math.Clamp( d, 0, 1 ) : 0;
        double max = parameter is string s && double.TryParse( s, NumberStyles.Float, CultureInfo.InvariantCulture, out double m ) ? m : 260;
        // Any nonzero ratio gets at least width 4; for example, 0.005 times 260 gives 4.
        return Math.Max( ratio * max, ratio > 0 ? 4 : 0 );
    }

    public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) => throw new NotSupportedException();
}
