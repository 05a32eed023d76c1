// Stand-in for Prism.Commands (Prism.Core, not served here): written from this project's callers.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands;

/// <summary>An ICommand over delegates; CanExecuteChanged is raised on the thread that created it.</summary>
public abstract class DelegateCommandBase : ICommand
{
    readonly SynchronizationContext _context = SynchronizationContext.Current;

    public event EventHandler CanExecuteChanged;

    public abstract bool CanExecute(object parameter);
    public abstract void Execute(object parameter);

    public void RaiseCanExecuteChanged()
    {
        if (_context != null && _context != SynchronizationContext.Current)
            _context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
        else
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Raises CanExecuteChanged whenever the owner of <paramref name="property"/> reports it changed.</summary>
    protected void Observe(LambdaExpression property)
    {
        if (property.Body is not MemberExpression member)
            throw new ArgumentException("The expression must name a property.", nameof(property));
        // Prism's observer follows a nested chain such as a.b.c and re-attaches when an object in
        // the middle changes. This stub evaluates the owner once and listens only on it.
        object owner = member.Expression == null ? null : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
        if (owner is not INotifyPropertyChanged npc)
            throw new ArgumentException("The property's owner does not implement INotifyPropertyChanged.", nameof(property));
        string name = member.Member.Name;
        npc.PropertyChanged += (_, e) =>
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                RaiseCanExecuteChanged();
        };
    }
}

public class DelegateCommand : DelegateCommandBase
{
    readonly Action _execute;
    readonly Func<bool> _canExecute;

    public DelegateCommand(Action execute) : this(execute, null) { }

    public DelegateCommand(Action execute, Func<bool> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public override bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;
    public override void Execute(object parameter) => _execute();

    public DelegateCommand ObservesProperty<T>(Expression<Func<T>> property)
    {
        Observe(property);
        return this;
    }
}

public class DelegateCommand<T> : DelegateCommandBase
{
    readonly Action<T> _execute;
    readonly Func<T, bool> _canExecute;

    public DelegateCommand(Action<T> execute) : this(execute, null) { }

    public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <summary>
    /// A parameter of the wrong type gives default(T) here, while Prism's cast throws
    /// InvalidCastException.
    /// </summary>
    static T Cast(object parameter) => parameter is T t ? t : default;

    public override bool CanExecute(object parameter) => _canExecute?.Invoke(Cast(parameter)) ?? true;
    public override void Execute(object parameter) => _execute(Cast(parameter));
}
