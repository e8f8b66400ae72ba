// Stand-in for the missing WpfTools library: only the members this program calls.
using System;
using System.Windows.Input;

namespace WpfTools.MVVM
{
    /// <summary>
    /// Command that runs the given action with the command parameter. Whether it can run is asked
    /// from the given predicate; WPF asks again whenever the CommandManager suggests it.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public ActionCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
