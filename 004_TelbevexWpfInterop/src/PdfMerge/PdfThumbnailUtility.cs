using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ghostscript.NET;
using Ghostscript.NET.Rasterizer;

namespace Telbevex.WpfInterop.PdfMerge;

/// <summary>
/// Utility for creating PNG thumbnail images from the first page of a PDF.
/// </summary>
public static class PdfThumbnailUtility
{
    /// <summary>
    /// Creates a PNG thumbnail of the first page of a PDF.
    /// </summary>
    /// <param name="pdfFilePath">Full path to the PDF file.</param>
    /// <param name="outputDirectory">Directory where the PNG will be saved.</param>
    /// <returns>Path to the created PNG file, or null if creation failed.</returns>
    public static string CreateThumbnail(string pdfFilePath, string outputDirectory, int thumbnailWidth = 200)
    {
        // Returns null on every failure; nothing is thrown to the caller.
        if (!File.Exists(pdfFilePath))
            return null;

        if (!outputDirectory.EndsWith("\\"))
            outputDirectory += "\\";

        try
        {
            // An existing thumbnail with the same name is overwritten.
            string pngFilePath = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(pdfFilePath) + "_thumbnail.png");

            // Only confirms a DLL exists under Program Files\gs; the version actually used comes
            // from GetLastInstalledVersion.
            if (!IsGhostscriptAvailable())
            {
                return null;
            }

            GhostscriptVersionInfo version = GhostscriptVersionInfo.GetLastInstalledVersion(
                GhostscriptLicense.GPL | GhostscriptLicense.AFPL,
                GhostscriptLicense.GPL);

            using GhostscriptRasterizer rasterizer = new GhostscriptRasterizer();
            rasterizer.Open(pdfFilePath, version, false);

            if (rasterizer.PageCount == 0)
            {
                return null;
            }

            // Calculate DPI needed to get desired width
            // Assuming standard 8.5" x 11" page
            int dpi = CalculateDpiForWidth(thumbnailWidth);

            // Get first page as image
            Image pageImage = rasterizer.GetPage(dpi, 1);

            try
            {
                // Save as PNG
                pageImage.Save(pngFilePath, ImageFormat.Png);
                return pngFilePath;
            }
            finally
            {
                // The image is disposed even when the save fails.
                pageImage?.Dispose();
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Checks if Ghostscript.NET is available and configured.
    /// </summary>
    public static bool IsGhostscriptAvailable()
    {
        return !string.IsNullOrEmpty(FindGhostscriptDll());
    }

    /// <summary>
    /// Calculates the DPI needed to produce an image of the desired width.
    /// Assumes a standard US Letter page (8.5 inches wide).
    /// </summary>
    private static int CalculateDpiForWidth(int desiredWidth)
    {
        // Standard US Letter width is 8.5 inches
        // DPI = desired width in pixels / width in inches
        return (int)Math.Round(desiredWidth / 8.5);
    }

    /// <summary>
    /// Searches common locations for Ghostscript DLL.
    /// </summary>
    private static string FindGhostscriptDll()
    {
        List<string> searchPaths = new List<string>();

        // Check common installation directories
        if (Directory.Exists(@"C:\Program Files\gs"))
            searchPaths.AddRange(Directory.GetDirectories(@"C:\Program Files\gs"));
        if (Directory.Exists(@"C:\Program Files (x86)\gs"))
            searchPaths.AddRange(Directory.GetDirectories(@"C:\Program Files (x86)\gs"));

        // Directories are checked in listing order; the 64-bit DLL is preferred within each.
        foreach (var gsDir in searchPaths)
        {
            string dll64 = Path.Combine(gsDir, "bin", "gsdll64.dll");
            if (File.Exists(dll64)) return dll64;

            string dll32 = Path.Combine(gsDir, "bin", "gsdll32.dll");
            if (File.Exists(dll32)) return dll32;
        }

        return null;
    }
}
