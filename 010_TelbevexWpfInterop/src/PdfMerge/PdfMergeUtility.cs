/*
 * Builds one PDF from an original PDF in a working directory plus a list of extra files, and saves
 * it under the final file name in that same directory. MergePdfs drives the flow. It copies the
 * original's pages and PDF version, then walks InputFileList in order. PDF entries have their
 * pages appended unchanged. Image entries each get a new page with the scaled image, caption text
 * and a logo loaded once from the assembly's embedded resources. Failures while appending an extra
 * file are caught and that file is left out, while errors opening the original or saving still
 * reach the caller.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Windows;

using Telbevex.Base.ConfigAccessor;
using Telbevex.Base.Tracing.Web;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using System.Reflection;
using Telbevex.Base.JsonMapping.PdfMerge;
using System.Drawing;
using System.Drawing.Imaging;
using static System.Net.WebRequestMethods;

namespace Telbevex.WpfInterop.PdfMerge
{
    public static class PdfMergeUtility
    {
        /// <summary>
        /// Logo size in points; DrawWatermark places it 50 pt in from the bottom-right corner, and
        /// caption boxes are narrowed by this width.
        /// </summary>
        const double WatermarkHeight = 19.8;
        const double WatermarkWidth = 120.0;
        /// <summary>
        /// Manifest resource name; GetManifestResourceStream must find exactly this name in the
        /// executing assembly.
        /// </summary>
        const string WatermarkResourceName = "Telbevex.WpfInterop.Net7.PdfMerge.Logo_White_Long_200_Grayscale.png";

        public static void MergePdfs(PdfMergeAction pma)
        {
            // Every path below is built by plain string concatenation, so the directory needs a
            // trailing backslash; this also changes the caller's object.
            if (!pma.WorkingDirectory.EndsWith("\\"))
                pma.WorkingDirectory += "\\";

            using (PdfDocument outputDocument = new PdfDocument())
            {
                // Import mode is what allows pages of this document to be added to outputDocument.
                using (PdfDocument inputDocument = PdfReader.Open(pma.WorkingDirectory + pma.OriginalFilename, PdfDocumentOpenMode.Import))
                {
                    using Stream watermarkStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(WatermarkResourceName);
                    // Loaded once and shared by every image page, so the resource stream stays
                    // open for the whole merge.
                    XImage watermark = XImage.FromStream(watermarkStream);

                    outputDocument.Version = inputDocument.Version;

                    foreach (PdfPage page in inputDocument.Pages)
                    {
                        outputDocument.AddPage(page);
                    }

                    // A null list means the saved file holds only the original's pages.
                    if (pma.InputFileList != null)
                    {
                        foreach (PdfMergeFile pf in pma.InputFileList)
                        {
                            // Entries that are neither PDF nor image are skipped without notice.
                            if (pf.IsPdf())
                                AppendPdfFile(outputDocument, pma, pf);
                            else if (pf.IsImage())
                                AppendImageFile(outputDocument, pma, pf, watermark);
                        }
                    }

                    string targetFilename = pma.WorkingDirectory + pma.FinalFileName;
                    outputDocument.Save(targetFilename);
                }
            }
        }

        static void AppendPdfFile(PdfDocument outputDocument, PdfMergeAction pma, PdfMergeFile pf)
        {
            try
            {
                // Every occurrence of the three characters quote, comma, quote is stripped from
                // the name before opening; image entries get no such treatment.
                using (PdfDocument client = PdfReader.Open(pma.WorkingDirectory + pf.Filename.Replace("\",\"", ""), PdfDocumentOpenMode.Import))
                {
                    foreach (PdfPage clientPage in client.Pages)
                    {
                        outputDocument.AddPage(clientPage);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        static void AppendImageFile(PdfDocument outputDocument, PdfMergeAction pma, PdfMergeFile pf, XImage watermark)
        {
            try
            {
                // The page gets its own size in millimetres from the entry, independent of the
                // original's pages.
                PdfPage page = new PdfPage(outputDocument);
                page.Width = XUnit.FromMillimeter(pf.ImagePageWidth_mm);
                page.Height = XUnit.FromMillimeter(pf.ImagePageHeight_mm);

                using (System.Drawing.Image img = System.Drawing.Image.FromFile(pma.WorkingDirectory + pf.Filename))
                {
                    using MemoryStream ms = new MemoryStream();

                    // Re-encoding to JPEG in memory hands XImage a single format whatever the
                    // source file was.
                    img.Save(ms, ImageFormat.Jpeg);

                    // Rewinds the stream after writing, so XImage reads from the start.
                    ms.Position = 0;

                    XImage ximg = XImage.FromStream(ms);

                    double imgWidth = ximg.PixelWidth;
                    double imgHeight = ximg.PixelHeight;

                    // For a landscape image, swaps dimensions when (width-100)/(height-100) <= 1,
                    // so square pages are swapped too. A4 is about 595x842 pt: 495/742 is about
                    // 0.67, so it becomes 842x595.
                    if (!(((double)(page.Width - 100) / (double)(page.Height - 100)) > 1) && pma.RotateLandscapeImages && imgWidth > imgHeight)
                    {
                        //Turn a portrait page to landscape.
                        XUnit pgWidth = page.Width;
                        XUnit pgHeight = page.Height;

                        page.Height = pgWidth;
                        page.Width = pgHeight;
                    }

                    XGraphics gfx = XGraphics.FromPdfPage(page);

                    // The drawing box leaves 50 pt on each side and 200 pt of height for the
                    // margins plus caption space; for example, an A4 page of 595x842 gives
                    // 495x642.
                    double pageImageWidth = (double)(page.Width - 100);
                    double pageImageHeight = (double)(page.Height - 200);

                    // Each factor is the scale that fills one dimension; the smaller one wins, so
                    // the image fits both ways and keeps its aspect ratio.
                    double wfactor = pageImageWidth / imgWidth;
                    double hfactor = pageImageHeight / imgHeight;

                    double img_adj_width = 0;
                    double img_adj_height = 0;

                    // For example, a 1000x800 px image in 495x642 gives wfactor 0.495 and hfactor
                    // about 0.80, so it is drawn at 495x396.
                    if (wfactor < hfactor)
                    {
                        img_adj_width = pageImageWidth;
                        img_adj_height = imgHeight * wfactor;
                    }
                    else
                    {
                        img_adj_height = pageImageHeight;
                        img_adj_width = imgWidth * hfactor;
                    }

                    // The top-left corner is at (50, 50), matching the margin assumed in the box
                    // size above.
                    gfx.DrawImage(ximg, 50, 50, img_adj_width, img_adj_height);

                    XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.Unicode);
                    XFont fnt = new XFont("Arial", 10, XFontStyleEx.Regular, options);
                    XFont fntsm = new XFont("Arial", 6, XFontStyleEx.Regular, options);

                    XTextFormatter tf = new XTextFormatter(gfx);

                    // Text starts 39 pt below the image's bottom edge (top 50 + height + 39); with
                    // a height of 396 that is y = 485.
                    double y = img_adj_height + 89;

                    // The display name line is only drawn when it adds something beyond the file
                    // name.
                    if (!string.IsNullOrEmpty(pf.DisplayName) && pf.DisplayName != pf.Filename)
                    {
                        // Text width is reduced by the logo width so captions do not run under the
                        // watermark.
                        XRect rect1 = new XRect(50, y, img_adj_width - WatermarkWidth, 16);
                        tf.DrawString(pf.DisplayName, fnt, XBrushes.Gray, rect1);
                        y += 14;
                    }

                    XRect rect2 = new XRect(50, y, img_adj_width - WatermarkWidth, 14);
                    tf.DrawString(pf.Filename, fntsm, XBrushes.Gray, rect2);
                    y += 12;

                    double dy = 14;

                    // Empty or null comments become "-", and the entry object itself is modified.
                    if (pf.Comment == null || pf.Comment.Length == 0)
                        pf.Comment = "-";

                    // Comments are capped at 320 characters plus "...", so at most 323 are drawn.
                    if (pf.Comment.Length > 320)
                        pf.Comment = pf.Comment.Substring(0, 320) + "...";

                    XRect rect;
                    // Shorter comments are pushed lower so the text ends near the same spot: up to
                    // 100 chars drop 28 pt, up to 200 drop 14 pt, longer ones start at y.
                    if (pf.Comment.Length <= 100)
                        rect = new XRect(50, y + 2 * dy, img_adj_width - WatermarkWidth, 44);
                    else if (pf.Comment.Length <= 200)
                        rect = new XRect(50, y + 1 * dy, img_adj_width - WatermarkWidth, 44);
                    else
                        rect = new XRect(50, y, img_adj_width - WatermarkWidth, 44);

                    tf.DrawString(pf.Comment, fnt, XBrushes.DarkGray, rect);

                    // Drawn last, so the logo sits above anything that overlaps its corner.
                    DrawWatermark(gfx, watermark, page);

                    // Added only after all drawing succeeds; an exception earlier means this page
                    // never enters the document.
                    outputDocument.AddPage(page);
                }
            }
            catch (Exception)
            {
            }
        }

        static void DrawWatermark(XGraphics gfx, XImage watermark, PdfPage page)
        {
            // For A4 (595x842) the logo lands at x = 425, y = 772.2, filling 120x19.8 pt.
            gfx.DrawImage(watermark, (double)(page.Width - WatermarkWidth - 50), (double)(page.Height - WatermarkHeight - 50), WatermarkWidth, WatermarkHeight);
        }
    }
}
