/*
 * Prism pub/sub event type with no payload, for the event aggregator.
 */
using Prism.Events;

namespace Telbevex.WpfInterop.PrismEventAggregator
{
    public class CloseWindowEvent : PubSubEvent
    {
    }
}
