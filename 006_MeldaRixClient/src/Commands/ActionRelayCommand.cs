/*
 * Wraps a parameterless action as a command whose availability check returns an ActionCheck rather
 * than a bool, so callers can ask CanExecuteReason for the richer result while ICommand sees only
 * its bool conversion. Both delegates are held through weak wrappers, so once a target object is
 * collected the command reports false and does nothing.
 */
using System;
using GalaSoft.MvvmLight.Helpers;
using MeldaRix.Client.Core.Actions;

namespace MeldaRix.Client.Commands
{
    public class ActionRelayCommand : BaseRelayCommand
    {
        private readonly WeakAction execute;
        private readonly WeakFunc<ActionCheck> canExecute;

        public ActionRelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public ActionRelayCommand(Action execute, Func<ActionCheck> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = new WeakAction(execute);
            if (canExecute == null)
                return;

            this.canExecute = new WeakFunc<ActionCheck>(canExecute);
        }

        public override bool CanExecute()
        {
            // Relies on the explicit conversion from ActionCheck to bool, so whatever reason the
            // check carries is dropped here.
            return (bool)CanExecuteReason();
        }

        public ActionCheck CanExecuteReason()
        {
            if (canExecute == null)
                return (ActionCheck)true;

            if (canExecute.IsStatic || canExecute.IsAlive)
            {
                return canExecute.Execute();
            }
            return (ActionCheck)false;
        }

        public override void Execute()
        {
            if (!CanExecute() || execute == null || (!execute.IsStatic && !execute.IsAlive))
            {
                return;
            }
            execute.Execute();
        }
    }
}
