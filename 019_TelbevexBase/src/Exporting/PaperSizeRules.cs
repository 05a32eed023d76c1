using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Exporting;

/// <summary>
/// A print paper size in millimetres, portrait or landscape orientation expressed by the
/// width/height ordering: width &gt; height is landscape, height &gt; width is portrait.
/// </summary>
/// <param name="Name">The preset's display name, e.g. <c>"A4 portrait"</c>.</param>
/// <param name="WidthMm">The paper width in millimetres.</param>
/// <param name="HeightMm">The paper height in millimetres.</param>
public sealed record PaperSize(string Name, double WidthMm, double HeightMm);

/// <summary>
/// The platform-neutral page-setup paper-size presets and resolution rules shared by every
/// report PDF export: the standard ISO A4/A3 presets, the trailing "Custom size" entry, and
/// the name-for-dimensions matching.
/// </summary>
public static class PaperSizeRules
{
    /// <summary>
    /// The name for dimensions that match no preset, listed after the presets.
    /// </summary>
    public const string Custom = "Custom size";

    /// <summary>
    /// The per-side tolerance, in millimetres, used when matching an exact dimension pair to
    /// a named preset, so an equality round-trip through the settings store (which may nudge
    /// a value by a fraction of a millimetre) still resolves to its name.
    /// </summary>
    public const double ToleranceMm = 0.5;

    /// <summary>
    /// The ISO A4 and A3 presets, portrait and landscape. <see cref="Custom"/> is appended
    /// to this list by <see cref="Names"/> rather than stored here, because it has no
    /// dimensions of its own.
    /// </summary>
    public static readonly IReadOnlyList<PaperSize> Presets =
    [
        new PaperSize("A4 portrait", 210D, 297D),
        new PaperSize("A4 landscape", 297D, 210D),
        new PaperSize("A3 portrait", 297D, 420D),
        new PaperSize("A3 landscape", 420D, 297D),
    ];

    /// <summary>
    /// <see cref="Presets"/>' names followed by <see cref="Custom"/>, in display order.
    /// </summary>
    public static readonly IReadOnlyList<string> Names =
    [
        .. Presets.Select(p => p.Name),
        Custom,
    ];

    /// <summary>
    /// The preset whose width and height match the given pair, within
    /// <see cref="ToleranceMm"/> on each side, or <see cref="Custom"/> when none does.
    /// </summary>
    /// <param name="widthMm">The width in millimetres.</param>
    /// <param name="heightMm">The height in millimetres.</param>
    /// <returns>The matching preset's name, or <see cref="Custom"/> when the dimensions don't match any preset.</returns>
    public static string NameFor(double widthMm, double heightMm)
    {
        // Presets are checked in list order and the first match wins. Since no two presets lie
        // within 0.5 mm on both sides, at most one can match. A 210.4 × 296.6 pair resolves to "A4
        // portrait", while 211 × 297 becomes Custom. A pair given in the wrong orientation matches
        // the opposite preset rather than Custom: 297 × 210 is "A4 landscape". NaN fails every
        // comparison, so it resolves to Custom.
        return Presets.FirstOrDefault(p =>
            Math.Abs(p.WidthMm - widthMm) <= ToleranceMm && Math.Abs(p.HeightMm - heightMm) <= ToleranceMm)
            ?.Name ?? Custom;
    }

    /// <summary>
    /// The preset with the given name, or <c>null</c> for <see cref="Custom"/> / an unknown
    /// name (the caller keeps its existing dimensions in that case).
    /// </summary>
    /// <param name="name">The preset name. Matched case-insensitively.</param>
    /// <returns>The matching preset, or <c>null</c>.</returns>
    public static PaperSize? Find(string name)
    {
        // "Custom size" is not in Presets, so it gives null just like an unknown or null name.
        // Matching ignores case, so "a4 PORTRAIT" still finds the preset.
        return Presets.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
