using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using DataTypes = Telbevex.Base.Objects.DataAtt.DataTypes;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>The kind of value a spreadsheet cell holds.</summary>
public enum ExcelCellKind
{
    /// <summary>Empty - writes a blank cell.</summary>
    Blank,
    /// <summary>Text or marked-up text.</summary>
    Text,
    /// <summary>A number.</summary>
    Number,
    /// <summary>A calendar date.</summary>
    Date,
    /// <summary>Yes / No.</summary>
    Boolean
}

/// <summary>How a single field value should be written to an Excel cell.</summary>
/// <param name="Kind">The kind of value.</param>
/// <param name="Text">Text - the value as text.</param>
/// <param name="Number">Number - the numeric value.</param>
/// <param name="Date">Date - the calendar date.</param>
/// <param name="Boolean">Boolean - the value as a Boolean.</param>
public readonly record struct ExcelCellValue(ExcelCellKind Kind, string Text, double Number, DateTime Date,
    bool Boolean)
{
    /// <summary>An empty cell.</summary>
    public static readonly ExcelCellValue Blank = new(ExcelCellKind.Blank, "", 0, default, false);

    /// <summary>Text.</summary>
    /// <param name="text">The text.</param>
    public static ExcelCellValue OfText(string text) => new(ExcelCellKind.Text, text, 0, default, false);

    /// <summary>A number.</summary>
    /// <param name="number">The number.</param>
    public static ExcelCellValue OfNumber(double number) => new(ExcelCellKind.Number, "", number, default, false);

    /// <summary>A calendar date; the time is dropped.</summary>
    /// <param name="date">The date.</param>
    public static ExcelCellValue OfDate(DateTime date) => new(ExcelCellKind.Date, "", 0, date.Date, false);

    /// <summary>A Yes / No value.</summary>
    /// <param name="value">The value.</param>
    public static ExcelCellValue OfBoolean(bool value) => new(ExcelCellKind.Boolean, "", 0, default, value);
}

/// <summary>How field values become Excel cells.</summary>
public static class SpreadsheetExcelCellRules
{
    /// <summary>The cell format for date cells; an ISO date.</summary>
    public const string DateFormat = "yyyy-mm-dd";

    /// <summary>The widest a text column will be sized to.</summary>
    public const double MaxTextColumnWidth = 60;

    /// <summary>The header of the Status column: plain, or carrying the scope and the role name when
    /// they are given.</summary>
    /// <param name="scopeName">The scope name; empty when the query is not scoped to one.</param>
    /// <param name="roleName">The role.</param>
    public static string StatusHeader(string scopeName, string roleName)
    {
        string scope = scopeName?.Trim() ?? "";
        string role = roleName?.Trim() ?? "";
        // For example, scope "North" and role "Lead" give "Status - North (Lead)"; a blank scope
        // gives "Status (Lead)".
        string statusHeader = scope.Length > 0 ? "Status - " + scope : "Status";
        return role.Length > 0 ? statusHeader + " (" + role + ")" : statusHeader;
    }

    /// <summary>How an in-memory field value becomes a cell. Dates, numbers and Booleans become real cells;
    /// anything else is written as text, and an empty value is left blank.</summary>
    /// <param name="columnType">The column's data type.</param>
    /// <param name="v">The value.</param>
    public static ExcelCellValue ForValue(DataTypes columnType, object v)
    {
        // Null, DBNull and the empty string all give a blank cell before the column type is looked
        // at.
        if (IsEmpty(v))
            return ExcelCellValue.Blank;

        switch (columnType)
        {
            case DataTypes.Date:
                DateTime? date = CalendarDate(v);
                // A date column whose value cannot be read as a date is left blank, not written as
                // text.
                return date.HasValue ? ExcelCellValue.OfDate(date.Value) : ExcelCellValue.Blank;
            case DataTypes.Numeric:
                return Number(v);
            case DataTypes.Boolean:
                // The value is read through a Boolean DataRec whatever the column type says, so
                // the DataRec decides how non-Boolean values map.
                return ExcelCellValue.OfBoolean(new DataRec { dt = DataTypes.Boolean, v = v }.vBoolean());
            default:
                return ExcelCellValue.OfText(new DataRec { dt = columnType, v = v }.vString());
        }
    }

    /// <summary>How an attribute value held as text becomes a cell, turned from its own attribute
    /// type.</summary>
    /// <param name="attributeType">The attribute's data type.</param>
    /// <param name="raw">The stored text.</param>
    public static ExcelCellValue ForExternal(DataTypes attributeType, string raw)
    {
        if (string.IsNullOrEmpty(raw))
            return ExcelCellValue.Blank;

        switch (attributeType)
        {
            case DataTypes.Date:
                return ExternalDate(raw);
            case DataTypes.Numeric:
                return Number(raw);
            case DataTypes.Boolean:
                // Both 1 and -1 count as yes, as do "true" and "yes" in any case; any other text,
                // including "0", is no.
                return ExcelCellValue.OfBoolean(raw == "1" || raw == "-1" ||
                    string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(raw, "yes", StringComparison.OrdinalIgnoreCase));
            default:
                // A value that begins with an equals sign would be read by Excel as a formula, so it is
                // quoted.
                return ExcelCellValue.OfText(raw.StartsWith("=") ? "'" + raw : raw);
        }
    }

    /// <summary>A calendar date out of a value. A tick count lying exactly half a day past midnight is a
    /// stored date carrying that offset, and its own day is taken; anything else is read as a date
    /// directly.</summary>
    /// <param name="v">The value.</param>
    public static DateTime? CalendarDate(object v)
    {
        long? ticks = v switch
        {
            long l => l,
            int i => i,
            string s when s.Length > 7 && long.TryParse(s, out long parsed) => parsed,
            _ => null
        };
        // A tick count whose time of day is exactly noon is taken as a stored date carrying a
        // half-day offset; its own day is kept, so 12:00 never rolls into the next date. Zero,
        // negative and out-of-range counts fall through to the general reader.
        if (ticks is > 0 && ticks.Value < DateTime.MaxValue.Ticks &&
            ticks.Value % TimeSpan.TicksPerDay == TimeSpan.TicksPerDay / 2)
            return new DateTime(ticks.Value).Date;
        // Anything that is not a noon tick count is read as a date directly, and the time is
        // dropped.
        return Helpers.DateFromObject(v)?.Date;
    }

    /// <summary>An external value that arrives as a positive .Net tick count becomes a date; 1900 and 2001
    /// dates are blanked. Text that is not a date stays text.</summary>
    /// <param name="raw">The stored text.</param>
    static ExcelCellValue ExternalDate(string raw)
    {
        if (long.TryParse(raw, out long ticks) && ticks > 0)
        {
            // A count at or past the largest DateTime would throw in the constructor, so it is
            // kept as text instead.
            if (ticks >= DateTime.MaxValue.Ticks)
                return ExcelCellValue.OfText(raw);
            DateTime date = new(ticks);
            // A tick count landing in 1900 or 2001 gives a blank cell rather than a date in either
            // of those years.
            return date.Year is 1900 or 2001 ? ExcelCellValue.Blank : ExcelCellValue.OfDate(date);
        }
        // Text dates in those two years are blanked the same way, matched by their leading year
        // digits.
        if (raw.StartsWith("1900") || raw.StartsWith("2001"))
            return ExcelCellValue.Blank;
        // Parsing follows the current culture; text that does not parse stays as text rather than
        // being dropped.
        return DateTime.TryParse(raw, out DateTime fromText) ? ExcelCellValue.OfDate(fromText) : ExcelCellValue.OfText(raw);
    }

    /// <summary>A number becomes a number; anything else is offered as a number and falls back to its own
    /// text if it is not one.</summary>
    /// <param name="v">The value.</param>
    static ExcelCellValue Number(object v)
    {
        switch (v)
        {
            case double number:
                return ExcelCellValue.OfNumber(number);
            case int number:
                return ExcelCellValue.OfNumber(number);
            case long number:
                return ExcelCellValue.OfNumber(number);
            case float number:
                return ExcelCellValue.OfNumber(number);
            case decimal number:
                // A decimal is narrowed to double, so digits beyond double precision are lost.
                return ExcelCellValue.OfNumber((double)number);
            case string text:
                // Text that does not parse as a number is written as text, so no value is lost
                // from the sheet.
                return double.TryParse(text, out double fromText) ? ExcelCellValue.OfNumber(fromText) : ExcelCellValue.OfText(text);
            default:
            {
                // Other types are tried through their own text; a null ToString result becomes
                // empty text.
                string text = v.ToString() ?? "";
                return double.TryParse(text, out double number) ? ExcelCellValue.OfNumber(number) : ExcelCellValue.OfText(text);
            }
        }
    }

    /// <summary>True when a value is absent or empty.</summary>
    /// <param name="v">The value.</param>
    static bool IsEmpty(object v) => v == null || v is DBNull || (v is string s && s.Length == 0);
}
