/*
 * Adapts two settable delegates to ICommand, so a view model can bind actions without subclassing.
 * Bound controls learn that enablement changed only when RaiseCanExecuteChanged is called after
 * the state changes.
 */
using System;
using System.Windows.Input;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public class CommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            // An unset predicate disables the command.
            return DoCanExecute == null ? false : DoCanExecute(parameter);
        }
        public void Execute(object parameter)
        {
            if (DoExecute != null) DoExecute(parameter);
        }
        public Action<object> DoExecute { get; set; }
        public Func<object, bool> DoCanExecute { get; set; }
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                this.CanExecuteChanged(this, new EventArgs());
        }
    }
}
