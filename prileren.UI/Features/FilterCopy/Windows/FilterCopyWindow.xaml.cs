/*
 * Code-behind for the copy window. The constructor sets the given view model as DataContext and
 * closes the window when that model raises RequestClose. The search box filters the default
 * collection view of Items by a case-insensitive substring of Name. Group header checkboxes push
 * their state onto the enabled items of their group.
 */
using System.ComponentModel;
using System.Windows;
using prileren.UI.Features.FilterCopy.ViewModels;
using System.Windows.Data;
using System.Windows.Controls;        // Для CheckBox и TextBox
using System.Windows.Controls.Primitives; // Для ToggleButton

namespace prileren.UI.Features.FilterCopy.Windows
{
    public partial class FilterCopyWindow : Window
    {
        public FilterCopyWindow(FilterCopyViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
            viewModel.RequestClose += () => this.Close();
        }

        // Поиск по имени
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trimming and lower-casing make an input such as " Wall " match the name "WALL".
            string searchText = SearchBox.Text.ToLower().Trim();
            var vm = this.DataContext as FilterCopyViewModel;

            if (vm?.Items != null)
            {
                // Фильтруем коллекцию во VIEW
                ICollectionView view = CollectionViewSource.GetDefaultView(vm.Items);
                // Blank input removes the filter, so every item shows again.
                if (string.IsNullOrWhiteSpace(searchText))
                    view.Filter = null;
                else
                    view.Filter = item => item is CopyItemViewModel viewModel &&
                                          (viewModel.Name?.ToLower().Contains(searchText) ?? false);
            }
        }

        // Обработчик кликов на CheckBox заголовков групп
        private void OnGroupCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // The handler relies on each header checkbox's Tag holding its CollectionViewGroup;
            // any other Tag is ignored.
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                // Получаем группу из Tag
                var group = checkBox.Tag as CollectionViewGroup;
                if (group != null)
                {
                    // An indeterminate (null) state counts as unchecked, so every enabled item is
                    // deselected.
                    bool isChecked = checkBox.IsChecked == true;

                    // Проход по элементам группы через открытое свойство WPF:
                    // Items (ReadOnlyObservableCollection)
                    foreach (object item in group.Items)
                    {
                        if (item is CopyItemViewModel viewModel)
                        {
                            // Disabled items keep their current selection.
                            if (viewModel.IsEnabled)
                            {
                                // Each assignment goes through the IsSelected setter, so the
                                // selection callback fires once per item that changes.
                                viewModel.IsSelected = isChecked;
                            }
                        }
                    }
                }
            }
        }
    }
}
