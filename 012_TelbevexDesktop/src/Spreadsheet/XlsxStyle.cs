using Telbevex.Base.Exporting;
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Desktop.Spreadsheet
{
    // The layout used across every export workbook: a title block on top, then a coloured
    // header row frozen below it, an autofilter across it, and sensible column widths.
    internal static class XlsxStyle
    {
        private static readonly XLColor TextColour = XLColor.FromArgb(0x1F, 0x29, 0x37);
        private static readonly XLColor SubtleTextColour = XLColor.FromArgb(0x5B, 0x64, 0x70);
        private static readonly XLColor HeaderFill = XLColor.FromArgb(0xE7, 0xEA, 0xEF);
        private static readonly XLColor HeaderBorder = XLColor.FromArgb(0x9A, 0xA3, 0xAE);
        private static readonly XLColor InsideBorder = XLColor.FromArgb(0xD5, 0xD9, 0xDF);

        private const double TitleFontSize = 14.0;

        // The thousands-separated format for count columns.
        internal const string CountFormat = "#,##0";

        // Title in column A of the first row, then each line in column A on its own row; returns
        // the row a caller should write the grid from.
        internal static int WriteTitleBlock(IXLWorksheet ws, string title, IEnumerable<string> lines)
        {
            IXLCell titleCell = ws.Cell(1, 1);
            titleCell.Value = title ?? "";
            titleCell.Style.Font.Bold = true;
            titleCell.Style.Font.FontSize = TitleFontSize;
            titleCell.Style.Font.FontColor = TextColour;

            int row = 2;
            foreach (string line in lines ?? Enumerable.Empty<string>())
            {
                IXLCell cell = ws.Cell(row, 1);
                cell.Value = line ?? "";
                cell.Style.Font.FontColor = SubtleTextColour;
                row++;
            }

            // With a title and two lines, rows 1 to 3 are used, row 4 is blank, and 5 is returned.
            return row + 1;                                  // one blank row, then the headers
        }

        internal static void HeaderRow(IXLWorksheet ws, int row, int firstCol, int lastCol)
        {
            if (lastCol < firstCol) return;
            IXLRange range = ws.Range(row, firstCol, row, lastCol);
            range.Style.Font.Bold = true;
            range.Style.Font.FontColor = TextColour;
            range.Style.Fill.BackgroundColor = HeaderFill;
            range.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            range.Style.Border.BottomBorderColor = HeaderBorder;
            range.Style.Alignment.WrapText = true;
            range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        }

        // Cells that carry a count: right aligned and thousands-separated.
        internal static void CountCells(IXLRange range)
        {
            range.Style.NumberFormat.Format = CountFormat;
            range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }

        // fitWidths: false leaves the columns' widths alone.
        internal static void Finish(IXLWorksheet ws, int headerRow, int firstCol, int lastCol, int lastRow,
            bool fitWidths = true)
        {
            if (headerRow < 1 || lastCol < firstCol) return;
            // A lone header row is still styled as a one-row body.
            if (lastRow < headerRow) lastRow = headerRow;

            // Freeze the rows down to and including the header.
            ws.SheetView.FreezeRows(headerRow);
            bool hasData = lastRow > headerRow;

            // Autofilter on the header, ACROSS THE DATA ONLY: over a lone header row that
            // puts an arrow on every header and nothing to filter.
            if (hasData)
                ws.Range(headerRow, firstCol, lastRow, lastCol).SetAutoFilter();

            Body(ws, headerRow, firstCol, lastCol, lastRow,
                 extraWidth: hasData ? 2.0 : 0, fitWidths: fitWidths);

            // Bold borderline under the header last, so it beats the inner lines.
            IXLRange header = ws.Range(headerRow, firstCol, headerRow, lastCol);
            header.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            header.Style.Border.BottomBorderColor = HeaderBorder;
        }

        // The BODY alone: grid lines + widths. `extraWidth` is added to every column's fitted width.
        internal static void Body(IXLWorksheet ws, int firstRow, int firstCol, int lastCol, int lastRow,
            double extraWidth = 0, bool fitWidths = true)
        {
            if (firstRow < 1 || lastCol < firstCol || lastRow < firstRow) return;

            // Thin grid lines inside and around the body.
            IXLRange body = ws.Range(firstRow, firstCol, lastRow, lastCol);
            body.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
            body.Style.Border.InsideBorderColor = InsideBorder;
            body.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            body.Style.Border.OutsideBorderColor = InsideBorder;

            if (!fitWidths) return;
            for (int c = firstCol; c <= lastCol; c++)
            {
                IXLColumn col = ws.Column(c);
                // Fits to the given rows only, so a long title above them does not widen the
                // column.
                col.AdjustToContents(firstRow, lastRow);
                // The padded width is then held within the shared limits.
                col.Width = ExcelLayoutRules.ClampColumnWidth(col.Width + extraWidth);
            }
        }

        internal static void TotalRow(IXLWorksheet ws, int row, int firstCol, int lastCol)
        {
            if (lastCol < firstCol) return;
            IXLRange range = ws.Range(row, firstCol, row, lastCol);
            range.Style.Font.Bold = true;
            range.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            range.Style.Border.TopBorderColor = HeaderBorder;
        }
    }
}
