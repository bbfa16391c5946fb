/*
 * Wraps a delegate as an ICommand that can always run and passes the command parameter straight to
 * the delegate.
 */
using System;
using System.Windows.Input;

namespace prileren.UI.Features.BrowserManager.Utils
{
    /// <summary>
    /// Команда для кнопок менеджера браузера (параметр команды передаётся в действие).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            // A null delegate is rejected up front, so Execute cannot fail on it later.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);

        /// <summary>
        /// The event ignores subscribers, so command-bound buttons are never asked to re-query
        /// their enabled state.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
    }
}
