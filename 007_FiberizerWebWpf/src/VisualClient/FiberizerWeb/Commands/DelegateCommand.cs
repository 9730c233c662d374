/*
 * Adapts a predicate and an action into a command: CanExecute and Execute pass the parameter
 * straight to the delegates given to the constructor. Bound controls are refreshed through the
 * inherited UpdateCanExecuteState.
 */
using System;

namespace FiberizerWeb.Commands
{
    public sealed class DelegateCommand : UpdatableCommand
    {
        readonly Predicate<object> _canExecute;
        readonly Action<object> _execute;

        public DelegateCommand(Predicate<object> canExecute, Action<object> execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public override void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
