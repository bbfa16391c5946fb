using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using prileren.Core.Features.SheetExport.Services;
using prileren.UI.Features.SheetExport.ViewModels;

namespace prileren.UI.Windows
{
    /// <summary>
    /// Code-behind для окна SheetExport
    /// Окно содержит только UI компоненты - вся бизнес-логика находится в ViewModels
    /// </summary>
    public partial class SheetExportWindow : Window
    {
        public SheetExportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Обработчик загрузки окна
        /// Сбрасывает выбранный набор листов и запускает фоновую детекцию форматов бумаги
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is SheetExportViewModel vm)
            {
                // Сбрасываем выбранный набор листов
                vm.SelectedSet = null;
                // Runs after the reset, so detection starts with no set selected.
                vm.StartBackgroundFormatDetection();
            }
        }

        /// <summary>
        /// Обработчик переключения вкладок наборов листов
        /// Обновляет SelectedSet в ViewModel при клике на RadioButton вкладки
        /// </summary>
        private void OnTabSelected(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton rb && rb.DataContext is SheetSetViewModel set)
            {
                if (DataContext is SheetExportViewModel vm)
                {
                    // Only the set bound to the clicked tab is applied. Other senders are ignored.
                    vm.SelectedSet = set;
                }
            }
        }

        /// <summary>
        /// Обработчик закрытия окна
        /// Отменяет все фоновые задачи и освобождает ресурсы
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DataContext is SheetExportViewModel vm)
            {
                // The view model is told before base.OnClosing. The close is not cancelled here.
                vm.OnWindowClosing();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Горячая клавиша Escape для выхода из выбранного набора листов или закрытия окна
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The first Escape leaves the open set. The next one closes the window.
                if (DataContext is SheetExportViewModel vm)
                {
                    if (vm.SelectedSet != null)
                    {
                        vm.SelectedSet = null;
                    }
                    else
                    {
                        this.Close();
                    }
                }
                // Handled even without a view model, so Escape goes no further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Обработчик открытия окна настроек принтера
        /// </summary>
        private void OnSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is SheetExportViewModel vm)
            {
                vm.OpenPrinterSettings(this);
            }
        }

        /// <summary>
        /// Применяет новое состояние галочки ко всем выделенным листам в ListBox,
        /// если нажатый лист входит в множественное выделение.
        /// </summary>
        private void OnSheetCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox checkBox)) return;
            if (!(checkBox.DataContext is SheetItemViewModel clickedItem)) return;

            // By the time Click fires, the box has already toggled, so IsEnabled holds the new
            // state.
            bool newValue = clickedItem.IsEnabled;
            var listBox = this.FindParent<ListBox>(checkBox);
            if (listBox == null) return;
            var selected = listBox.SelectedItems.Cast<SheetItemViewModel>().ToList();
            // With one item or none selected, or a click outside the selection, only the clicked
            // sheet changes.
            if (selected.Count > 1 && selected.Contains(clickedItem))
            {
                foreach (var item in selected)
                {
                    if (item != clickedItem) item.IsEnabled = newValue;
                }
            }
        }
    }
}
