/*
 * Holds the component and connector lists of an external container and exports either one to a
 * spreadsheet. ExportToExcel picks a list by a numeric source code and turns each item into one
 * row of five values.
 */
using System.Linq;
using System.Collections.ObjectModel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.Base.External;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails.External
{
    /// <summary>
    /// The components and connectors of an external container, each list
    /// exportable to a spreadsheet.
    /// </summary>
    public class ContainerChildren_VM : BusyViewModelBase
    {
        readonly ISpreadsheetExporter _spreadsheets;

        public ObservableCollection<XObj> ComponentItems { get; set; } = new ObservableCollection<XObj>();
        public ObservableCollection<XObj> ConnectorItems { get; set; } = new ObservableCollection<XObj>();

        public ContainerChildren_VM(ISpreadsheetExporter spreadsheets)
        {
            _spreadsheets = spreadsheets;
        }

        /// <summary>
        /// Source 1 exports ComponentItems and 2 exports ConnectorItems; any other value returns
        /// without exporting.
        /// </summary>
        public void ExportToExcel(int source)
        {
            ObservableCollection<XObj> collection = null;
            switch (source)
            {
                case 1: collection = ComponentItems; break;
                case 2: collection = ConnectorItems; break;
                default: return;
            }

            // Each row holds, in order: layer, D, id, location and type. Select is deferred, so
            // the rows are built only when the exporter enumerates them.
            var rows = collection.Select(item => new object[]
            {
                item.LayerString, item.D, item.id,
                item.LocationString, item.TypeString
            });

            _spreadsheets.ExportRows(rows);
        }
    }
}
