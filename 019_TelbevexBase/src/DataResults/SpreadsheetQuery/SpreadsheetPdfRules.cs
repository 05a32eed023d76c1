using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// The arithmetic behind the printed spreadsheet: the paper sizes, the page splits that keep rows whole,
/// the columns that fit a page, the warnings about them, the packed print options and the starting titles.
/// </summary>
public static class SpreadsheetPdfRules
{
	/// <summary>The narrowest column, in DIPs, whose contents print.</summary>
	public const double MinPrintWidthDip = 40.0;

	/// <summary>Millimetres as Device Independent Pixels: 1mm is 3.7795275590551185 DIPs.</summary>
	public static double MmToDip(double millimetres) => millimetres * (96.0 / 25.4);

	/// <summary>Device Independent Pixels as millimetres.</summary>
	public static double DipToMm(double dip) => dip * (25.4 / 96.0);

	/// <summary>The width the spreadsheet area has to work with on a page of pageSideMm, in DIPs, once the margins and scaling are taken off.</summary>
	public static double ScaledContentAreaDip(double pageSideMm, double marginsMm, double scale)
		=> MmToDip((pageSideMm - marginsMm * 2) * scale);

	/// <summary>The offset, in DIPs, at which a page of pageWidthMm printed with the given margins and scale turns over to the next.</summary>
	public static double PageBreakOffsetDip(double pageWidthMm, double marginsMm, double scale)
		=> ScaledContentAreaDip(pageWidthMm, marginsMm, scale);

	/// <see cref="PageBreakOffsetDip(double,double,double)"/>, for the page being laid out.
	public static double PageBreakOffsetDip(SpreadsheetPageSetup setup) => PageBreakOffsetDip(setup.WidthMm, setup.MarginsMm, setup.Scale);

	/// <summary>
	/// The page a sheet prints on: the sheet's own setup where it has one, otherwise the format's setup
	/// with every value it leaves at zero filled in.
	/// </summary>
	public static SpreadsheetPageSetup StartingPageSetup(SpreadsheetPageSetup? usedOnThisSheet, SpreadsheetPageSetup fromFormat)
	{
		// A sheet's own setup wins whole, zeros included; only the format's zeros get defaults.
		if (usedOnThisSheet is { } used) return used;
		// Each zero is filled on its own, so a format giving only a width of 210 prints at 210 by
		// 297 with 14mm margins and scale 1.5.
		return new SpreadsheetPageSetup(
			fromFormat.WidthMm is 0 ? 420 : fromFormat.WidthMm,
			fromFormat.HeightMm is 0 ? 297 : fromFormat.HeightMm,
			fromFormat.MarginsMm is 0 ? 14 : fromFormat.MarginsMm,
			fromFormat.Scale is 0 ? 1.5 : fromFormat.Scale);
	}

	/// <summary>
	/// Splits rows into pages, never dividing a row across two pages: each page fits pageHeightMm with the
	/// margins removed and takes the rows that still fit below headerHeightMm. Every inner list keeps the
	/// input order.
	/// </summary>
	public static List<List<int>> Paginate(IReadOnlyList<double> heightsMm, double pageHeightMm, double marginsMm, double headerHeightMm)
	{
		var pages = new List<List<int>>();
		List<int>? current = null;
		var remaining = 0.0;
		for (var i = 0; i < heightsMm.Count; i++)
		{
			var height = heightsMm[i];
			// A row taller than a whole page still gets a page of its own, since a fresh page is
			// opened and the row added without checking it fits; empty input gives no pages.
			if (current is null || remaining < height)
			{
				current = [];
				pages.Add(current);
				// The header is taken off every page, not just the first: 297mm with 14mm margins
				// and a 20mm header leaves 249mm for rows.
				remaining = pageHeightMm - marginsMm * 2 - headerHeightMm;
			}
			current.Add(i);
			// Can go negative for an oversized row, which forces the next row onto a new page.
			remaining -= height;
		}
		return pages;
	}

	/// <summary>The packed print options with nothing ticked: the pivot report opens on its own pie, every other sheet opens without charts.</summary>
	public static int DefaultOptions(bool pivotTree)
		=> 8 | 16 | 4 | (pivotTree ? 128 : 64);

	/// <summary>A packed options value as a flag set.</summary>
	public static SpreadsheetPdfOptionValues UnpackOptions(int val) => new(
		(val & 4) != 0,
		(val & 8) != 0,
		(val & 16) != 0,
		(val & 32) != 0,
		(val & 64) != 0,
		(val & 128) != 0,
		(val & 256) != 0,
		(val & 512) != 0);

	/// <summary>A flag set as its packed value. The charts only mean anything on the pivot report, so are cleared elsewhere.</summary>
	public static int PackOptions(SpreadsheetPdfOptionValues o, bool pivotTree)
	{
		var packed = 0;
		if (o.SpreadsheetRows) packed |= 8;
		if (o.PageNumbers) packed |= 16;
		if (o.AttachmentImages) packed |= 32;
		if (o.CoverPage) packed |= 4;
		if (o.AttributeLegend) packed |= 512;
		// Only the first of NoCharts, PieByStates, PieByValues is kept, so at most one chart bit
		// is ever set.
		if (pivotTree)
		{
			if (o.NoCharts) packed |= 64;
			else if (o.PieByStates) packed |= 128;
			else if (o.PieByValues) packed |= 256;
		}
		return packed;
	}

	/// <summary>
	/// Keeps exactly one chart where one is wanted: the value pie only when it alone is chosen and there is
	/// another level; otherwise the states pie.
	/// </summary>
	public static SpreadsheetPdfOptionValues ChartChoiceFor(SpreadsheetPdfOptionValues o, bool hasAnotherLevel)
	{
		// NoCharts wins over any pie that is also ticked.
		if (o.NoCharts) return o with { PieByStates = false, PieByValues = false };
		var byValues = o.PieByValues && !o.PieByStates && hasAnotherLevel;
		return o with { PieByStates = !byValues, PieByValues = byValues };
	}

	/// <summary>Which of the columns a page's usable width takes: whole ones only; the rest are cut.</summary>
	public static SpreadsheetColumnFit FitColumns(IReadOnlyList<(string Column, double WidthDip)> columns, double contentWidthDip)
	{
		var run = 0.0;
		var shown = 0;
		var cut = new List<string>();
		foreach (var (column, widthDip) in columns)
		{
			// Negative widths count as zero so they cannot pull later columns back onto the page.
			run += Math.Max(0, widthDip);
			// The 0.01 DIP slack keeps rounding in summed widths from cutting a column that
			// exactly fits. Once the run overflows, every later column is cut too, even a narrow
			// one.
			if (run > contentWidthDip + 0.01) cut.Add(column ?? "");
			else shown++;
		}
		// The run total is the sum of all widths, cut ones included, which is what ScaleToFit
		// needs.
		return new SpreadsheetColumnFit(columns.Count, shown, cut, run);
	}

	/// <summary>
	/// The Scaling to type for a page of pageWidthMm to print totalWidthDip as a whole, rounded up to a
	/// tenth. The content area the scale multiplies is (pageWidthMm - marginsMm - marginsMm).
	/// </summary>
	public static double ScaleToFit(double totalWidthDip, double pageWidthMm, double marginsMm)
	{
		var contentPerScaleDip = MmToDip(pageWidthMm - marginsMm * 2);
		// Margins that eat the whole page leave no scale that fits; infinity is larger than any
		// maxScale, so the warning then leaves out the Scaling advice.
		if (contentPerScaleDip <= 0) return double.PositiveInfinity;
		// The tiny subtraction stops a ratio that is a tenth plus floating error from rounding up
		// a further tenth; for example 1.5000000001 gives 1.5, not 1.6.
		return Math.Ceiling(totalWidthDip / contentPerScaleDip * 10 - 0.000000001) / 10;
	}

	/// <summary>What the print warning says when columns don't fit the page; null when they do: names the cut columns, then what makes them fit. Names the Scaling to type when it is no more than maxScale.</summary>
	public static string? ColumnFitWarning(SpreadsheetColumnFit fit, double pageWidthMm, double pageHeightMm, double marginsMm, double maxScale = 10)
	{
		if (fit.Fits) return null;
		var names = string.Join(", ", fit.CutCaptions.Take(5));
		if (fit.CutCaptions.Count > 5) names += $" and {fit.CutCaptions.Count - 5} more";
		// The noun follows the total, not the cut count, since it reads "of {Total} column(s)".
		var word = fit.Total is 1 ? "column" : "columns";
		var ways = new List<string>();
		// Landscape is only offered when it would actually widen the page.
		if (pageWidthMm < pageHeightMm) ways.Add("turn the page to landscape (swap the width and height)");
		ways.Add("choose a wider page");
		var scale = ScaleToFit(fit.TotalWidthDip, pageWidthMm, marginsMm);
		if (scale <= maxScale) ways.Add("set Scaling to " + scale.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " or more (smaller text)");
		ways.Add("hide some columns");
		// ways always has at least two entries, so the last is joined with "or" after the others.
		var alternatives = string.Join(", ", ways.Take(ways.Count - 1)) + " or " + ways[^1];
		return $"{fit.CutCaptions.Count} of {fit.Total} {word} will not fit across the page and will be cut off: {names}. To fit them, {alternatives}.";
	}

	/// <summary>Whether a column is wide enough to print its cells' contents.</summary>
	public static bool PrintsContents(double widthDip) => widthDip >= MinPrintWidthDip;

	/// <summary>What the print warning says when columns are too narrow to print, of the given (caption, width DIP) pairs: names the columns that print empty; null when every column is wide enough.</summary>
	public static string? NarrowColumnsWarning(IReadOnlyList<(string Column, double WidthDip)> dataColumns)
	{
		// The comparison is inclusive, so a column of exactly 40 DIPs prints its contents.
		var narrow = dataColumns.Where(c => !PrintsContents(c.WidthDip)).Select(c => c.Column ?? "").ToList();
		if (narrow.Count is 0) return null;
		var names = string.Join(", ", narrow.Take(5));
		if (narrow.Count > 5) names += $" and {narrow.Count - 5} more";
		return narrow.Count is 1
			? "1 column is too narrow to print and will print empty: " + names + ". Widen it in the grid to print it."
			: $"{narrow.Count} columns are too narrow to print and will print empty: {names}. Widen them in the grid to print them.";
	}

	/// <summary>The four titles the print preview opens with: the sheet's own where it stores any (whatever they hold), else the format's; empty where neither has one.</summary>
	public static string[] DefaultTitles(IReadOnlyList<string?>? typedOnThisSheet, IReadOnlyList<string?>? fromFormat)
	{
		// A stored list from the sheet is used even if it is empty or short, and the format's
		// titles are then not consulted.
		var titles = typedOnThisSheet ?? fromFormat;
		return
		[
			titles is { Count: > 0 } ? titles[0] ?? "" : "",
			titles is { Count: > 1 } ? titles[1] ?? "" : "",
			titles is { Count: > 2 } ? titles[2] ?? "" : "",
			titles is { Count: > 3 } ? titles[3] ?? "" : "",
		];
	}
}
