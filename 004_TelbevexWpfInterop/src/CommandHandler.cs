using System;
using System.Windows.Input;

namespace Telbevex.WpfInterop
{
    /// <summary>
    /// Command over an action and a can-execute check; WPF re-queries the check whenever
    /// CommandManager suggests it, for example after InvalidateRequerySuggested.
    /// </summary>
    public class CommandHandler : ICommand
    {
        private readonly Action _action;
        private readonly Func<bool> _canExecute;

        public CommandHandler(Action action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _action();
    }
}
