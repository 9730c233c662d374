/*
 * Base ICommand that raises CanExecuteChanged only when UpdateCanExecuteState is called, so owners
 * must call it whenever the inputs to CanExecute change.
 */
using System;
using System.Windows.Input;

namespace FiberizerWeb.Commands
{
    public abstract class UpdatableCommand : ICommand
    {
        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);

        public event EventHandler CanExecuteChanged;

        public void UpdateCanExecuteState()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
