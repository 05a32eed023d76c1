using System.IO;

namespace Telbevex.Base.Exporting;

/// <summary>
/// The content rules behind the single hierarchy PDF: what a page carries, whether a
/// sign-off strip is reserved, and what the per-page footer holds.
/// </summary>
public static class PdfExportRules
{
    /// <summary>
    /// The height, on paper, of the sign-off strip. Reserved here once so the content cut
    /// and the footer reservation read the same height.
    /// </summary>
    public const double SignOffStripHeightMm = 14.0;

    /// <summary>The smallest bottom margin, in millimetres, that carries a footer QR code.</summary>
    public const double FooterQrMinMarginMm = 8.0;

    /// <summary>The gap, in millimetres, above a footer QR code.</summary>
    public const double FooterQrTopGapMm = 1.0;

    /// Per-row labels of the sign-off strip.
    public static readonly IReadOnlyList<string> SignOffLabels = ["Name", "Signature", "Date"];

    /// <summary>
    /// A page set is attachments-only when every drawn section is off and at least one attachment
    /// or linked file is on; with nothing ticked at all it is not attachments-only.
    /// </summary>
    public static bool IsAttachmentsOnly(ActivityPdfContent c) =>
        !(c.Status || c.Data || c.History || c.LinkedData || c.LinkedConnections || c.LinkedRelationships)
        && (c.PdfAttachments || c.ImageAttachments || c.EmbeddedPdfAttachments || c.LinkedImages || c.LinkedPdfs);

    /// <summary>
    /// Activity pages are skipped only for an attachments-only set with files to merge, so an
    /// attachments-only export with nothing to merge still draws pages rather than coming out
    /// empty.
    /// </summary>
    public static bool DrawsActivityPages(ActivityPdfContent c, int filesToMerge) => !IsAttachmentsOnly(c) || filesToMerge == 0;

    /// <summary>
    /// The reservation on the page for the sign-off strip, in DIPs at the given scale.
    /// <c>0</c> when the strip is not printed; when printed, the strip's height in mm
    /// converted to DIPs at <paramref name="scale"/>.
    /// </summary>
    /// <param name="signOffStrip">Whether the strip is printed.</param>
    /// <param name="scale">Text scale applied to the DIPs (96 per inch).</param>
    /// <returns>DIPs reserved on the page for the strip; <c>0</c> when not printed.</returns>
    public static double SignOffReserveScaledDip(bool signOffStrip, double scale) =>
        signOffStrip ? MmToDip(SignOffStripHeightMm) * scale : 0;

    /// <summary>
    /// The reservation on the paper for the sign-off strip, in millimetres. <c>0</c> when
    /// the strip is not printed.
    /// </summary>
    public static double SignOffReservePaperMm(bool signOffStrip) => signOffStrip ? SignOffStripHeightMm : 0;

    /// <summary>
    /// A rooted filename is used as given; otherwise it is joined to the working directory, adding
    /// a backslash only when the directory does not already end in either separator, so "C:\work"
    /// and "a.pdf" give "C:\work\a.pdf".
    /// </summary>
    public static string ResolveMergePath(string workingDirectory, string filename) =>
        Path.IsPathRooted(filename) ? filename
        : (workingDirectory.EndsWith('\\') || workingDirectory.EndsWith('/') ? workingDirectory : workingDirectory + '\\') + filename;

    /// <summary>
    /// Extra per-activity pages are drawn only when each activity gets its own file, never when
    /// everything merges into one.
    /// </summary>
    public static bool ExtraPagesPerActivity(bool mergingIntoOne) => !mergingIntoOne;

    /// <summary>
    /// The ActivityExchange deep link for an activity in the current project.
    /// </summary>
    /// <param name="projectId">The open project's id.</param>
    /// <param name="activityId">The activity's <c>PrimaryKeyID</c>.</param>
    /// <returns>The link.</returns>
    public static string ActivityLink(int projectId, int activityId) => AELink.GetURL(projectId, activityId);

    /// <summary>
    /// The caption carried next to the per-activity link. With a QR code the caption asks the
    /// reader to scan it; without one the link text itself is printed to open.
    /// </summary>
    /// <param name="link">The link, as <see cref="ActivityLink"/> gives it.</param>
    /// <param name="hasQrCode">Whether a QR image sits over the link on this surface.</param>
    /// <returns>The caption.</returns>
    public static string ActivityLinkCaption(string link, bool hasQrCode) =>
        hasQrCode ? "Scan to open in ActivityExchange" : "Open in ActivityExchange: " + link;

    /// <summary>
    /// The QR side a per-page footer band can carry on paper, in millimetres. The band is the
    /// reserved bottom margin, so the side tracks it: <c>margin - 3</c> mm, capped at 20. Below
    /// <see cref="FooterQrMinMarginMm"/> there is no band to hold a code and the result is 0.
    /// </summary>
    /// <param name="marginMm">The bottom margin setting in millimetres.</param>
    /// <returns>The QR square side in millimetres; 0 when the margin is below the floor.</returns>
    public static double FooterQrSideMm(double marginMm) => marginMm < FooterQrMinMarginMm ? 0 : Math.Min(marginMm - 3.0, 20.0);

    /// <summary>
    /// Whether the last edit details are printed: the PDF's own tick when set, otherwise the
    /// screen setting.
    /// </summary>
    public static bool IncludesLastEditDetails(bool? pdfTick, bool screenSetting) => pdfTick.GetValueOrDefault(screenSetting);

    /// <summary>
    /// 96 DIPs per inch over 25.4 mm per inch, so the 14 mm strip is about 52.9 DIPs before
    /// scaling.
    /// </summary>
    private static double MmToDip(double mm) => mm * (96.0 / 25.4);
}
