/*
 * Runs a printer-settings dialog that shows whether the chosen printer is connected and undoes the
 * view model's edits unless the user saves. The constructor does not set DataContext, so the
 * caller must assign it before the window loads. On Loaded, CaptureSnapshot records the view
 * model's property values. OnClosing writes those values back whenever DialogResult is not true.
 * Only OnSave sets DialogResult to true, so closing through the caption button or the system close
 * restores the snapshot.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Reflection;
using prileren.Core.Features.SheetExport.Services;

namespace prileren.UI.Windows
{
    public partial class PrinterSettingsWindow : Window
    {
        /// <summary>
        /// Maps each property name to its value at load time. It stays null if DataContext was null
        /// on Loaded, and then OnClosing restores nothing.
        /// </summary>
        private Dictionary<string, object> _snapshot;
        private PdfExportService _pdfService;

        public PrinterSettingsWindow(PdfExportService pdfService)
        {
            InitializeComponent();
            _pdfService = pdfService;
            
            // The snapshot waits for Loaded so that a DataContext assigned after construction is
            // still captured.
            this.Loaded += (s, e) => CaptureSnapshot();
        }

        private void OnPrinterChanged(object sender, SelectionChangedEventArgs e)
        {
            var printerName = PrinterCombo.SelectedItem as string;
            if (string.IsNullOrEmpty(printerName))
            {
                SetStatus("Выберите принтер", "#94A3B8", "#F8FAFC", "#E2E8F0"); // Slate 400, 50, 200
                return;
            }
            
            // The Revit PDF printer is shown as connected without calling TestPrinter.
            if (printerName == PdfExportService.RevitPdfPrinter)
            {
                SetStatus("Подключен", "#10B981", "#F0FDF4", "#DCFCE7"); // Green
                return;
            }
            
            // Any other printer is tested again on every selection change, and IsAvailable picks
            // the green or red status.
            var status = _pdfService.TestPrinter(printerName);
            if (status.IsAvailable)
            {
                SetStatus("Подключен", "#10B981", "#F0FDF4", "#DCFCE7"); // Green
            }
            else
            {
                SetStatus("Не подключен", "#EF4444", "#FEF2F2", "#FECACA"); // Red
            }
        }
        
        private void SetStatus(string text, string dotColor, string bgColor, string borderColor)
        {
            StatusText.Text = text;
            // BrushConverter parses a hex string such as "#10B981" into a solid brush.
            StatusDot.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom(dotColor);
            StatusBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(bgColor);
            StatusBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(borderColor);
            
            // Обновляем цвет текста в зависимости от доступности (для красного статуса лучше красный текст)
            if (text == "Не подключен") StatusText.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#EF4444");
            else StatusText.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#475569");
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            // DialogResult must be true before Close so that OnClosing skips the rollback.
            DialogResult = true;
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
                // Indexers are skipped because GetValue is called without index arguments.
                // Properties that cannot be both read and written are skipped because they could
                // not be restored.
                if (prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    _snapshot[prop.Name] = prop.GetValue(DataContext);
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult != true && _snapshot != null && DataContext != null)
            {
                foreach (var item in _snapshot)
                {
                    // Properties are looked up again on the current DataContext type, so a
                    // snapshot name that no longer resolves to a writable property is skipped.
                    var prop = DataContext.GetType().GetProperty(item.Key);
                    if (prop != null && prop.CanWrite)
                    {
                        prop.SetValue(DataContext, item.Value);
                    }
                }
            }
            // Calling the base method still raises the Closing event for other handlers after the
            // restore.
            base.OnClosing(e);
        }
    }
}
