using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using prileren.UI.Features.ModelCleanup.ViewModels;

namespace prileren.UI.Features.ModelCleanup.Windows;

public partial class ModelCleanupWindow : Window
{
    /// <summary>
    /// One handler per group checkbox is kept so the same delegate can be unsubscribed on unload.
    /// </summary>
    private readonly Dictionary<CheckBox, PropertyChangedEventHandler> _groupHandlers
        = new Dictionary<CheckBox, PropertyChangedEventHandler>();

    public ModelCleanupWindow(ModelCleanupViewModel viewModel)
    {
        InitializeComponent();

        DataContext = viewModel;

        viewModel.RequestClose += () =>
        {
            Close();
        };
    }

    /// <summary>
    /// Links a group header checkbox to its items: it tracks their IsSelected changes and shows
    /// checked, unchecked or indeterminate.
    /// </summary>
    private void OnGroupCheckBoxLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox
            && checkBox.DataContext is CollectionViewGroup group)
        {
            // Повторная загрузка без выгрузки: сначала снимаем прежний обработчик
            OnGroupCheckBoxUnloaded(sender, e);

            // 1. Одиночный обработчик — НЕ теряется между пересозданиями
            PropertyChangedEventHandler handler = (s, args) =>
            {
                if (args.PropertyName == nameof(CleanupItemViewModel.IsSelected))
                {
                    // InvokeAsync не блокирует поток и выжидает, пока Dispatcher свободен
                    checkBox.Dispatcher.InvokeAsync(UpdateCheckBoxState);
                }
            };

            _groupHandlers[checkBox] = handler;

            // 2. Подписываемся на все текущие элементы группы
            foreach (var item in group.Items.OfType<INotifyPropertyChanged>())
            {
                item.PropertyChanged += handler;
            }

            // 3. Начальное состояние
            UpdateCheckBoxState();
        }

        return;

        // --- Локальная функция обновления внешнего вида чекбокса ---
        void UpdateCheckBoxState()
        {
            // An empty group keeps whatever state the checkbox already has.
            if (group.Items.Count == 0)
            {
                return;
            }

            var allSelected = true;
            var allUnselected = true;

            // Locked and used items are counted too. A group containing any unselectable item
            // therefore shows indeterminate after "select all", never fully checked.
            foreach (var item in group.Items.OfType<CleanupItemViewModel>())
            {
                if (item.IsSelected)
                {
                    allUnselected = false;
                }
                else
                {
                    allSelected = false;
                }
            }

            // На время программного обновления отключаем обработчик клика,
            // чтобы WPF не считал его кликом пользователя и не переключал состояние обратно.
            checkBox.Click -= OnGroupCheckBoxClick;

            if (allSelected)
            {
                checkBox.IsChecked = true;
            }
            else if (allUnselected)
            {
                checkBox.IsChecked = false;
            }
            else
            {
                checkBox.IsChecked = null; // Стадия Indeterminate (пунктир)
            }

            checkBox.Click += OnGroupCheckBoxClick;
        }
    }

    private void OnGroupCheckBoxUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox
            && checkBox.DataContext is CollectionViewGroup group
            && _groupHandlers.TryGetValue(checkBox, out var handler))
        {
            // Отписываемся от элементов группы
            foreach (var item in group.Items.OfType<INotifyPropertyChanged>())
            {
                // This only works while DataContext is still the same group it was subscribed
                // through.
                item.PropertyChanged -= handler;
            }

            // Очищаем память
            _groupHandlers.Remove(checkBox);
        }
    }

    private void OnGroupCheckBoxClick(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox
            && checkBox.DataContext is CollectionViewGroup group)
        {
            var isChecked = checkBox.IsChecked == true; // true -> выбрать все, false/null -> снять все

            foreach (var item in group.Items.OfType<CleanupItemViewModel>())
            {
                if (item.CanSelect) // Не трогаем элементы, используемые в семействах
                {
                    item.IsSelected = isChecked;
                }
            }
        }
    }
}
