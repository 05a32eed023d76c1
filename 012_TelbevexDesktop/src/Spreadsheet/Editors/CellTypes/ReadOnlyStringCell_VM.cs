/*
 * Shows fixed text with no data record behind it. The value is set once in the constructor, and
 * the cell width comes from measuring that text.
 */
namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class ReadOnlyStringCell_VM : Cell_VM
  {
    #region private vars

    private string? _ValueString;

    #endregion

    #region public properties

    public string? ValueString
    {
      get => _ValueString;
      private set => _ValueString = value;
    }

    #endregion

    #region ctors

    public ReadOnlyStringCell_VM(int col, string? str)
    {
      this.Col = col;
      _ValueString = str;
    }

    #endregion

    #region BaseClass Implementation

    public override void CalcMyWidthUsingVM()
    {
      // Measured in 12pt Arial plus 10 of padding; anything narrower than 40 is raised to 40.
      CellWidth = (int)Telbevex.WpfInterop.Helpers.MeasureString(this._ValueString, new System.Windows.Media.Typeface("Arial"),12).Width + 10;
      if (CellWidth < 40) CellWidth = 40;
    }

    #endregion
  }
}
