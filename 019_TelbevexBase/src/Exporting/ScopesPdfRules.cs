using System.Collections.Generic;

namespace Telbevex.Base.Exporting;

/// <summary>What a whole-format copy delivers beyond the scope sheets: Titles, Page Set-up, the transmittal numbers,
/// the cover picture, the sign-off strip, and any user-added sheets.</summary>
public sealed record ScopesFormatCarries(
    bool Titles, bool PageSetup, bool OptionBits, bool CoverPicture, bool SignOffStrip, bool ExtraPages);

/// <summary>
/// Naming for the Scopes export's file outputs, pulled out of Excel and PDF so the rules can be
/// read on their own.
/// </summary>
public static class ScopesPdfRules
{
    /// <summary>
    /// The length a scope's Excel tab name is cut to, so the tab name stays within what Excel
    /// accepts; the clean rule is to truncate rather than let the sheet name fail.
    /// </summary>
    public const int MaxExcelTabLength = 26;

    /// <summary>What a whole-format copy carries beyond the scopes — kept as data so the run summary can be made to repeat it.</summary>
    public static readonly ScopesFormatCarries FormatCarries =
        new(Titles: true, PageSetup: true, OptionBits: true,
            CoverPicture: false, SignOffStrip: false, ExtraPages: false);

    /// <summary>True for every option other than None.</summary>
    public static bool KeepsSheets(ScopesPostProcess option) => option != ScopesPostProcess.None;

    /// <summary>True for any option that writes a PDF rather than an Excel workbook.</summary>
    public static bool IsPdf(ScopesPostProcess option) => option is not
        (ScopesPostProcess.None or ScopesPostProcess.ExcelIndividual or ScopesPostProcess.ExcelCombined);

    /// <summary>True when each format gets one file — Combined — rather than one per scope.</summary>
    public static bool OneFilePerFormat(ScopesPostProcess option) =>
        option is ScopesPostProcess.ExcelCombined or ScopesPostProcess.PdfCombined;

    /// <summary>
    /// A scope's Excel tab name: the scope name made File-name safe, then truncated to
    /// <see cref="MaxExcelTabLength"/>.
    /// </summary>
    public static string ExcelTabName(string scope)
    {
        // Made file-name safe first, so the cut applies to the cleaned name and the tab is never
        // longer than 26 characters.
        var name = Helpers.GetValidFileName(scope);
        // A name of 26 characters or fewer is kept whole; a longer one keeps only its first 26.
        return name.Length <= MaxExcelTabLength ? name : name[..MaxExcelTabLength];
    }

    /// <summary>
    /// A File name that will produce a file with: <c>format - scope</c> for the run outputs,
    /// the bare format string for Combined, and <c>format - scope - activities</c> for the
    /// per-Activity PDFs. Picked with its own extension by the caller.
    /// <para>
    /// The File name is passed through <see cref="Helpers.GetValidFileName"/> in every case.
    /// </para>
    /// </summary>
    public static string BaseFileName(ScopesPostProcess option, string format, string scope) => option switch
    {
        ScopesPostProcess.ExcelIndividual or ScopesPostProcess.PdfPerScope
            => Helpers.GetValidFileName(format + " - " + scope),
        ScopesPostProcess.ExcelCombined or ScopesPostProcess.PdfCombined
            => Helpers.GetValidFileName(format ?? ""),
        ScopesPostProcess.ActivityPdfs
            => Helpers.GetValidFileName(format + " - " + scope + " - activities"),
        _ => throw new System.ArgumentOutOfRangeException(nameof(option), option, "None makes no file"),
    };

    /// <summary>The extension the finished outputs carry — all `.xlsx` for Excel, all `.pdf` otherwise.</summary>
    public static string Extension(ScopesPostProcess option) => IsPdf(option) ? ".pdf" : ".xlsx";

    /// <summary>
    /// The first of <c>Name</c>, <c>Name (2)</c>, <c>Name (3)</c>… not yet taken. <paramref name="used"/> is
    /// the run's own list — outward facing, because it is what decides whether the second of two files
    /// overwrites the first, and that causes user-visible damage.
    /// </summary>
    public static string NextFreeName(string baseName, ISet<string> used)
    {
        // The bare name is tried first, so a repeat of "A" becomes "A (2)", then "A (3)".
        var name = baseName;
        // Add both tests and reserves the name, so a name once returned is never handed out again
        // in the same set.
        for (var n = 2; !used.Add(name); n++) name = $"{baseName} ({n})";
        return name;
    }

    /// <summary>The names already handed out this run. Case-insensitive, because Windows file names are case-insensitive — two names that differ only in case are the same file.</summary>
    public static HashSet<string> NewNameSet() => new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>The caption after a run — singular only when exactly one file was saved.</summary>
    public static string SavedCaption(ScopesPostProcess option, int saved)
    {
        // Any option not counted as PDF, None included, is reported as Excel.
        var kind = IsPdf(option) ? "PDF" : "Excel";
        // Zero reads "0 Excel files saved"; only exactly one takes the singular.
        return saved == 1 ? $"1 {kind} file saved" : $"{saved} {kind} files saved";
    }
}
