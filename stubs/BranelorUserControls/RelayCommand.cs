// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System;
using System.Windows.Input;

namespace BranelorUserControls
{
    /// <summary>
    /// Command of the panel and selector buttons: runs the action with the command parameter.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
