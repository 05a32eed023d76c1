/*
 * Builds one PDF with PdfSharp from the files a PdfMergeAction describes. MergePdfs appends the
 * LeadingFileList entries, then every page of the original document, then the InputFileList
 * entries, and saves to FinalFileName in WorkingDirectory. AppendFiles sends each entry either to
 * AppendPdfFile, which imports its pages, or to AppendImageFile. AppendImageFile builds a page
 * holding the scaled image, its names, its comment and the watermark, which MergePdfs loads once
 * and shares across pages. Appended files that cannot be read are skipped, and a placeholder page
 * is added when nothing produced a page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Telbevex.Base.Exporting;
using Telbevex.Base.JsonMapping.PdfMerge;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfImage = System.Drawing.Image;
using PdfImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Telbevex.WpfInterop.PdfMerge;

/// <summary>
/// Merges PDF and image files (JPEG, PNG) into a single output PDF.
/// PDFs are added as-is. Images are each placed on their own page at the page size given for the file,
/// with a watermark overlay in the bottom-right corner.
/// </summary>
public static class PdfMergeUtility
{
    /// <summary>
    /// The maximum watermark height in points. 
    /// </summary>
    private const double WatermarkHeight = 19.8; 

    /// <summary>
    /// The maximum watermark width in points.
    /// </summary>
    private const double WatermarkWidth = 120; 

    /// <summary>
    /// The resource name of the watermark.
    /// </summary>
    private const string WatermarkResourceName = "Telbevex.WpfInterop.PdfMerge.Logo_White_Long_200_Grayscale.png";

    // ------------------------------------------------------------------ //
    //  Public API
    // ------------------------------------------------------------------ //

    public static void MergePdfs(PdfMergeAction pma)
    {
        // The trailing backslash is written back into pma, so plain concatenation of
        // WorkingDirectory and a file name forms a path.
        if (!(pma.WorkingDirectory).EndsWith("\\"))
            pma.WorkingDirectory += "\\";

        using PdfDocument outputDocument = new PdfDocument();

        // Load watermark image once and reuse it for all pages
        using Stream watermarkStream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream(WatermarkResourceName)!;
        // The image must be embedded in this assembly under WatermarkResourceName.
        XImage watermark = XImage.FromStream(watermarkStream);

        AppendFiles(outputDocument, pma, pma.LeadingFileList, watermark);

        // Errors opening the original are not caught here, so they leave MergePdfs before Save.
        // The original's PDF version is copied onto the output.
        if (!string.IsNullOrEmpty(pma.OriginalFilename))
        {
            using (PdfDocument inputDocument = PdfReader.Open($"{pma.WorkingDirectory}{pma.OriginalFilename}", PdfDocumentOpenMode.Import))
            {
                outputDocument.Version = inputDocument.Version;

                foreach (PdfPage page in inputDocument.Pages)
                {
                    outputDocument.AddPage(page);
                }
            }
        }

        AppendFiles(outputDocument, pma, pma.InputFileList, watermark);

        // Reached when no list entry and no original produced a page, so the saved output always
        // has at least one page.
        if (outputDocument.PageCount == 0)
            AddNothingReadPage(outputDocument);

        string finalPath = $"{pma.WorkingDirectory}{pma.FinalFileName}";
        outputDocument.Save(finalPath);
    }

    private static void AppendFiles(PdfDocument outputDocument, PdfMergeAction pma, List<PdfMergeFile> files, XImage watermark)
    {
        // A null list counts as empty. Entries that are neither PDF nor image are skipped.
        if (files == null)
            return;

        foreach (PdfMergeFile pf in files)
        {
            if (pf.IsPdf())
            {
                AppendPdfFile(outputDocument, pma, pf);
            }
            else if (pf.IsImage())
            {
                // Each image gets its own page
                AppendImageFile(outputDocument, pma, pf, watermark);
            }
        }
    }

    private static void AddNothingReadPage(PdfDocument outputDocument)
    {
        using XGraphics gfx = XGraphics.FromPdfPage(outputDocument.AddPage());
        XPdfFontOptions fontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode);
        XFont font = new XFont("Arial", 12, XFontStyleEx.Regular, fontOptions);

        // Draws one gray 12-point Arial line at 50, 80 points from the page's top-left.
        gfx.DrawString($"None of the attached files could be read.", font, XBrushes.Gray, new XPoint(50, 80));
    }

    private static void AppendPdfFile(PdfDocument outputDocument, PdfMergeAction pma, PdfMergeFile pf)
    {
        // Every "," sequence is removed from Filename before ResolveMergePath builds the path. Any
        // exception drops this file and the merge carries on; pages already added from it stay.
        try
        {
            using PdfDocument inputDocument = PdfReader.Open(
                $"{PdfExportRules.ResolveMergePath(pma.WorkingDirectory, pf.Filename.Replace("\",\"", ""))}",
                PdfDocumentOpenMode.Import);

            foreach (PdfPage page in inputDocument.Pages)
            {
                outputDocument.AddPage(page);
            }
        }
        catch (Exception)
        {
        }
    }

    private static void AppendImageFile(PdfDocument outputDocument, PdfMergeAction pma, PdfMergeFile pf, XImage watermark)
    {
        try
        {
            // Create a new page; its size comes from the file's page dimensions
            PdfPage page = new PdfPage(outputDocument);
            // The page size comes from the entry in millimetres; 210 x 297 mm is about 595.3 x
            // 841.9 points.
            page.Width = XUnit.FromMillimeter(pf.ImagePageWidth_mm);
            page.Height = XUnit.FromMillimeter(pf.ImagePageHeight_mm);

            // The image is loaded with System.Drawing and re-encoded as JPEG in memory, so XImage
            // always receives JPEG data whatever the source format.
            using (PdfImage img = PdfImage.FromFile(PdfExportRules.ResolveMergePath(pma.WorkingDirectory, pf.Filename)))
            {
                using MemoryStream ms = new MemoryStream();
                img.Save(ms, PdfImageFormat.Jpeg);
                ms.Position = 0;

                XImage xImage = XImage.FromStream(ms);

                // Image fills the page width (minus margins), preserving aspect ratio
                double pixelWidth = xImage.PixelWidth;
                // The page is swapped only when its area inside the margins is not wider than
                // tall, RotateLandscapeImages is set and the image is wider than tall. For
                // example, a 4000 x 3000 pixel image turns a 595.3 x 841.9 point page into 841.9 x
                // 595.3.
                double pixelHeight = xImage.PixelHeight;

                // rotate image to match page landscape.portrait
                if (!((double)((page.Width - XUnit.FromPoint(100)) / (double)(page.Height - XUnit.FromPoint(100))) > 1) && pma.RotateLandscapeImages && pixelWidth > pixelHeight)
                {
                    (page.Height, page.Width) = (page.Width, page.Height);
                }

                XGraphics gfx = XGraphics.FromPdfPage(page);

                // Horizontally there are 50 points each side. Vertically there are 50 points above
                // the image and 150 below it for the text block, hence 200.
                double availableWidth = (double)(page.Width - XUnit.FromPoint(100));
                double availableHeight = (double)(page.Height - XUnit.FromPoint(200)); 

                double widthScale = availableWidth / pixelWidth;
                double heightScale = availableHeight / pixelHeight;

                double drawnWidth, drawnHeight;
                // The smaller scale is used, so the image fits both ways. Example: a 3000 x 4000
                // pixel image on 595.3 x 841.9 points has 495.3 x 641.9 available, with scales
                // 0.165 and 0.160. Height limits it, giving 641.9 high by about 481.4 wide.
                if (widthScale < heightScale)
                {
                    drawnWidth = availableWidth;
                    drawnHeight = pixelHeight * widthScale;
                }
                else
                {
                    drawnHeight = availableHeight;
                    drawnWidth = pixelWidth * heightScale;
                }

                // The image's top-left corner sits 50 points in from the page's top and left
                // edges.
                gfx.DrawImage(xImage, 50, 50, drawnWidth, drawnHeight);

                XPdfFontOptions fontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode);
                XFont font10 = new XFont("Arial", 10, XFontStyleEx.Regular, fontOptions);
                XFont font6 = new XFont("Arial", 6, XFontStyleEx.Regular, fontOptions);
                XTextFormatter tf = new XTextFormatter(gfx);

                // Text starts 39 points below the image's bottom edge. The text boxes are
                // drawnWidth narrowed by WatermarkWidth.
                double currentOffset = drawnHeight + 89;

                // The display name is drawn only when present and different from Filename. It
                // pushes later lines down by 14 points.
                if (!string.IsNullOrEmpty(pf.DisplayName) && pf.DisplayName != pf.Filename)
                {
                    XRect rect1 = new XRect(50, currentOffset, drawnWidth - WatermarkWidth, 16);
                    tf.DrawString(pf.DisplayName, font10, XBrushes.Gray, rect1);
                    currentOffset += 14;
                }

                XRect rect2 = new XRect(50, currentOffset, drawnWidth - WatermarkWidth, 14);
                tf.DrawString(pf.Filename, font6, XBrushes.Gray, rect2);
                currentOffset += 12;

                double commentLineSizeIncrement = 14;

                // pf.Comment is overwritten on the caller's object. Empty becomes "-", and
                // anything over 320 characters is cut to 320 plus "...", 323 in total.
                if (pf.Comment == null || pf.Comment.Length == 0)
                    pf.Comment = "-";

                if (pf.Comment.Length > 320)
                    pf.Comment = pf.Comment.Substring(0, 320) + "...";

                // A 150-character comment starts one line (14 points) lower than a 250-character
                // one, and a 50-character comment two lines lower.
                XRect rect3;

                // this is a percieved fudge to position text. Pragmatically, if there is less text, it should start higher up because it's more likely to fit.
                if (pf.Comment.Length <= 100)
                {
                    rect3 = new XRect(50, currentOffset + (2 * commentLineSizeIncrement), drawnWidth - WatermarkWidth, 44);
                }
                else if (pf.Comment.Length <= 200)
                {
                    rect3 = new XRect(50, currentOffset + (1 * commentLineSizeIncrement), drawnWidth - WatermarkWidth, 44);
                }
                else
                {
                    rect3 = new XRect(50, currentOffset, drawnWidth - WatermarkWidth, 44);
                }

                tf.DrawString(pf.Comment, font10, XBrushes.DarkGray, rect3);

                // The page joins the document only after all drawing succeeds, so an exception
                // above leaves no partial page and the catch skips the file.
                DrawWatermark(gfx, watermark, page);
                outputDocument.AddPage(page);
            }
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Draws the watermark at a fixed 120 x 19.8 points, with its bottom-right corner 50 points in
    /// from the page's bottom-right. On 595.3 x 841.9 points its top-left is about 425.3, 772.1.
    /// </summary>
    private static void DrawWatermark(XGraphics gfx, XImage watermark, PdfPage page)
    {
        gfx.DrawImage(watermark,
            (double)(page.Width - XUnit.FromPoint(WatermarkWidth) - XUnit.FromPoint(50)),
            (double)(page.Height - XUnit.FromPoint(WatermarkHeight) - XUnit.FromPoint(50)),
            WatermarkWidth,
            WatermarkHeight);
    }
}
