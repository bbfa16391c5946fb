namespace prileren.UI.Windows;

using System;
using System.Linq;
using System.Windows;
using prileren.Core.Models;

/// <summary>
/// Итоговый отчёт пакетного экспорта моделей
/// </summary>
public partial class ExportReportWindow : Window
{
    public ExportReportWindow(BatchExportSummary summary)
    {
        InitializeComponent();
        DisplayResults(summary);
    }

    private void DisplayResults(BatchExportSummary summary)
    {
        // A null summary leaves the texts as the XAML defines them.
        if (summary == null) return;

        TxtTotalModels.Text = summary.TotalModels.ToString();
        TxtRvtCount.Text = summary.RvtExported.ToString();
        TxtNwcCount.Text = summary.NwcExported.ToString();
        TxtIfcCount.Text = summary.IfcExported.ToString();
        // Shows hours, minutes and seconds, e.g. 0:05:07 as 00:05:07.
        TxtDuration.Text = summary.Duration.ToString(@"hh\:mm\:ss");

        // A null or empty error list counts as success.
        if (summary.Errors != null && summary.Errors.Any())
        {
            TxtStatus.Text = $"Ошибки ({summary.Errors.Count})";
            TxtStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(239, 68, 68));

            ErrorSection.Visibility = Visibility.Visible;
            // Entries are separated by a dashed line on its own line.
            TxtErrors.Text = string.Join(
                Environment.NewLine + "--------------------" + Environment.NewLine,
                summary.Errors);
        }
        else
        {
            TxtStatus.Text = "Успешно";
            TxtStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(16, 185, 129));
            ErrorSection.Visibility = Visibility.Collapsed;
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        // Only this button sets DialogResult. The caption close leaves it unset, so ShowDialog
        // returns false.
        this.DialogResult = true;
        this.Close();
    }

    private void OnMinimizeClick(object sender, RoutedEventArgs e)
    {
        this.WindowState = WindowState.Minimized;
    }

    private void OnCaptionCloseClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
