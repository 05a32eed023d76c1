/*
 * A cell with no data record, holding only its column.
 */
namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class NotApplicableCell_VM : Cell_VM
  {
    public NotApplicableCell_VM(int col)
    {
      this.Col = col;
    }
  }
}
