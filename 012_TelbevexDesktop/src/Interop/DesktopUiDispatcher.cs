/*
 * Runs actions synchronously on the WPF application's UI thread and blocks the caller until they
 * finish.
 */
using System;
using System.Windows;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.Desktop.Interop
{
    internal sealed class DesktopUiDispatcher : IUiDispatcher
    {
        public void Invoke(Action action) => Application.Current.Dispatcher.Invoke(action);
    }
}
