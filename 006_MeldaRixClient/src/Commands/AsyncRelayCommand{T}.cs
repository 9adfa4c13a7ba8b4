/*
 * Typed-parameter async command: the optional bool check and the Task-returning delegate both
 * receive the parameter and are held weakly. ExecuteAsync gates on CanExecute and returns the
 * delegate's task, or an already completed one when blocked; Execute, used through ICommand,
 * starts that task and passes it to the Forget extension instead of awaiting it.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Helpers;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.Commands
{
    public class AsyncRelayCommand<T> : BaseRelayCommand<T>
    {
        private readonly WeakFunc<T, bool> canExecute;

        private readonly WeakFunc<T, Task> executeAsync;

        public AsyncRelayCommand(Func<T, Task> execute) : this(execute, null)
        {
        }

        public AsyncRelayCommand(Func<T, Task> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.executeAsync = new WeakFunc<T, Task>(execute);
            if (canExecute != null)
                this.canExecute = new WeakFunc<T, bool>(canExecute);
        }

        /// <summary>
        /// Without a check the command is always available; with one, it needs a static delegate or
        /// a live target.
        /// </summary>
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
            this.ExecuteAsync(parameter).Forget();
        }

        public virtual Task ExecuteAsync(T parameter)
        {
            if (!CanExecute(parameter) || executeAsync == null || (!executeAsync.IsStatic && !executeAsync.IsAlive))
            {
                return Task.FromResult(0); // this return shouldn't really be used, this is more of a guard.
            }

            return executeAsync.Execute(parameter);
        }
    }
}
