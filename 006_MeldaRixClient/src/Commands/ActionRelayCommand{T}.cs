/*
 * Typed-parameter counterpart of ActionRelayCommand: the check delegate receives the command
 * parameter and yields an ActionCheck, which CanExecute collapses to a bool for the base class's
 * ICommand bridge. Execute consults that same check first and then invokes the weakly held action,
 * skipping it when the action's target has been collected.
 */
using System;
using System.Reflection;
using GalaSoft.MvvmLight.Helpers;
using MeldaRix.Client.Core.Actions;

namespace MeldaRix.Client.Commands
{
    public class ActionRelayCommand<T> : BaseRelayCommand<T>
	{
	    private readonly WeakAction<T> execute;

	    private readonly WeakFunc<T, ActionCheck> canExecute;

		public ActionRelayCommand(Action<T> execute) : this(execute, null)
		{
		}

		public ActionRelayCommand(Action<T> execute, Func<T, ActionCheck> canExecute)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

			this.execute = new WeakAction<T>(execute);
            if (canExecute != null)
                this.canExecute = new WeakFunc<T, ActionCheck>(canExecute);
		}

      
		public override bool CanExecute(T parameter)
		{
			return (bool)this.CanExecuteReason(parameter);
		}

        public ActionCheck CanExecuteReason(T parameter)
        {
            if (this.canExecute == null)
            {
                return (ActionCheck)true;
            }

            // A static check has no target to collect; an instance check runs only while its
            // target is alive, otherwise the result is a false check, which also blocks Execute.
            if ((this.canExecute.IsStatic) || (this.canExecute.IsAlive))
            {
                return this.canExecute.Execute(parameter);       
            }
            else
            {
                return (ActionCheck)false;
            }
        }
		
		public override void Execute(T parameter)
		{
            if (!this.CanExecute(parameter) || this.execute == null || (!this.execute.IsStatic && !this.execute.IsAlive))
            {
                return;
            }

            // ReSharper disable CompareNonConstrainedGenericWithNull
            if (parameter == null)
            {
                // A null parameter for a value type T is replaced by default(T), for example 0
                // when T is int.
                if (typeof(T).GetTypeInfo().IsValueType)
                {
                    this.execute.Execute(default(T));
                }
                else
                {
                    this.execute.Execute(parameter);
                }
            }
            else
            {
                this.execute.Execute(parameter);
            }
            // ReSharper restore CompareNonConstrainedGenericWithNull
		}
	}
}
