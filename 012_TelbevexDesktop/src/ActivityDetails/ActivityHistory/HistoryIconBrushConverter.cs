/*
 * Two one-way WPF converters turn a HistoryIconSlot into the brush and the glyph kind of a history
 * icon. Both check the slot's fields in the same order, State, then Category, then Icon, so the
 * first non-null field decides both colour and glyph and the two stay in step. Any other input
 * falls back to a fixed brush and kind, and ConvertBack throws NotSupportedException.
 */
using System.Globalization;
using System.Windows.Data;
using Material.Icons;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.WpfInterop.Icons;

namespace Telbevex.Desktop.ActivityDetails.ActivityHistory;

/// <summary>
/// Brush for a HistoryIconSlot: the state's brush, else the brush of the category or icon
/// catalog entry, else the grey fallback.
/// </summary>
public class HistoryIconBrushConverter : IValueConverter
{
    public object? Convert(object? value, System.Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is HistoryIconSlot s)
        {
            // State wins even when Category or Icon is also set.
            if (s.State != null) return s.State.StateBrush();
            if (s.Category != null) return IconBrushKeys.ResolveBrush(IconCatalog.ForUserEventCategory(s.Category.Value));
            if (s.Icon != null) return IconBrushKeys.ResolveBrush(IconCatalog.For(s.Icon.Value));
        }
        return ActivityStateIconExtensions.GreyFallbackBrush();
    }

    public object? ConvertBack(object? value, System.Type targetType, object? parameter, CultureInfo culture)
        => throw new System.NotSupportedException();
}

/// <summary>Glyph kind of a HistoryIconSlot, with a fixed fallback glyph.</summary>
public class HistoryIconKindConverter : IValueConverter
{
    public object? Convert(object? value, System.Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is HistoryIconSlot s)
        {
            if (s.State != null) return s.State.IconStyle().Kind;
            if (s.Category != null) return IconCatalog.ForUserEventCategory(s.Category.Value).Kind;
            if (s.Icon != null) return IconCatalog.For(s.Icon.Value).Kind;
        }
        // Reached for null, non-slot values or a slot with all three fields null.
        return (MaterialIconKind)1828;
    }

    public object? ConvertBack(object? value, System.Type targetType, object? parameter, CultureInfo culture)
        => throw new System.NotSupportedException();
}
