/*
 * Typed-parameter relay command: the optional bool check and the action both receive the parameter
 * and are wrapped weakly, so their targets can be collected.
 */
using System;
using GalaSoft.MvvmLight.Helpers;

namespace MeldaRix.Client.Commands
{
    public class RelayCommand<T> : BaseRelayCommand<T>
    {
        private readonly WeakAction<T> execute;
        private readonly WeakFunc<T,bool> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T,bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = new WeakAction<T>(execute);
            if (canExecute != null)
                this.canExecute = new WeakFunc<T, bool>(canExecute);
        }

        public override bool CanExecute(T parameter)
        {
            if (canExecute == null)
            {
                return true;
            }

            return (canExecute.IsStatic || canExecute.IsAlive) && canExecute.Execute(parameter);
        }

        public override void Execute(T parameter)
        {
            // The same parameter feeds the check and the action; the action runs only if the check
            // passes and its delegate is static or its target is still alive, otherwise the call
            // does nothing.
            if (CanExecute(parameter) && execute != null && (execute.IsStatic || execute.IsAlive))
            {
                execute.Execute(parameter);
            }
        }
    }
}
