using System.Linq;

namespace Telbevex.Base.Exporting;

/// <summary>
/// The rules on the Scopes screen, in words the caller can put on screen: what a run makes for
/// the ticked scopes and report formats, and the lines each step shows.
///
/// When more than one scope is ticked, every report the screen runs covers every ticked scope.
/// A dashboard shows one scope at a time, so Dashboard only runs with one ticked scope and one
/// ticked dashboard. Group counts always make one Excel file.
/// </summary>
public static class ScopesRunRules
{
    public const string PickAScope = "Pick a scope on the left.";
    public const string FolderIsNotAScope = "That is a folder. Pick a scope inside it.";
    public const string PickAFormat = "Pick a report format.";
    public const string OneScopeForADashboard = "A dashboard shows one scope at a time. Pick one scope.";
    public const string OneDashboard = "Pick one dashboard. The app shows one at a time.";

    /// <summary>
    /// Asking before drawing more than this many activity detail PDFs. Each one draws
    /// separately, then they are merged, so a large group takes a long time.
    /// </summary>
    public const int ActivityPdfWarnAbove = 100;

    /// <summary>
    /// Checks run in a fixed order: folder, then no scope, then no format. That way one message
    /// shows even when several things are missing. Counts below 0 are taken as 0.
    /// </summary>
    public static ScopesRunPlan Plan(ScopesRunInput input)
    {
        var s = System.Math.Max(0, input.Scopes);
        var f = System.Math.Max(0, input.Formats);

        var showMake = input.Format == ScopesFormatKind.Spreadsheet;   // the only kind a single make applies to
        var showLevel = input.Format == ScopesFormatKind.GroupCounts;
        // The one-file or file-each choice only shows for Excel or PDF from more than one scope.
        var showFiles = showMake && s > 1 && (input.Make == ScopesMake.Excel || input.Make == ScopesMake.Pdf);
        var note = StepThreeNote(input.Format, input.Make);

        // A plan that cannot run still carries the display flags and note, so the screen lays out
        // the same. Its count is 0.
        ScopesRunPlan Off(string why) => new(false, why, showMake, showFiles, showLevel, note, ScopesPostProcess.None, 0);

        if (input.Pick == ScopesPick.Folder)
            return Off(FolderIsNotAScope);
        if (input.Pick == ScopesPick.Nothing || s == 0)
            return Off(PickAScope);
        if (input.Format == ScopesFormatKind.None || f == 0)
            return Off(PickAFormat);

        switch (input.Format)
        {
            case ScopesFormatKind.Dashboard:
                // Too many dashboards is reported before too many scopes.
                if (f > 1) return Off(OneDashboard);
                if (s > 1) return Off(OneScopeForADashboard);
                return new ScopesRunPlan(true,
                    $"Opens the {(input.FormatName ?? "dashboard")} dashboard for this scope.", false, false, false, note,
                    ScopesPostProcess.None, 1);

            case ScopesFormatKind.Chart:
                // One timeline per scope and chart, so 2 scopes and 3 charts open 6.
                var charts = s * f;
                var what = charts == 1 ? "Opens the timeline." : $"Opens {charts} timelines, one after another.";
                return new ScopesRunPlan(true, what, false, false, false, note, ScopesPostProcess.None, charts);

            case ScopesFormatKind.GroupCounts:
                // One Excel file with a sheet for each scope. The number of report formats is
                // not a count of files here, so they do not come into it.
                return new ScopesRunPlan(true,
                    s == 1 ? "Makes 1 Excel file." : "Makes 1 Excel file, a sheet for each scope.",
                    false, false, true, note, ScopesPostProcess.None, 1);

            case ScopesFormatKind.Spreadsheet:
                // 2 scopes and 3 formats make 6 files, or 3 files when one file is chosen, one for
                // each format.
                var n = s * f;
                switch (input.Make)
                {
                    case ScopesMake.Excel:
                    case ScopesMake.Pdf:
                        var isExcel = input.Make == ScopesMake.Excel;
                        // One file only counts with two or more scopes. With one scope the
                        // file-each post process is used whatever was chosen.
                        var oneFile = s > 1 && input.Files == ScopesFiles.OneFile;
                        var post = isExcel
                            ? (oneFile ? ScopesPostProcess.ExcelCombined : ScopesPostProcess.ExcelIndividual)
                            : (oneFile ? ScopesPostProcess.PdfCombined : ScopesPostProcess.PdfPerScope);
                        var outFiles = oneFile ? f : n;

                        return new ScopesRunPlan(true, FilesLine(isExcel ? "Excel" : "PDF", outFiles, s, f, oneFile),
                            true, s > 1, false, note, post, outFiles);

                    case ScopesMake.ActivityPdfs:
                        return new ScopesRunPlan(true, MakesN(n, "PDF file") + " of activity details.", true, false, false, note,
                            ScopesPostProcess.ActivityPdfs, n);

                    // Any other make opens the spreadsheets on screen, one for each scope and
                    // format.
                    default:
                        return new ScopesRunPlan(true, n == 1 ? "Opens 1 spreadsheet." : $"Opens {n} spreadsheets.", true, false, false, note,
                            ScopesPostProcess.None, n);
                }

            // A format kind not handled above is treated as no format.
            default:
                return Off(PickAFormat);
        }
    }

    /// <summary>
    /// The plural adds "s", so what must be a noun that takes one.
    /// </summary>
    static string MakesN(int n, string what) => n == 1 ? "Makes 1 " + what : $"Makes {n} {what}s";

    /// <summary>
    /// 1 file gives "Makes 1 Excel file.". 3 scopes into one file with 2 formats gives "Makes 2
    /// Excel files, one for each report format.". 3 scopes and 2 formats kept apart give 6 files,
    /// one for each scope and report format.
    /// </summary>
    static string FilesLine(string kind, int files, int scopes, int formats, bool oneFile)
    {
        var n = MakesN(files, kind + " file");
        if (files == 1) return n + ".";
        if (oneFile) return n + ", one for each report format.";
        if (scopes > 1 && formats > 1) return n + ", one for each scope and report format.";
        return n + (scopes > 1 ? ", one for each scope." : ", one for each report format.");
    }

    /// <summary>The line under the make options. Null means there is no line to show.</summary>
    public static string StepThreeNote(ScopesFormatKind format, ScopesMake make)
    {
        switch (format)
        {
            case ScopesFormatKind.Dashboard:
                return "Dashboards open on screen. There are no files to choose.";
            case ScopesFormatKind.Chart:
                return "Charts open on screen. There are no files to choose.";
            case ScopesFormatKind.GroupCounts:
                return "One row per folder at that level, with its activities by state.";
            case ScopesFormatKind.Spreadsheet:
                if (make == ScopesMake.ActivityPdfs)
                    return "Every activity's details on its own pages, merged into one PDF for each scope.";
                if (make == ScopesMake.Pdf)
                    return "Saved to the folder the PDF dialogs save to.";
                // Excel, and spreadsheets opened on screen, have no line.
                return null;
            case ScopesFormatKind.None:
                return "Pick a report format to see the choices.";
            default:
                return null;
        }
    }

    public static string StepThreeTitle(ScopesFormatKind format) =>
        format == ScopesFormatKind.GroupCounts ? "Count down to" : "What to make";

    public static string EachScopeText(ScopesMake make) =>
        make == ScopesMake.Excel ? "One Excel file for each scope" : "One PDF for each scope";

    public static string OneFileText(ScopesMake make) =>
        make == ScopesMake.Excel ? "One Excel file, a sheet for each scope" : "One PDF, a section for each scope";

    /// <summary>One line naming what is ticked in the left column.</summary>
    public static string ScopeLine(ScopesPick pick, System.Collections.Generic.IReadOnlyList<string> names)
    {
        switch (pick)
        {
            case ScopesPick.Folder: return FolderIsNotAScope;
            // Blank names show as "Scope".
            case ScopesPick.Scopes when names is { Count: > 0 }: return string.Join(", ", System.Linq.Enumerable.Select(names, n => string.IsNullOrWhiteSpace(n) ? "Scope" : n.Trim()));
            // Any other pick, or scopes with no names, gets the general hint.
            default: return "Current Selection, Current Scope or a saved scope.";
        }
    }

    /// <summary>The line under the scope, shown only while exactly one scope is ticked.</summary>
    public static string ScopeHint(ScopesPick pick, int scopes) =>
        pick == ScopesPick.Scopes && scopes == 1
            ? "Ctrl-click scopes in the same folder to run more than one."
            : null;

    /// <summary>One line naming what is ticked in step one.</summary>
    public static string FormatLine(ScopesFormatKind kind, System.Collections.Generic.IReadOnlyList<string> names, string folderName)
    {
        if (kind == ScopesFormatKind.None)
        {
            return string.IsNullOrWhiteSpace(folderName)
                ? "A dashboard, a spreadsheet report, group counts or a chart."
                : folderName.Trim() + " is a folder. Pick a format inside it.";
        }
        var list = names != null && names.Count > 0
            ? string.Join(", ", System.Linq.Enumerable.Select(names, n => string.IsNullOrWhiteSpace(n) ? "Format" : n.Trim()))
            : "Format";
        // Group counts and any other kind read as Excel.
        var noun = kind switch
        {
            ScopesFormatKind.Spreadsheet => (names?.Count ?? 0) > 1 ? "spreadsheets" : "spreadsheet",
            ScopesFormatKind.Dashboard => (names?.Count ?? 0) > 1 ? "dashboards" : "dashboard",
            ScopesFormatKind.Chart => "chart",
            _ => "Excel",
        };
        return $"{list} ({noun})";
    }

    /// <summary>
    /// The message for confirming a run of more activity detail PDFs than
    /// <see cref="ActivityPdfWarnAbove"/>, or null when it is no warning at all.
    /// </summary>
    /// <param name="activities">The largest number of activities any one selected scope gives back.</param>
    /// <param name="unknownScopes">
    /// How many scopes have no known total. When there are any, <paramref name="activities"/> is
    /// no more than what is already known, and the message says so rather than quoting it as the total.
    /// </param>
    public static string ActivityPdfWarning(int activities, int unknownScopes = 0)
    {
        // While any scope's total is unknown, the warning is always given, whatever the known
        // count. A known count of 0 or less is worded as nothing known.
        if (unknownScopes > 0)
        {
            return activities <= 0
                ? "This draws one PDF for every activity in the scope, one at a time, then merges them. " +
                  "How many is not known until the sheet opens, and it can take a long time. Go on?"
                : $"This draws at least {activities:N0} activity PDFs, one at a time, then merges them; " +
                  "how many more is not known until the sheets open. That can take a long time. Go on?";
        }

        // Exactly 100 gives no warning, and 101 does.
        return activities > ActivityPdfWarnAbove
            ? $"This draws {activities:N0} activity PDFs, one at a time, then merges them. That can take a long time. Go on?"
            : null;
    }

    /// <summary>
    /// How many ids are in a comma separated list, or null when the list holds none.
    /// </summary>
    public static int? CountIds(string commaSeparatedIds)
    {
        if (string.IsNullOrWhiteSpace(commaSeparatedIds)) return null;
        // Entries that are not whole numbers are skipped, so "1, x, 3" counts 2. A list with
        // nothing parsable gives null, not 0.
        var n = commaSeparatedIds.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
                                 .Count(x => int.TryParse(x, out _));
        return n > 0 ? n : null;
    }
}
