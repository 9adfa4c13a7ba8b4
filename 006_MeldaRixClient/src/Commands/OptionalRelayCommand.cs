/*
 * RelayCommand whose overrides give the parameter a default value, so code holding this type can
 * call CanExecute() or Execute() without an argument and get default(T).
 */
using System;

namespace MeldaRix.Client.Commands
{
    public class OptionalRelayCommand<T> : RelayCommand<T>
    {
        public OptionalRelayCommand(Action<T> execute)
            : base(execute)
        {
        }

        public OptionalRelayCommand(Action<T> execute, Func<T,bool> canExecute)
            : base(execute, canExecute)
        {
        }

        public override bool CanExecute(T parameter = default(T))
        {
            return base.CanExecute(parameter);
        }

        public override void Execute(T parameter = default(T))
        {
            base.Execute(parameter);
        }
    }
}
