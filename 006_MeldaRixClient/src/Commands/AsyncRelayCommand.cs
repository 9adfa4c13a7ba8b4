/*
 * Runs a parameterless Task-returning delegate as a command, with an optional bool check, both
 * weakly referenced so a collected target disables the command. ExecuteAsync lets callers await
 * the work and uses AppConfig.ContinueOnCapturedContext for the continuation, while the ICommand
 * path through Execute starts the task and returns without awaiting it.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Helpers;
using MeldaRix.Client.Core;

namespace MeldaRix.Client.Commands
{
    public class AsyncRelayCommand : BaseRelayCommand
    {
        private readonly WeakFunc<bool> canExecute;

        private readonly WeakFunc<Task> executeAsync;

        /// <summary>
        /// No check delegate is stored here, so CanExecute always returns true for commands built
        /// this way.
        /// </summary>
        public AsyncRelayCommand(System.Func<Task> execute)
        {
            this.executeAsync = new WeakFunc<Task>(execute);
        }

        public AsyncRelayCommand(System.Func<Task> execute, System.Func<bool> canExecute)
        {
            if (canExecute != null)
                this.canExecute = new WeakFunc<bool>(canExecute);
            this.executeAsync = new WeakFunc<Task>(execute);
        }

        public virtual async Task ExecuteAsync()
        {
            if (!this.CanExecute() || this.executeAsync == null || (!this.executeAsync.IsStatic && !this.executeAsync.IsAlive))
            {
                return;
            }

            await this.executeAsync.Execute().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        public override bool CanExecute()
        {
            if (this.canExecute == null)
            {
                return true;
            }

            // A check whose target has been collected yields false.
            return (this.canExecute.IsStatic || this.canExecute.IsAlive) && this.canExecute.Execute();
        }

        public override void Execute()
        {
            if (!this.CanExecute() || this.executeAsync == null || (!this.executeAsync.IsStatic && !this.executeAsync.IsAlive))
            {
                return;
            }

            var task = this.executeAsync.Execute();
        }
    }
}
