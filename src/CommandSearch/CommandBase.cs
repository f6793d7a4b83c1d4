/*
 * Adapts a delegate to ICommand, with an optional predicate; with no predicate, CanExecute always
 * returns true. CanExecuteChanged forwards to WPF's CommandManager.RequerySuggested, so WPF
 * decides when CanExecute is queried again.
 */
using System;
using System.Windows.Input;

namespace Valrizo.T4I.Labs.CommandSearch
{
    internal class CommandBase : ICommand
    {
        private Action<object> execute;
        private Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value; remove => CommandManager.RequerySuggested -= value;
        }

        public CommandBase(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => this.canExecute == null || this.canExecute(parameter);

        public void Execute(object parameter) => this.execute(parameter);
    }
}
