/*
 * An attachment cell view model that shows its file as an image. The constructor marks the cell
 * busy. Init runs the base initialisation and loads the file's contents, possibly from cache, only
 * when they are missing. It then sets Bitmap, whose setter raises change notification so the view
 * updates. MaxHeight and MaxWidth default to unbounded.
 */
using Telbevex.Base.Objects;
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using static Telbevex.Base.Objects.DataAtt;
using Telbevex.WpfInterop;
using Telbevex.Desktop.AppWorkflows;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class ImageCell_VM : AttachmentCell_VM
  {
    #region private vars

    private BitmapImage _Bitmap;

    #endregion

    #region public properties

    public double MaxHeight { get; set; } = double.PositiveInfinity;
    public double MaxWidth { get; set; } = double.PositiveInfinity;

    public BitmapImage Bitmap
    {
      get => _Bitmap;

      set
      {
        _Bitmap = value;
        RaisePropertyChanged(nameof(Bitmap));
      }
    }

    #endregion

    #region ctors

    public ImageCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
    {
      ProgressHeader = "Loading";
      Update_Busy_Status(true, "Initialising image...");
    }

    #endregion

    #region BaseClass Implementation

    public override async Task Init()
    {
      await base.Init();
      // When _bf is null nothing is loaded and Bitmap becomes null.
      if (_bf != null && _bf.Contents == null)
      {
        await FileOperations.LoadFileContents_AE_TryCache(_bf, false);
      }
      Bitmap = _bf?.GetBitmapImage();
    }

    #endregion
  }
}
