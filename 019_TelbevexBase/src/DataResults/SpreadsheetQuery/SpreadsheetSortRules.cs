using System.Collections.Generic;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// The spreadsheet's sort rules, as pure functions the UI and the tests share.
///
/// Values are ordered by kind first (numbers, dates, text, others), then within their
/// kind; blanks always sort last.
/// </summary>
public static class SpreadsheetSortRules
{
    /// <summary>True for a value that carries nothing worth ordering: null, DBNull, empty
    /// text, and the literal "N/A" the display layer writes.</summary>
    public static bool IsBlank(object v)
    {
        if (v == null || v is DBNull) return true;
        // Whitespace and "N/A" in any casing and with surrounding spaces count as blank.
        if (v is string s) return string.IsNullOrWhiteSpace(s) || string.Equals(s.Trim(), "N/A", StringComparison.OrdinalIgnoreCase);
        return false;
    }

    /// <summary>
    /// The declaration order is the sort order between kinds; changing it reorders mixed columns.
    /// </summary>
    enum Kind { Number, Date, Text, Other, Blank }

    static Kind KindOf(object v)
    {
        if (IsBlank(v)) return Kind.Blank;
        if (v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint
            || v is long || v is ulong || v is float || v is double || v is decimal) return Kind.Number;
        if (v is DateTime || v is DateTimeOffset) return Kind.Date;
        if (v is string) return Kind.Text;
        return Kind.Other;
    }

    /// <summary>Orders two cell values. Blanks take the last positions whichever direction
    /// the column sorts in, so empty cells never wander to the top of a sort.</summary>
    public static int Compare(object a, object b, bool descending)
    {
        var ka = KindOf(a);
        var kb = KindOf(b);
        // Kinds are compared before the descending flip, so their order and the last place of
        // blanks never reverse.
        if (ka != kb) return ka.CompareTo(kb); // Number, Date, Text, Other, Blank

        if (ka == Kind.Blank) return 0;

        int result = ka switch
        {
            Kind.Number => Convert.ToDouble(a).CompareTo(Convert.ToDouble(b)),
            Kind.Date => AsUtc(a).CompareTo(AsUtc(b)),
            Kind.Text => string.Compare((string)a, (string)b, StringComparison.CurrentCulture),
            _ => CompareOther(a, b)
        };

        return descending ? -result : result;
    }

    /// <summary>
    /// A DateTimeOffset is compared at its UTC instant; a DateTime is used as given, whatever its
    /// Kind.
    /// </summary>
    private static DateTime AsUtc(object v)
        => v is DateTimeOffset dto ? dto.UtcDateTime : (DateTime)v;

    private static int CompareOther(object a, object b)
    {
        // Same-type comparable values use their own order; if that comparison throws
        // ArgumentException, type name and text decide instead.
        if (a.GetType() == b.GetType() && a is IComparable ic)
            try { return ic.CompareTo(b); } catch (ArgumentException) { /* fall through */ }

        var byType = string.CompareOrdinal(a.GetType().FullName, b.GetType().FullName);
        return byType != 0 ? byType : string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
    }

    /// <summary>An <see cref="IComparer{T}"/> over sort keys, built on <see cref="Compare"/>.</summary>
    public static IComparer<object> Comparer(bool descending)
        => System.Collections.Generic.Comparer<object>.Create((a, b) => Compare(a, b, descending));

    /// <summary>By sort value, then by name in the current culture.</summary>
    public static List<QueryRowRecord> Order(IEnumerable<QueryRowRecord> rows, bool descending)
        => rows.OrderBy(r => r.sortValue, Comparer(descending))
               .ThenBy(r => r.ai?.D, StringComparer.CurrentCulture)
               .ToList();

    /// <summary>By name in the current culture; the rows as given if that fails.</summary>
    public static List<QueryRowRecord> DefaultOrder(IEnumerable<QueryRowRecord> rows)
    {
        // If the ordering throws, the rows come back in their given order rather than failing the
        // view.
        try { return rows.OrderBy(r => r.ai?.D, StringComparer.CurrentCulture).ToList(); }
        catch (Exception) { return rows.ToList(); }
    }
}
