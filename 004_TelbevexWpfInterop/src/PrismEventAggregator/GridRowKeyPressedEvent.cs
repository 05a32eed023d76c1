/*
 * Prism pub-sub event whose payload pairs two integers with a WPF Key.
 */
using Prism.Events;
using System;
using System.Windows.Input;

namespace Telbevex.WpfInterop.PrismEventAggregator;

public class GridRowKeyPressedEvent : PubSubEvent<Tuple<int, int, Key>>
{
}
