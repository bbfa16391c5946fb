using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using prileren.Core.Models;
using prileren.UI.ViewModels;

namespace prileren.UI.Windows
{
    /// <summary>
    /// Окно пакетного экспорта моделей (RVT / NWC / IFC) по профилям проектов
    /// </summary>
    public partial class ModelExportWindow : Window
    {
        private readonly BatchExportViewModel _viewModel;

        public ModelExportWindow(BatchExportViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // Set before the export can start. The view model calls it to let the window repaint
            // progress.
            _viewModel.UIUpdater = RefreshUI;
            DataContext = _viewModel;
        }

        // Прорисовка интерфейса (прогресса) во время экспорта в потоке окна
        private void RefreshUI()
        {
            if (this.Dispatcher != null)
            {
                // A synchronous Invoke of an empty action at Background priority returns only
                // after the queued render and input work has run. This redraws the window while
                // export holds the window's thread.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close cannot be cancelled from here, because e is not passed on.
            _viewModel.OnWindowClosing();
        }

        // --- Список моделей: выделение, клик в пустое место, перетаскивание файлов ---

        private void OnModelsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the grid's own SelectedItems list, not a copy.
            _viewModel.SetSelectedModels(ModelsGrid.SelectedItems);
        }

        private void OnModelsPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is DependencyObject clicked)) return;
            // Clicks on a row or a scrollbar keep the selection. A click anywhere else in the grid
            // clears it in both the grid and the view model.
            if (FindParent<DataGridRow>(clicked) != null || FindParent<ScrollBar>(clicked) != null) return;

            ModelsGrid.UnselectAll();
            _viewModel.ClearSelection();
        }

        private void OnModelsDragOver(object sender, DragEventArgs e)
        {
            // Only file drops are accepted. Handled stops the grid's default drag handling.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void OnModelsDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                _viewModel.AddDroppedFiles(files);
            }
        }

        // --- Переименование проекта ---

        private void OnRenameProjectClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedProject != null)
            {
                // Renaming ends in EndRename through focus loss, Enter or Escape.
                _viewModel.SelectedProject.IsRenaming = true;
            }
        }

        private void OnRenameBoxVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox box && box.IsVisible)
            {
                // Focus is deferred to Input priority so the box is laid out and focusable when it
                // becomes visible.
                box.Dispatcher.BeginInvoke(new Action(() => { box.Focus(); box.SelectAll(); }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private void OnRenameBoxLostFocus(object sender, RoutedEventArgs e)
        {
            EndRename(sender);
        }

        private void OnRenameBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                // Escape ends renaming the same way as Enter and does not restore the previous
                // name.
                EndRename(sender);
                e.Handled = true;
            }
        }

        private static void EndRename(object sender)
        {
            if (sender is FrameworkElement element && element.DataContext is ProjectProfile project)
            {
                project.IsRenaming = false;
            }
        }

        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var current = child;
            while (current != null && !(current is T))
            {
                // Content elements such as Run have no visual parent, so the logical tree is used
                // for them.
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return current as T;
        }
    }
}
