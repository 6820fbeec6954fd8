using System;
using System.Windows.Input;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// A command that hands its parameter on to an action; it can always execute.
    /// </summary>
    class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
