/*
 * Adapts delegates to WPF's ICommand, so a view model can expose actions without a command class
 * for each one. With no predicate, the command is always enabled.
 */
using System;
using System.Windows.Input;


namespace CustomAction
{
    public class RelayCommand : ICommand
    {
        #region Constructors

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager.RequerySuggested lets WPF re-check CanExecute after
            // input and focus changes, instead of the command raising the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion

        #region Members

        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        #endregion
    }
}
