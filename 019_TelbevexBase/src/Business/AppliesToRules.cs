using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Business;

/// <summary>
/// What a field engineer's activity applies to: wording and validation for the panel that chooses it.
/// </summary>
public static class AppliesToRules
{
    /// <summary>
    /// What the activity applies to.
    /// </summary>
    public enum Kind
    {
        None,
        Items,

        /// <summary>Free text that applies to nothing in the catalogue.</summary>
        Descriptions,

        /// <summary>Raised from the import window rather than from here.</summary>
        Spreadsheet,
    }

    /// <summary>
    /// The longest description a single activity may carry.
    /// </summary>
    public const int MaxDescriptionLength = 50;

    /// <summary>
    /// "dad" is kept as it stands in every items caption and summary.
    /// </summary>
    public const string ItemsTitle        = "Asset items from dad";
    public const string ItemsHelp         = "Pick one or more items. One activity is raised per item.";
    public const string DescriptionsTitle = "A brief description";
    public const string DescriptionsHelp  = "Say what it is for in a few words. Several descriptions raise several activities.";
    public const string SpreadsheetTitle  = "Rows from a spreadsheet";
    public const string SpreadsheetHelp   = "One activity per row, each with its own description and values.";

    public const string Lead = "What is this activity about?";

    /// <summary>
    /// The spreadsheet is handled by its own window rather than from here.
    /// </summary>
    public const string SpreadsheetOpenText =
        "The import window is open. Paste or open the rows there and raise them from it.";

    /// <summary>The panel's own caption.</summary>
    public static string SummaryTitle(Kind kind, int count) => kind switch
    {
        Kind.Items        => count == 1 ? "1 asset item from dad" : $"{count} asset items from dad",
        Kind.Descriptions => count == 1 ? "1 description"         : $"{count} descriptions",
        Kind.Spreadsheet  => SpreadsheetTitle,
        _                 => string.Empty,
    };

    /// <summary>
    /// Free text split into what the panel would put in the list: one description per line or per
    /// semicolon, trimmed, with blank ones dropped.
    /// </summary>
    public static List<string> SplitDescriptions(string? text) =>
        (text ?? string.Empty).Split(new[] { "\r\n", "\n", "\r", ";" }, System.StringSplitOptions.None)
            .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

    /// <summary>The shape <see cref="CanUseDescriptions"/> and the raise agree on.</summary>
    public static List<string> CleanDescriptions(IEnumerable<string> lines) =>
        lines
            .Select(s => (s ?? string.Empty).Trim()).Where(s => s.Length > 0).ToList();

    /// <summary>True when a line is too long — the one case a user can act on.</summary>
    public static bool IsOverLength(string? text) => (text ?? string.Empty).Trim().Length > MaxDescriptionLength;

    /// <summary>«23/50» alongside an edit, so someone writing one description can see what is left over.</summary>
    public static string CountText(string? text) => $"{(text ?? string.Empty).Trim().Length}/{MaxDescriptionLength}";

    /// <summary>
    /// Counts raw lines without cleaning; callers pass already-cleaned lists so blanks are not
    /// measured.
    /// </summary>
    public static int OverCount(IEnumerable<string> lines) => lines.Count(IsOverLength);

    /// <summary>
    /// A list that has to be complete before anything is raised: at least one description, and none of them
    /// too long.
    /// </summary>
    public static bool CanUseDescriptions(IEnumerable<string> lines)
    {
        var cleaned = CleanDescriptions(lines);
        // An empty list after cleaning is refused even though nothing in it is too long.
        return cleaned.Count > 0 && cleaned.All(s => !IsOverLength(s));
    }

    /// <summary>"4 descriptions" with «3 over 50 characters» alongside it.</summary>
    public static string DescriptionsSummary(IEnumerable<string> lines)
    {
        var cleaned = CleanDescriptions(lines);
        if (cleaned.Count == 0)
            return "No descriptions yet. Each description raises one activity.";

        var over = OverCount(cleaned);
        var s    = cleaned.Count == 1 ? "1 description" : $"{cleaned.Count} descriptions";
        // E.g. 4 descriptions with 3 too long reads "4 descriptions, 3 over 50 characters. Each
        // description raises one activity."
        if (over > 0) s += over == 1 ? $", 1 over {MaxDescriptionLength} characters" : $", {over} over {MaxDescriptionLength} characters";
        return s + (cleaned.Count == 1 ? ". It raises one activity." : ". Each description raises one activity.");
    }

    /// <summary>The summary for the items list.</summary>
    public static string ItemsSummary(int count) => count switch
    {
        0 => "No items yet. Use Find… to pick them from dad.",
        1 => "1 item. One activity is raised for it.",
        _ => $"{count} items. One activity is raised per item.",
    };

    /// <summary>
    /// What applying the typed list says. The spreadsheet has no such button: it is raised from its own
    /// window.
    /// </summary>
    public static string UseButtonText(Kind kind, int count)
    {
        // Any kind other than Items is worded as descriptions, including None and Spreadsheet.
        var what = kind == Kind.Items ? "item" : "description";
        return count == 1 ? $"Use this {what}" : $"Use these {count} {what}s";
    }

    /// <summary>
    /// Empty string means valid. Spreadsheet, and any unlisted kind, always gets the import-window
    /// message, so it never validates here.
    /// </summary>
    public static string ValidationMessage(Kind kind, int items, IEnumerable<string> descriptions) => kind switch
    {
        Kind.None        => "Choose what the activity applies to.",
        Kind.Items       => items <= 0 ? "Pick at least one asset item." : string.Empty,
        Kind.Descriptions => CleanDescriptions(descriptions).Count == 0
            ? "Enter a brief description of what this applies to."
            : OverCount(CleanDescriptions(descriptions)) > 0
                ? $"Each description must be {MaxDescriptionLength} characters or fewer."
                : string.Empty,
        _ => "The rows are raised from the import window.",
    };

    /// <summary>Footnote on the raising page.</summary>
    public static string FooterText(Kind kind, int count)
    {
        if (kind == Kind.Spreadsheet) return "The rows are raised from the import window.";
        if (kind == Kind.None || count == 0) return string.Empty;
        var what = kind == Kind.Items ? "item" : "description";
        return count == 1
            ? $"1 activity will be raised for the {what}."
            : $"{count} activities will be raised, one per {what}.";
    }

    /// <summary>
    /// &amp;&amp; binds tighter than the pattern check, so this reads as (Items or Descriptions)
    /// and count &gt; 1; one item or description keeps the singular.
    /// </summary>
    public static string RaiseButtonText(Kind kind, int count) =>
        kind is Kind.Items or Kind.Descriptions && count > 1 ? $"Raise {count} activities" : "Raise activity";
}
