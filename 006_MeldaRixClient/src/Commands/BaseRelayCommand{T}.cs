/*
 * Abstract ICommand base for commands with a typed parameter, translating ICommand's object
 * parameter into T before forwarding to the abstract members.
 */
using System;
using System.Reflection;
using System.Windows.Input;

namespace MeldaRix.Client.Commands
{
    public abstract class BaseRelayCommand<T> : ICommand
	{
		public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(T parameter);
        public abstract void Execute(T parameter);

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            if (parameter == null && typeof(T).GetTypeInfo().IsValueType)
            {
                return CanExecute(default(T));
            }

            // A non-null parameter of another type makes the check false without calling
            // CanExecute, for example a string when T is int.
            return (parameter == null || parameter is T) && CanExecute((T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            // Execute does not repeat the type test from ICommand.CanExecute, so a non-null
            // parameter that is not a T throws InvalidCastException on the cast.
            if (parameter == null)
            {
                if (typeof(T).GetTypeInfo().IsValueType)
                {
                    this.Execute(default(T));
                    return;
                }

                Execute((T)parameter);
            }
            else
            {
                Execute((T)parameter);
            }
        }
    }
}
