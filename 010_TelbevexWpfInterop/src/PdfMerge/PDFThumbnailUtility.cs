using Ghostscript.NET;
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Ghostscript.NET.Rasterizer;

namespace Telbevex.WpfInterop.PdfMerge
{
    /// <summary>
    /// Renders the first page of a PDF to a PNG beside the given directory, using an installed
    /// Ghostscript found under Program Files.
    /// </summary>
    public static class PdfThumbnailUtility
    {
        /// <summary>
        /// Returns the written file path, or null when the PDF is missing, Ghostscript is not
        /// found, the document has no pages, or any step throws.
        /// </summary>
        public static string CreateThumbnail(string pdfFilePath, string outputDirectory, int thumbnailWidth = 200)
        {
            if (!File.Exists(pdfFilePath))
                return null;

            // Ensure the output directory ends with a separator
            if (!outputDirectory.EndsWith("\\"))
                outputDirectory += "\\";

            // Every failure inside, including rasterizer errors and save errors, is swallowed and
            // reported as null.
            try
            {
                // Create the output filepath
                string outputFilePath = Path.Combine(outputDirectory,
                    Path.GetFileNameWithoutExtension(pdfFilePath) + "_thumbnail.png");

                // Check if Ghostscript is available
                if (!IsGhostscriptAvailable())
                {
                    return null;
                }

                // Initialize Ghostscript
                var version = GhostscriptVersionInfo.GetLastInstalledVersion();
                using (var rasterizer = new GhostscriptRasterizer())
                {
                    // The version comes from Ghostscript.NET's own lookup, which is separate from
                    // the directory probe in FindGhostscriptDll.
                    rasterizer.Open(pdfFilePath, version, false);
                    
                    // Ensure we have at least one page
                    if (rasterizer.PageCount == 0)
                        return null;

                    // Calculate DPI to achieve desired width
                    // Standard letter size is 8.5 inches wide, convert to DPI
                    int dpi = CalculateDpiForWidth(thumbnailWidth);

                    // Get first page as an image
                    using (System.Drawing.Image image = rasterizer.GetPage(dpi, 1))
                    {
                        // Save as PNG
                        image.Save(outputFilePath, System.Drawing.Imaging.ImageFormat.Png);
                        return outputFilePath;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsGhostscriptAvailable()
        {
            return !string.IsNullOrEmpty(FindGhostscriptDll());
        }

        /// <summary>
        /// Integer division is avoided by dividing by 8.5, a double; a desired width under 5 rounds
        /// down to 0 DPI.
        /// </summary>
        private static int CalculateDpiForWidth(int desiredWidth)
        {
            // Calculate DPI needed for desired pixel width based on standard letter size (8.5 inches)
            return (int)Math.Round(desiredWidth / 8.5);
        }

        private static string FindGhostscriptDll()
        {
            var searchPaths = new List<string>();
            if (Directory.Exists(@"C:\Program Files\gs"))
                searchPaths.AddRange(Directory.GetDirectories(@"C:\Program Files\gs"));
            if (Directory.Exists(@"C:\Program Files (x86)\gs"))
                searchPaths.AddRange(Directory.GetDirectories(@"C:\Program Files (x86)\gs"));

            foreach (var basePath in searchPaths)
            {
                string dllPath = Path.Combine(basePath, "bin", "gsdll64.dll");
                if (File.Exists(dllPath))
                    return dllPath;

                dllPath = Path.Combine(basePath, "bin", "gsdll32.dll");
                if (File.Exists(dllPath))
                    return dllPath;
            }

            return null;
        }
    }
}
