using Telbevex.UI.Core.Abstractions;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Renders a barcode value into an image file that can be shown or shared.
    /// </summary>
    public interface IBarcodeRenderer
    {
        /// <summary>
        /// Renders <paramref name="content"/> as a QR code and returns the path to the saved file.
        /// </summary>
        string RenderQrToFile(string content, string filenamePrefix);
    }
}
