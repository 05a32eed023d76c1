/*
 * Editable string cell view model for the "Adhoc Custom Description" field. It builds a fixed
 * String attribute with that caption and passes the record and column to DataRec_VM.
 */
using Telbevex.UI.Core.Cells;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
    /// <summary>
    /// AdhocDescriptionCell_VM
    /// </summary>
    public class AdhocDescriptionCell_VM : DataRec_VM
    {
        public AdhocDescriptionCell_VM(DataRec dr, int col) : base(new DataAtt() { C = DataAtt.DataTypes.String, D = "Adhoc Custom Description" },
            dr, true, col) { }
    }
}
