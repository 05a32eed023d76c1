using System.Threading.Tasks;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Scans a barcode via the platform scanner.
    /// </summary>
    public interface IBarcodeScanProvider
    {
        /// <summary>
        /// Returns the scanned text from the platform scanner.
        /// </summary>
        Task<string> ScanAsync();
    }
}
