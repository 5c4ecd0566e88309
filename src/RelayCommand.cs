using System;
using System.Windows.Input;

/// <summary>
/// Command that forwards execution to delegates.
/// </summary>
public sealed class RelayCommand : ICommand
{
    public RelayCommand(Action<object> execute) : this(execute, null)
    {
        // Do nothing.
    }

    private readonly Action<object> execute;
    private readonly Predicate<object> canExecute;

    public RelayCommand(Action<object> execute, Predicate<object> canExecute)
    {
        // The execute delegate is required, because Execute calls it without a null check.
        if (execute == null)
            throw new ArgumentNullException("execute");

        this.execute = execute;
        this.canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        return (canExecute == null) || canExecute(parameter);
    }

    /// <summary>
    /// Occurs when the target of the command should reevaluate whether or not the command can be executed.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add { System.Windows.Input.CommandManager.RequerySuggested += value; }
        remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
    }

    public void Execute(object parameter)
    {
        execute(parameter);
    }
}
