/*
 * Adapts a parameterless Action to ICommand: CanExecute always returns true, and Execute runs the
 * action and ignores its parameter.
 */
using System;
using System.Windows.Input;

namespace OCRReaderDesktopApp.ViewModel.Base
{
    internal class CommandBase : ICommand
    {
        private Action _action;
        private bool _canExecute;

        public CommandBase(Action action)
        {
            this._action = action;
            this._canExecute = true;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        #pragma warning disable 0067 // delete compiler warning CS0067

        public event EventHandler CanExecuteChanged;

        #pragma warning restore 0067

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
