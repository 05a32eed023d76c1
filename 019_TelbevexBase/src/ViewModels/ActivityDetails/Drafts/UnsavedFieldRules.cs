using System;
using System.Diagnostics.CodeAnalysis;
using static Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Base.ViewModels.ActivityDetails.Drafts;

/// <summary>What an attribute's own control changes, set against the saved value.</summary>
/// <remarks>
/// A tick may be stored as "1"/"0" or as "true"/"false", so both readings are taken as the same
/// value. A date's saved value may be a tick count, whereas the picker shows a local day, so both
/// are compared as a day. A Numeric is read as a double, so "1.50" and "1.5" are the same number.
/// Comparing only asks whether the attribute alone would store something new.
/// </remarks>
public static class UnsavedFieldRules
{
    /// <summary>
    /// True when an attribute's own control would store something different from what is saved.
    /// A blank control for a field that has no value is not a change.
    /// </summary>
    public static bool IsUnsaved(DataTypes type, string savedWire, string currentWire)
    {
        // Compared through the same reading either side, so a value neither read back as a
        // number nor as a day still differs when it should and counts rather than throwing.
        return !string.Equals(
            Normalise(type, savedWire), Normalise(type, currentWire), StringComparison.Ordinal);
    }

    /// <summary>Whether the type holds a value at all; a text block, header, image or hyperlink has none.</summary>
    public static bool HoldsValue(DataTypes type)
    {
        // Only layout types hold no value; any other type, including one added later, counts as
        // holding a value unless it is listed here.
        return type switch
        {
            DataTypes.None or DataTypes.SectionHeader or DataTypes.TextBlock or
            DataTypes.ImageBlock or DataTypes.AttachmentBlock or DataTypes.HyperlinkBlock or
            DataTypes.SetHeader => false,
            _ => true,
        };
    }

    /// <summary>The value as one canonical reading, for a comparison only; the value is not written back.</summary>
    public static string Normalise(DataTypes type, string? wire)
    {
        // A null wire reads as empty, so a null saved value and a blank control normalise alike
        // for every type.
        string v = wire ?? string.Empty;
        switch (type)
        {
            case DataTypes.Boolean:
                // Anything but "1" or "true" reads as unticked, so "", "0", "false" and unknown
                // text all equal "0".
                return IsTicked(v) ? "1" : "0";

            case DataTypes.Numeric:
            case DataTypes.Currency:
                // A blank number stays empty so it matches a missing value rather than parsing to
                // zero.
                if (v.Trim().Length == 0) return string.Empty;
                // Round-trip format gives one spelling per double, e.g. "1.50" and "1.5" both
                // become "1.5"; text that fails to parse is kept as typed.
                return TryNumber(v, out double d) ? d.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : v;

            case DataTypes.Date:
                {
                    long? dayA = DayNumber(v);
                    // A saved tick count and a picked day become the same day number, so the time
                    // of day never counts as a change.
                    if (dayA.HasValue) return dayA.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // An unreadable date is compared as typed, trimmed only when blank.
                    return v.Trim().Length == 0 ? string.Empty : v;
                }

            default:
                return v;
        }
    }

    /// <summary>True when a stored boolean reads as ticked; "1"/"true" both count.</summary>
    public static bool IsTicked(string? wire)
    {
        string v = (wire ?? string.Empty).Trim();
        return v == "1" || v.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A date read to the day it falls on, counted in whole days of ticks.
    /// </summary>
    public static long? DayNumber(string? wire)
    {
        string v = (wire ?? string.Empty).Trim();
        if (v.Length == 0) return null;

        if (long.TryParse(v, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out long ticks))
        {
            // Zero, negative or too-large tick counts are not dates; returning null sends them to
            // the text comparison instead.
            if (ticks <= 0 || ticks > DateTime.MaxValue.Ticks) return null;
            // Integer division drops the time of day, e.g. TimeSpan.TicksPerDay * 3 + 5 gives day
            // 3.
            return ticks / TimeSpan.TicksPerDay;
        }

        // The current culture is tried first so the picker's local text parses; the invariant
        // culture backs it up for stored text.
        if (DateTime.TryParse(v, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime d)
            || DateTime.TryParse(v, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d))
            return d.Date.Ticks / TimeSpan.TicksPerDay;
        return null;
    }

    /// <summary>
    /// Current culture first, invariant second, so "1,5" and "1.5" can both parse depending on the
    /// user's culture.
    /// </summary>
    private static bool TryNumber(string v, out double d)
    {
        return double.TryParse(v,
                   System.Globalization.NumberStyles.Float
                   | System.Globalization.NumberStyles.AllowThousands,
                   System.Globalization.CultureInfo.CurrentCulture, out d)
               || double.TryParse(v,
                   System.Globalization.NumberStyles.Float
                   | System.Globalization.NumberStyles.AllowThousands,
                   System.Globalization.CultureInfo.InvariantCulture, out d);
    }
}
