/*
 * Hosts a CopyViewsViewModel built from the Revit UIApplication, handing it delegates to close the
 * window and to push pending UI updates through, and has it save its configuration on closing. The
 * other handlers drive a checkbox on each group header of the list from the IsSelected flags of
 * that group's SheetItem entries. A header subscribes one handler to its items when it loads and
 * writes its own state to all of them when clicked. Any item change recomputes checked, unchecked
 * or mixed, and unloading unsubscribes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using prileren.UI.Features.BrowserManager.ViewModels;
using Autodesk.Revit.UI;

namespace prileren.UI.Features.BrowserManager.Windows
{
    public partial class CopyViewsWindow : Window
    {
        /// <summary>
        /// Remembers which handler was attached for each header checkbox so the exact delegate can
        /// be removed on unload.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<CheckBox, System.ComponentModel.PropertyChangedEventHandler> _groupHandlers = new System.Collections.Generic.Dictionary<CheckBox, System.ComponentModel.PropertyChangedEventHandler>();

        public CopyViewsWindow(UIApplication app)
        {
            InitializeComponent();
            var viewModel = new CopyViewsViewModel(app);
            // Delegates let the view model close the window and refresh the display without
            // knowing the window type.
            viewModel.RequestClose = this.Close;
            viewModel.UIUpdater = RefreshUI;
            this.DataContext = viewModel;
        }

        private void RefreshUI()
        {
            if (this.Dispatcher != null)
            {
                // An empty action invoked synchronously at Background priority returns only after
                // all queued work of higher priority, including binding, layout and render, has
                // run.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { })); 
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DataContext is CopyViewsViewModel vm)
            {
                vm.SaveConfig();
            }
        }

        private void OnGroupCheckBoxLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is CollectionViewGroup group)
            {
                System.ComponentModel.PropertyChangedEventHandler handler = (s, args) =>
                {
                    if (args.PropertyName == "IsSelected")
                    {
                        // Queued rather than run inline, so a header click that changes many items
                        // recounts after its loop finishes, seeing the final selection.
                        checkBox.Dispatcher.InvokeAsync(() => UpdateGroupCheckBoxState(checkBox, group));
                    }
                };
                // A repeated Loaded for the same checkbox replaces the stored entry rather than
                // throwing.
                _groupHandlers[checkBox] = handler;
                foreach (var item in group.Items.OfType<System.ComponentModel.INotifyPropertyChanged>())
                {
                    item.PropertyChanged += handler;
                }
                // Initial state comes from the items as they are now; the handler fires only on
                // later changes.
                UpdateGroupCheckBoxState(checkBox, group);
            }
        }

        private void OnGroupCheckBoxUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                // Requires both a recorded handler and a group DataContext; items are detached as
                // the group currently lists them.
                if (checkBox.DataContext is CollectionViewGroup group && _groupHandlers.TryGetValue(checkBox, out var handler))
                {
                    foreach (var item in group.Items.OfType<System.ComponentModel.INotifyPropertyChanged>())
                    {
                        item.PropertyChanged -= handler;
                    }
                    _groupHandlers.Remove(checkBox);
                }
            }
        }

        private void OnGroupCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is CollectionViewGroup group)
            {
                // IsChecked == true maps the mixed (null) state to false, so such a click clears
                // the whole group.
                bool isChecked = checkBox.IsChecked == true;
                foreach (var item in group.Items.OfType<Models.SheetItem>())
                {
                    item.IsSelected = isChecked;
                }
            }
        }

        private void UpdateGroupCheckBoxState(CheckBox checkBox, CollectionViewGroup group)
        {
            // Leaves an empty group's checkbox untouched; the flags below would otherwise report
            // it as fully selected.
            if (group.Items.Count == 0)
            {
                return;
            }
            bool allSelected = true;
            bool noneSelected = true;
            // Non-SheetItem entries are skipped. Example: items with selections true, false, true
            // clear both flags and give the mixed state null.
            foreach (var item in group.Items.OfType<Models.SheetItem>())
            {
                if (item.IsSelected)
                {
                    noneSelected = false;
                }
                else
                {
                    allSelected = false;
                }
            }
            // Unhooking the click handler while IsChecked is set keeps the computed state from
            // being pushed back to the items.
            checkBox.Click -= OnGroupCheckBoxClick;
            if (allSelected)
            {
                checkBox.IsChecked = true;
            }
            else if (noneSelected)
            {
                checkBox.IsChecked = false;
            }
            else
            {
                checkBox.IsChecked = null;
            }
            checkBox.Click += OnGroupCheckBoxClick;
        }
    }
}
