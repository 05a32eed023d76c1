/*
 * Prism pub-sub event whose payload is a bool and two integers.
 */
using Prism.Events;
using System;

namespace Telbevex.WpfInterop.PrismEventAggregator;

public class GridRowSelectedEvent : PubSubEvent<Tuple<bool, int, int>>
{
}
