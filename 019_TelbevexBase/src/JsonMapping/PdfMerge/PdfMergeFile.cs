/*
 * Describes one input file of a PDF merge, with a display name, a comment and a page size for
 * image inputs, and classifies it by file extension.
 */
namespace Telbevex.Base.JsonMapping.PdfMerge;

public class PdfMergeFile
{
    public string Comment { get; set; }
    public string DisplayName { get; set; }
    public string Filename { get; set; }
    /// <summary>
    /// The defaults are 297 by 210 mm, the A4 portrait size.
    /// </summary>
    public double ImagePageHeight_mm { get; set; } = 297d;
    public double ImagePageWidth_mm { get; set; } = 210d;

    public PdfMergeFile()
    {
    }

    public PdfMergeFile(string filename)
    {
        Filename = filename;
    }

    public PdfMergeFile(string filename, string comment)
    {
        Filename = filename;
        Comment = comment;
    }

    /// <summary>
    /// Lower-cases the name before comparing, so "SCAN.JPG" counts as an image.
    /// </summary>
    public bool IsImage()
        => Filename.ToLower().EndsWith(".jpg")
           || Filename.ToLower().EndsWith(".jpeg")
           || Filename.ToLower().EndsWith(".png")
           || Filename.ToLower().EndsWith(".bmp");

    public bool IsPdf()
        => Filename.ToLower().EndsWith(".pdf");
}
