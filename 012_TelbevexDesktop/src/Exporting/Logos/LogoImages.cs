using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System.Windows.Media;

namespace Telbevex.Desktop.Exporting.Logos;

/// <summary>
/// Decodes a logo BlobFile into a wpf image, tolerating missing/corrupt
/// contents.
/// </summary>
public static class LogoImages
{
    /// <summary>The decoded image, or <see langword="null"/> when the blob has
    /// no bytes or won't decode.</summary>
    public static ImageSource? TryGet(BlobFile? blob)
    {
        byte[]? bytes = blob?.Contents;
        // An empty blob is treated like a missing one, and decode errors are swallowed, so callers
        // only ever see null.
        if (bytes is null || bytes.Length == 0) return null;
        try { return blob!.GetBitmapImage(); }
        catch { return null; }
    }
}
