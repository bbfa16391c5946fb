using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace prileren.UI.Windows
{
    public partial class ScheduleSettingsWindow : Window
    {
        // Хранилище снимка начального состояния (Snapshot State) для отката при отмене (Cancel)
        // Данные захватываются автоматически при открытии окна, поэтому тип параметра object
        private Dictionary<string, object> _snapshot;

        /// <summary>
        /// The snapshot must come after DataContext is assigned, or CaptureSnapshot returns without
        /// one.
        /// </summary>
        public ScheduleSettingsWindow(object viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            // Захватываем начальные значения всех свойств с помощью рефлексии при открытии окна
            CaptureSnapshot();
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it. OnClosing then
            // sees true and keeps the edits.
            DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // Окно закроется через событие Closing, где мы откатим изменения, если DialogResult == false
            DialogResult = false;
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
            // Окно закроется через событие Closing, где мы откатим изменения, если DialogResult == false
            Close();
        }

        private void CaptureSnapshot()
        {
            if (DataContext == null) return;

            _snapshot = new Dictionary<string, object>();
            var props = DataContext.GetType().GetProperties();
            foreach (var prop in props)
            {
                // Only public, readable, writable, non-indexer properties are kept. Values are
                // stored by reference.
                if (prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    _snapshot[prop.Name] = prop.GetValue(DataContext);
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Rollback runs on Cancel, caption close or any close without Save.
            if (DialogResult != true && _snapshot != null && DataContext != null)
            {
                foreach (var item in _snapshot)
                {
                    var prop = DataContext.GetType().GetProperty(item.Key);
                    if (prop != null && prop.CanWrite)
                    {
                        // Restored through the setters, so change notifications fire again.
                        prop.SetValue(DataContext, item.Value);
                    }
                }
            }
            base.OnClosing(e);
        }
    }
}
