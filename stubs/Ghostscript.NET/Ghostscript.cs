// Stand-in for Ghostscript.NET (a PDF renderer, not served here): plain, it finds no installed Ghostscript and renders nothing.
namespace Ghostscript.NET
{
    [Flags]
    public enum GhostscriptLicense
    {
        GPL = 1,
        AFPL = 2,
    }

    public class GhostscriptLibraryNotInstalledException : Exception
    {
        public GhostscriptLibraryNotInstalledException()
            : base("Ghostscript is not available: this build carries a stand-in without a renderer.") { }
    }

    public sealed class GhostscriptVersionInfo
    {
        /// <summary>The newest installed Ghostscript of the given licences; the stand-in knows of none.</summary>
        public static GhostscriptVersionInfo GetLastInstalledVersion(GhostscriptLicense licenseType, GhostscriptLicense licenseTypePreferred)
            => throw new GhostscriptLibraryNotInstalledException();
    }
}

namespace Ghostscript.NET.Rasterizer
{
    public sealed class GhostscriptRasterizer : IDisposable
    {
        public int PageCount { get; private set; }

        public void Open(string path, GhostscriptVersionInfo version, bool dllFromMemory)
            => throw new GhostscriptLibraryNotInstalledException();

        public System.Drawing.Image GetPage(int dpi, int pageNumber)
            => throw new GhostscriptLibraryNotInstalledException();

        public void Dispose() { }
    }
}
