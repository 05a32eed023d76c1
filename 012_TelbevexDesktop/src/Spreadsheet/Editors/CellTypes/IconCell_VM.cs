/*
 * A cell view model that holds only its column and an image, both set once in the constructor.
 */
using Telbevex.UI.Core.Cells;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
    public class IconCell_VM : Cell_VM
    {
        public System.Windows.Media.ImageSource Icon { get; private set; }
        public IconCell_VM(int col, System.Windows.Media.ImageSource icon)
        {
            Col = col;
            Icon = icon;
        }
    }
}
