// Stand-in for Prism.Events (Prism.Core, not served here): written from this project's callers.
namespace Prism.Events;

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

/// <summary>Hands out one instance of each event type, so publishers and subscribers meet on it.</summary>
public class EventAggregator : IEventAggregator
{
    readonly Dictionary<Type, EventBase> _events = new();

    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEventType), out EventBase e))
                _events[typeof(TEventType)] = e = new TEventType();
            return (TEventType)e;
        }
    }
}

/// <summary>Keeps subscribers; publishing calls them on the publisher's thread, in subscription order.</summary>
public abstract class EventBase
{
    readonly List<Delegate> _subscribers = new();

    protected void Add(Delegate subscriber)
    {
        ArgumentNullException.ThrowIfNull(subscriber);
        lock (_subscribers) _subscribers.Add(subscriber);
    }

    protected Delegate[] Subscribers()
    {
        lock (_subscribers) return _subscribers.ToArray();
    }
}

public class PubSubEvent : EventBase
{
    public void Subscribe(Action action) => Add(action);

    public void Publish()
    {
        foreach (Action a in Subscribers()) a();
    }
}

public class PubSubEvent<TPayload> : EventBase
{
    public void Subscribe(Action<TPayload> action) => Add(action);

    public void Publish(TPayload payload)
    {
        foreach (Action<TPayload> a in Subscribers()) a(payload);
    }
}
