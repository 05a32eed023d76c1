/*
 * Shows a data row's string value as text and, when that value holds a barcode, as a QR image.
 * Init encodes the value with ZXing into a bitmap and writes it to a uniquely named file in the
 * temp directory. It then points the image at that file, or collapses the image when there is no
 * barcode. A row without a data record leaves both controls as they were.
 */
using Material.Icons;
using Material.Icons.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.Cells;
using ZXing;

namespace Telbevex.Desktop.ActivityDetails
{
    /// <summary>
    /// Interaction logic for BarcodeControl.xaml
    /// </summary>
    public partial class BarcodeControl : UserControl
    {
        public BarcodeControl()
        {
            InitializeComponent();
        }

        public async Task Init(DataAtt da,  bool isDataEntryAllowed)
        {
            if (da.DataRec != null)
            {
                string barcodeString = da.DataRec.vString();
                // Cleared first so that a value from an earlier Init does not stay visible when
                // the new value has no barcode.
                txtBarcode.Text = "";

                // if there is a value in the data row
                if (BarcodeCell_VM.HasBarcodeValue(barcodeString))
                {
                    txtBarcode.Text = barcodeString;
                    var random = new Random();
                    // Next's upper bound is exclusive, so the suffix runs from 10000 to 99998;
                    // together with the ids it keeps repeated renders from sharing one file name.
                    // For example, idO 5, idD 12 and a draw of 48213 give 5_12_48213_QR.bmp.
                    int randomNumber = random.Next(10000, 99999);

                    string tempFile = GeneralContext.dbAE_tempDir + @"\" + da.DataRec.idO + "_" + da.DataRec.idD + "_" + randomNumber + "_QR.bmp";

                    // Encode the barcode value as a QR code bitmap
                    ZXing.Windows.Compatibility.BarcodeWriter writer = new ZXing.Windows.Compatibility.BarcodeWriter();
                    writer.Format = ZXing.BarcodeFormat.QR_CODE;
                    var result = writer.Write(barcodeString);

                    // Save the bitmap as a file.
                    result.Save(tempFile);

                    // The image is loaded from the saved file by URI, so the file has to be
                    // written before this line runs.
                    imgQR.Source = new BitmapImage(new Uri(tempFile));
                    imgQR.Visibility = Visibility.Visible;
                }
                else
                {
                    imgQR.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
