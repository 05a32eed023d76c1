/*
 * Two Prism pub/sub event types: one carries four integers, the other a bool plus two integers.
 */
using Prism.Events;
using System;

namespace Telbevex.WpfInterop.PrismEventAggregator
{
    public class GridCellRightClickedEvent : PubSubEvent<Telbevex.Base.CompositeObjects.Tuples.Tuple4_IntIntIntInt>
    {
    }

    public class GridRowSelectedEvent : PubSubEvent<Tuple<bool, int, int>>
    {
    }
}
