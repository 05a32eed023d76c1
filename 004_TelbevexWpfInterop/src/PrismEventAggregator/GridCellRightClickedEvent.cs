/*
 * Prism pub-sub event that carries a Tuple4_IntIntIntInt payload to subscribers.
 */
using Prism.Events;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.WpfInterop.PrismEventAggregator;

public class GridCellRightClickedEvent : PubSubEvent<Tuple4_IntIntIntInt>
{
}
