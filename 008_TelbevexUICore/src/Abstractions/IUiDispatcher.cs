/*
 * Runs an action through the platform's UI dispatcher.
 */
using System;

namespace Telbevex.UI.Core.Abstractions
{
    public interface IUiDispatcher
    {
        void Invoke(Action action);
    }
}
