/*
 * Forwards grid cell right-clicks to Prism's event aggregator as a GridCellRightClickedEvent. Its
 * payload packs row, column, data attribute id and data record id, in that order.
 */
using Prism.Events;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.WpfInterop.PrismEventAggregator;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.Desktop.Interop
{
    internal sealed class PrismGridEventSink : IGridEventSink
    {
        private readonly IEventAggregator _ea;
        public PrismGridEventSink(IEventAggregator ea) { _ea = ea; }
        public void CellRightClicked(int row, int col, int dataAttId, int dataRecId)
            => _ea.GetEvent<GridCellRightClickedEvent>()
                  .Publish(new Tuple4_IntIntIntInt(row, col, dataAttId, dataRecId));
    }
}
