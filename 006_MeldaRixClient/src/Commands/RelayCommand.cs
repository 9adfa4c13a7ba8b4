/*
 * Parameterless command over a weakly held action and an optional bool check; a check or action
 * whose target has been collected leaves the command unavailable and inert.
 */
using System;
using GalaSoft.MvvmLight.Helpers;

namespace MeldaRix.Client.Commands
{
    public class RelayCommand : BaseRelayCommand
	{
	    private readonly WeakAction execute;

	    private readonly WeakFunc<bool> canExecute;

		public RelayCommand(Action execute) : this(execute, null)
		{
		}

		public RelayCommand(Action execute, Func<bool> canExecute)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

            this.execute = new WeakAction(execute);
            if (canExecute == null)
                return;

            this.canExecute = new WeakFunc<bool>(canExecute);
		}

		public override bool CanExecute()
		{
            if (canExecute == null)
            {
                return true;
            }

            return (canExecute.IsStatic || canExecute.IsAlive) && canExecute.Execute();
		}
	
		public override void Execute()
		{
            // Execute re-evaluates CanExecute itself, so invoking it directly still respects the
            // check; it also skips silently when the action's target is gone.
            if (!CanExecute() || execute == null || (!execute.IsStatic && !execute.IsAlive))
            {
                return;
            }
            execute.Execute();
		}
	}
}
