/*
 * Holds two observable collections of objects and exports one of them to Excel. It builds an
 * in-memory ReoGrid control with a single worksheet, writes one row of five columns per object,
 * and hands the grid to ReoGridInterop.ExportToExcel.
 */
using Telbevex.Desktop.Spreadsheet;
using Telbevex.WpfInterop;
using System.Collections.ObjectModel;
using unvell.ReoGrid;
using Telbevex.Base.External;
using System.Windows;
using System.Windows.Markup;

namespace Telbevex.Desktop.SimUiInterop.Relationships.ContainerChildren
{
    public class ContainerChildren_VM : Base_VM
    {
        public ObservableCollection<XObj> ComponentItems { get; set; } = new ObservableCollection<XObj>();
        public ObservableCollection<XObj> ConnectorItems { get; set; } = new ObservableCollection<XObj>();

        /// <summary>
        /// A source of 1 picks ComponentItems and 2 picks ConnectorItems. Any other value skips
        /// both the resize and the row writing, so an empty worksheet is still exported.
        /// </summary>
        public void ExportToExcel(int source)
        {
            ReoGridControl grid = new ReoGridControl();
            grid.SheetTabNewButtonVisible = false;
            // The worksheet the control starts with is removed, leaving only the one created
            // below.
            grid.Worksheets.Clear();

            Worksheet newWorksheet = grid.CreateWorksheet();
            switch (source)
            {
                case 1:
                    // The sheet is sized to the item count plus two rows, by ten columns. For
                    // example, 3 components give a 5 x 10 sheet, of which only rows 0–2 and
                    // columns 0–4 receive data.
                    newWorksheet.Resize(this.ComponentItems.Count + 2, 10);
                    break;
                case 2:
                    newWorksheet.Resize(this.ConnectorItems.Count + 2, 10);
                    break;
            }

            // Light grid lines are drawn across the whole sheet, horizontal lines in LightGray and
            // vertical lines in Gainsboro.
            newWorksheet.Ranges[RangePosition.EntireRange].BorderInsideHorizontal
                = new RangeBorderStyle
                {
                    Color = System.Windows.Media.Colors.LightGray,
                    Style = BorderLineStyle.Solid
                };

            newWorksheet.Ranges[RangePosition.EntireRange].BorderInsideVertical
                = new RangeBorderStyle
                {
                    Color = System.Windows.Media.Colors.Gainsboro,
                    Style = BorderLineStyle.Solid
                };

            grid.AddWorksheet(newWorksheet);
            grid.CurrentWorksheet = newWorksheet;

            // Writing starts at row 0 with no header row, one row per object in collection order.
            int rowdex = 0;
            switch (source)
            {
                case 1:
                case 2:
                    {
                        ObservableCollection<XObj> xobjsCollection = null;
                        if (source == 1)
                            xobjsCollection = this.ComponentItems;
                        if (source == 2)
                            xobjsCollection = this.ConnectorItems;

                        // The columns are written in this order: LayerString, D, id,
                        // LocationString, TypeString.
                        foreach (XObj item in xobjsCollection)
                        {
                            int coldex = 0;
                            newWorksheet.Cells[rowdex, coldex].Data = item.LayerString;
                            coldex++;
                            newWorksheet.Cells[rowdex, coldex].Data = item.D;
                            coldex++;
                            newWorksheet.Cells[rowdex, coldex].Data = item.id;
                            coldex++;
                            newWorksheet.Cells[rowdex, coldex].Data = item.LocationString;
                            coldex++;
                            newWorksheet.Cells[rowdex, coldex].Data = item.TypeString;
                            rowdex++;
                        }
                    }
                    break;
            }

            ReoGridInterop.ExportToExcel(grid, "", true, true);
        }

    }
}
