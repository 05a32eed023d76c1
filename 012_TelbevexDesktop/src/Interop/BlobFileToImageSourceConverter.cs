/*
 * WPF binding converter that turns a BlobFile with non-null Contents into the bitmap from
 * GetBitmapImage, turns any other value into null, and throws NotSupportedException from
 * ConvertBack.
 */
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System.Globalization;
using System.Windows.Data;

namespace Telbevex.Desktop.Interop;

public class BlobFileToImageSourceConverter : IValueConverter
{

    #region IValueConverter Members

    public object Convert(object value , Type targetType , object parameter , CultureInfo culture)
    {
        if (value is BlobFile blobFile &&  blobFile.Contents != null)
        {
            try
            {
                return blobFile.GetBitmapImage();
            }
            catch
            { 
                // Any exception while building the image is swallowed, so the binding target gets
                // null instead of the error.
                return null; 
            }
        }
        else
            return null;
    }

    public object ConvertBack(object value , Type targetType , object parameter , CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion

}
