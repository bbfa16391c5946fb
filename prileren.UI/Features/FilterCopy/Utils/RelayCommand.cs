using System;
using System.Windows.Input;

namespace prileren.UI.Features.FilterCopy.Utils
{
    /// <summary>
    /// The command parameter is ignored by both CanExecute and Execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Поля
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        #endregion

        #region Конструкторы
        /// <summary>
        /// Инициализирует новый экземпляр класса RelayCommand.
        /// </summary>
        /// <param name="execute">Действие для выполнения</param>
        /// <param name="canExecute">Условие для выполнения (может быть null)</param>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            // Rejecting null here lets Execute call the action without a check.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }
        #endregion

        #region Реализация ICommand
        /// <summary>
        /// Проверяет, может ли команда выполниться
        /// </summary>
        /// <param name="parameter">Параметр команды (не используется)</param>
        /// <returns>True если команда может выполниться</returns>
        public bool CanExecute(object parameter)
        {
            // A null condition means the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// Выполняет действие команды
        /// </summary>
        /// <param name="parameter">Параметр команды (не используется)</param>
        public void Execute(object parameter)
        {
            _execute();
        }

        /// <summary>
        /// Событие, вызываемое при изменении возможности выполнения команды
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Вызывает событие CanExecuteChanged, чтобы обновить состояние кнопки
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // The event is raised only here, so bound controls re-check CanExecute only when the
            // owner calls this after the condition changes. With no subscribers, nothing happens.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
