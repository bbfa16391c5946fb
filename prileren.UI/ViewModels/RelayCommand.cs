using System;
using System.Windows.Input;

namespace prileren.UI.ViewModels
{
    /// <summary>
    /// Команда без параметра для привязки кнопок к методам ViewModel
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// With no predicate the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        /// <summary>
        /// The parameter is ignored.
        /// </summary>
        public void Execute(object parameter) => _execute();

        /// <summary>
        /// Bound controls re-check CanExecute only when this is called, so call it whenever the
        /// state the predicate reads changes.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Команда с параметром (CommandParameter) типа T
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        public void Execute(object parameter) => _execute(Cast(parameter));

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// A null or mistyped parameter becomes default(T) instead of throwing, so with T as int a
        /// missing CommandParameter arrives as 0.
        /// </summary>
        private static T Cast(object parameter) => parameter is T value ? value : default(T);
    }

    /// <summary>
    /// Принудительное обновление интерфейса во время долгой операции (полоса прогресса)
    /// </summary>
    public delegate void UiUpdateDelegate();
}
