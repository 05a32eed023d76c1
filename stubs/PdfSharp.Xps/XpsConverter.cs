// Stand-in for PdfSharp.Xps (not served here): converts an XPS file to PDF, each page rendered by WPF as an image that the served PDFsharp places on a PDF page.
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>Pages are rendered at this resolution; a page keeps its size in points.</summary>
        const double RenderDpi = 150;

        /// <summary>
        /// Writes document <paramref name="docIndex"/> of the XPS file's document sequence to
        /// <paramref name="pdfFilename"/>, one PDF page per XPS page. Must run on a WPF (STA) thread.
        /// </summary>
        public static void Convert(string xpsFilename, string pdfFilename, int docIndex)
        {
            using var xps = new XpsDocument(xpsFilename, FileAccess.Read);
            FixedDocumentSequence sequence = xps.GetFixedDocumentSequence()
                ?? throw new InvalidDataException($"'{xpsFilename}' holds no document sequence.");
            if (docIndex < 0 || docIndex >= sequence.References.Count)
                throw new ArgumentOutOfRangeException(nameof(docIndex), $"'{xpsFilename}' holds {sequence.References.Count} document(s).");

            DocumentPaginator paginator = sequence.References[docIndex].GetDocument(false).DocumentPaginator;
            using var pdf = new PdfDocument();
            for (int i = 0; i < paginator.PageCount; i++)
            {
                using DocumentPage page = paginator.GetPage(i);
                Size size = page.Size;
                var bitmap = new RenderTargetBitmap(
                    (int)Math.Ceiling(size.Width * RenderDpi / 96), (int)Math.Ceiling(size.Height * RenderDpi / 96),
                    RenderDpi, RenderDpi, PixelFormats.Pbgra32);
                // The page is drawn on white, as a printed page would be.
                var white = new DrawingVisual();
                using (DrawingContext dc = white.RenderOpen())
                    dc.DrawRectangle(Brushes.White, null, new Rect(size));
                bitmap.Render(white);
                bitmap.Render(page.Visual);

                var png = new MemoryStream();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(png);
                png.Position = 0;

                // WPF units are 1/96 inch, PDF points 1/72 inch.
                double width = size.Width * 72 / 96, height = size.Height * 72 / 96;
                PdfPage pdfPage = pdf.AddPage();
                pdfPage.Width = XUnit.FromPoint(width);
                pdfPage.Height = XUnit.FromPoint(height);
                using XGraphics gfx = XGraphics.FromPdfPage(pdfPage);
                using XImage image = XImage.FromStream(png);
                gfx.DrawImage(image, 0, 0, width, height);
            }
            pdf.Save(pdfFilename);
        }
    }
}
