/*
 * Abstract ICommand base for parameterless commands; the explicit ICommand members discard the
 * parameter and forward to the abstract methods.
 */
using System;
using System.Windows.Input;

namespace MeldaRix.Client.Commands
{
    public abstract class BaseRelayCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute();
        public abstract void Execute();

        public void RaiseCanExecuteChanged()
        {
            // The local copy keeps an unsubscribe between the null test and the call from nulling
            // the handler.
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
           return CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }
}
