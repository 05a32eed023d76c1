/*
 * Renders a record's string value as a QR code image for a spreadsheet cell. The constructor
 * encodes the value, saves the bitmap to a file in the temp directory and loads that file as a WPF
 * image source. It sets BarcodeImageIsValid so the view knows whether an image exists.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing.Windows.Compatibility;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class BarcodeCell_VM : DataRec_VM
  {
    public bool BarcodeImageIsValid { get; set; } = false;

    public ImageSource BarcodeImageSource { get; set; }

    public string? BarcodeString { get; set; }

    public BarcodeCell_VM(DataAtt da, DataRec dr, bool isEditable, int col)
      : base(da, dr, isEditable, col)
    {
      // This tests the parameter, not the dr property, which the base constructor may already have
      // filled with a placeholder record.
      if (dr == null) { BarcodeImageIsValid = false; return; }

      BarcodeString = dr.vString();

      // A null or empty value, or the "Click to Scan" prompt text, produces no image.
      if (BarcodeString != null && BarcodeString.Length > 0 && BarcodeString != "Click to Scan")
      {
        // The record ids plus a random suffix make a clash with an earlier file for the same
        // record less likely.
        int rnd = new System.Random().Next(10000, 99999);
        var bmpFile = GeneralContext.dbAE_tempDir + $"\\{dr.idO}_{dr.idD}_{rnd}_QR.bmp";

        var barcodeWriter = new BarcodeWriter()
        {
          Format = ZXing.BarcodeFormat.QR_CODE
        };

        var barcodeBitmap = barcodeWriter.Write(BarcodeString);

        barcodeBitmap.Save(bmpFile);

        // The image reads from the saved file, so Save must run first.
        BarcodeImageSource = new BitmapImage(new Uri(bmpFile));
        BarcodeImageIsValid = true;
      }
      else
      {
        BarcodeImageIsValid = false;
      }
    }
  }
}
