using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using prileren.Core.RevitServer.Models;
using prileren.UI.ViewModels;

namespace prileren.UI.Windows
{
    public partial class RevitServerBrowserWindow : Window
    {
        /// <summary>
        /// Filled only by OnSelect. Read it after ShowDialog returns true.
        /// </summary>
        public List<RsNode> SelectedModels { get; private set; } = new List<RsNode>();
        
        // Для сохранения якоря выделения (Shift + Click)
        private RsNode _lastSelectedNode;

        public RevitServerBrowserWindow(string revitVersion)
        {
            InitializeComponent();
            // The view model reads RSN.ini synchronously while the window is being built.
            DataContext = new RevitServerBrowserViewModel(revitVersion);
        }

        // Ленивая (Lazy) загрузка подпапок
        private void OnExpanded(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem item && item.DataContext is RsNode node)
            {
                if (DataContext is RevitServerBrowserViewModel vm)
                {
                    // LoadChildren runs a blocking HTTP request on the UI thread. Expanding again
                    // after a success does nothing.
                    vm.LoadChildren(node);
                }
            }
        }
        
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Мы обрабатываем выделение на клике (PreviewMouseLeftButtonDown), 
            // так как это стабильнее для WPF TreeView при использовании чекбоксов
        }

        // Логика множественного выделения чекбоксов: ctrl, shift, one click
        private void OnItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler is attached to every TreeViewItem, so ancestors of the clicked item
            // receive the tunnelling event too.
            if (sender is not TreeViewItem item) return;

            // Определяем, куда именно кликнули
            if (e.OriginalSource is not DependencyObject clickedObject) return;

            // Мы инвертируем галку ТОЛЬКО если кликнули по самому содержимому элемента (тексту, иконке),
            // а не по раскрывашке (треугольник/плюс) и не по разделителям линий дерева.
            var clickedTreeItem = FindVisualParent<TreeViewItem>(clickedObject);
            // Only the innermost item under the mouse handles the click. Without this check, each
            // ancestor would also act on it.
            if (item != clickedTreeItem) return; // Клик был по потомку, не обрабатываем родителя

            // Проверяем, не кликнули ли по кнопке Expand (плюсу) — 
            // в этом случае пусть сработает стандартная логика TreeView
            var toggle = FindVisualParent<System.Windows.Controls.Primitives.ToggleButton>(clickedObject);
            if (toggle != null) return;

            if (item.DataContext is RsNode node)
            {
                // Обрабатываем ТОЛЬКО моделодержатели (файлы .rvt). 
                // Папки и прочие узлы должны молча игнорировать клик мышкой
                if (node.Type != RsNodeType.Model) return;

                // Modifier keys are read at the moment of the click.
                bool isCtrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
                bool isShift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

                // 1. SHIFT + CLICK (Выделить диапазон)
                if (isShift && _lastSelectedNode != null)
                {
                    if (!isCtrl)
                    {
                        // Shift alone replaces all checks with the range. Ctrl+Shift adds the
                        // range to the existing checks.
                        ClearAllChecks();
                    }
                    
                    // The anchor does not move, so later Shift clicks extend from the same node.
                    SelectRange(_lastSelectedNode, node);
                }
                // 2. CTRL + CLICK (Добавить/снять по очереди)
                else if (isCtrl)
                {
                    node.IsChecked = !node.IsChecked;
                    _lastSelectedNode = node; // Якорь перемещается
                }
                // 3. ONE CLICK (Просто клик: переключает галочку текущей модели)
                else
                {
                    // e.Handled не выставляется, поэтому TreeView штатно выделяет эту строчку (IsSelected)

                    node.IsChecked = !node.IsChecked;
                    _lastSelectedNode = node;
                }
            }
        }


        // Рекурсивный выбор/снятие всех чекбоксов в диапазоне (для Shift)
        private void SelectRange(RsNode startNode, RsNode endNode)
        {
            if (DataContext is not RevitServerBrowserViewModel vm) return;

            // 1. Плоский список всех ВИДИМЫХ узлов в текущем порядке дерева
            List<RsNode> visibleNodes = new List<RsNode>();
            foreach (var root in vm.Roots)
            {
                GetVisibleNodesRecursive(root, visibleNodes);
            }

            // 2. Индексы для диапазона
            int startIndex = visibleNodes.IndexOf(startNode);
            int endIndex = visibleNodes.IndexOf(endNode);

            // If either end is no longer visible (collapsed or reloaded parent), nothing changes.
            if (startIndex == -1 || endIndex == -1) return;

            // Example: anchor at index 7, click at index 3: nodes 3..7 inclusive are covered.
            int min = Math.Min(startIndex, endIndex);
            int max = Math.Max(startIndex, endIndex);

            for (int i = min; i <= max; i++)
            {
                // Обрабатываем галками ТОЛЬКО имена моделей (.rvt)
                if (visibleNodes[i].Type == RsNodeType.Model)
                {
                    // A range only checks models and never unchecks them.
                    visibleNodes[i].IsChecked = true;
                }
            }
        }

        private void GetVisibleNodesRecursive(RsNode node, List<RsNode> visibleNodes)
        {
            visibleNodes.Add(node);
            if (node.IsExpanded)
            {
                foreach (var child in node.Children)
                {
                    GetVisibleNodesRecursive(child, visibleNodes);
                }
            }
        }

        // Полный сброс галочек у всего дерева моделей
        private void ClearAllChecks()
        {
            if (DataContext is RevitServerBrowserViewModel vm)
            {
                foreach (var root in vm.Roots)
                {
                    SetCheckStateRecursive(root, false);
                }
            }
        }

        /// <summary>
        /// Recurses into collapsed nodes too, so hidden models are also unchecked.
        /// </summary>
        private void SetCheckStateRecursive(RsNode node, bool state)
        {
            if (node.Type == RsNodeType.Model)
            {
                node.IsChecked = state;
            }
            foreach (var child in node.Children)
            {
                SetCheckStateRecursive(child, state);
            }
        }

        private void FindCheckedModels(RsNode node, List<RsNode> list)
        {
            // Walks the whole tree, collapsed folders included. The result is in tree order.
            if (node.Type == RsNodeType.Model && node.IsChecked)
            {
                list.Add(node);
            }
            foreach (var child in node.Children)
            {
                FindCheckedModels(child, list);
            }
        }

        private void OnSelect(object sender, RoutedEventArgs e)
        {
            // Cleared first, so pressing Select again does not duplicate entries.
            SelectedModels.Clear();
            if (DataContext is RevitServerBrowserViewModel vm)
            {
                foreach (var root in vm.Roots)
                {
                    FindCheckedModels(root, SelectedModels);
                }
            }

            // With nothing checked, the window stays open and DialogResult is not set.
            if (!SelectedModels.Any())
            {
                MessageBox.Show("Пожалуйста, отметьте галочкой хотя бы одну модель (.rvt).", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // Управление отображением CaptionBar (Кастомная шапка) и кнопками в ней
        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnMaximizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void OnCaptionCloseClick(object sender, RoutedEventArgs e)
        {
            // False, so the caller sees the same result as with Cancel.
            DialogResult = false;
            Close();
        }
    }
}
