/*
 * Prism pub-sub event type with no payload, for event aggregator subscribers.
 */
using Prism.Events;

namespace Telbevex.WpfInterop.PrismEventAggregator;

public class CloseWindowEvent : PubSubEvent
{ }
