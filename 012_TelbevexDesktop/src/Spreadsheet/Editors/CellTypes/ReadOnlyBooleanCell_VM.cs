/*
 * Shows a fixed boolean parsed from text, with no data record behind it.
 */
namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class ReadOnlyBooleanCell_VM : Cell_VM
  {
    #region private vars

    private bool _ValueBoolean;

    #endregion

    #region public properties

    public bool ValueBoolean
    {
      get => _ValueBoolean;
      set => _ValueBoolean = value;
    }

    #endregion

    #region ctors

    public ReadOnlyBooleanCell_VM(int col, string str)
    {
      this.Col = col;
      if (str != null)
      {
        // Only "1" or "-1" give true; "0", "true" or any other text gives false, and null leaves
        // the default false.
        _ValueBoolean = (str == "1" || str == "-1");
      }
    }

    #endregion
  }
}
