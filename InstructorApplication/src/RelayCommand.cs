/*
 * Wraps delegates as a WPF ICommand: Execute calls the stored action, and CanExecute asks the
 * optional predicate, treating a missing one as always enabled. CanExecuteChanged forwards
 * subscriptions to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own
 * schedule.
 */
using System;
using System.Windows.Input;

namespace InstructorApplication
{
    class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        public RelayCommand (Action<object> execute) : this(execute, null)
        {
        }
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Rejecting a null action here means Execute never needs a check.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
