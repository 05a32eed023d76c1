namespace Telbevex.L4.Toolbox.Core;

using System;
using System.Collections.Generic;

/// <summary>
/// Default <see cref="IToolServices"/> keyed on Type. Lookups are exact-type match —
/// register the concrete impl under the interface or concrete type tools will request.
/// </summary>
public sealed class ToolServices : IToolServices
{
    private readonly Dictionary<Type, object> _services = new();

    public ToolServices Register<T>(T impl) where T : class
    {
        // Keyed by static T, so registering as the concrete type won't satisfy a lookup by
        // interface. Registering twice overwrites.
        _services[typeof(T)] = impl ?? throw new ArgumentNullException(nameof(impl));
        return this;
    }

    public T Get<T>() where T : class
    {
        // Exact key match only; base types and interfaces are not searched.
        if (_services.TryGetValue(typeof(T), out var v))
            return (T)v;
        throw new InvalidOperationException(
            $"Tool service '{typeof(T).Name}' not registered. Register it on the ToolDispatcher at startup.");
    }

    /// <summary>
    /// The dispatcher calls this by reflection with a null out slot to test for presence.
    /// </summary>
    public bool TryGet<T>(out T? value) where T : class
    {
        if (_services.TryGetValue(typeof(T), out var v))
        {
            value = (T)v;
            return true;
        }
        value = null;
        return false;
    }
}
