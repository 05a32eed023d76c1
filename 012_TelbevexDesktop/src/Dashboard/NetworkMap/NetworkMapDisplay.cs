/*
 * Turns LinkPattern and EdgeKind values into display labels for the network-map UI, and offers a
 * one-way WPF converter that sends bound values through those label extensions. Enum values
 * without a listed label fall back to their enum name.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Telbevex.Base.Business;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>Human-readable strings for the network-map enums (pattern + edge/constraint type).</summary>
public static class NetworkMapDisplay
{
    /// <summary>
    /// Any value without a case, including an undefined numeric value, falls back to its ToString
    /// name, so the label is never empty.
    /// </summary>
    public static string Label(this LinkPattern p) => p switch
    {
        LinkPattern.MatchByKey    => "Match by key (per-object)",
        LinkPattern.ChainByOrder  => "Chain by order (sequence)",
        LinkPattern.SetToSet      => "Set → Set (all before all)",
        LinkPattern.Gate          => "Gate (aggregate milestone)",
        LinkPattern.ProgressThreshold => "Progress threshold",
        LinkPattern.Spatial => "Spatial precedence",
        _ => p.ToString(),
    };

    public static string Label(this EdgeKind k) => k switch
    {
        EdgeKind.FS => "Finish → Start (FS)",
        EdgeKind.SS => "Start → Start (SS)",
        EdgeKind.FF => "Finish → Finish (FF)",
        EdgeKind.SF => "Start → Finish (SF)",
        _ => k.ToString(),
    };
}

/// <summary>WPF converter: <see cref="LinkPattern"/> / <see cref="EdgeKind"/> → display label.</summary>
public sealed class NetworkLabelConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// Values that are neither enum show as their ToString text, and null becomes an empty string,
    /// so the binding never receives null.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        LinkPattern p => p.Label(),
        EdgeKind k    => k.Label(),
        _             => value?.ToString() ?? "",
    };

    /// <summary>
    /// Binding.DoNothing leaves the source untouched, so a label edited in the UI is never written
    /// back.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => System.Windows.Data.Binding.DoNothing;
}
