/*
 * Shows a finished sheet export's summary in a dialog: the constructor builds the XAML controls,
 * then fills in counts, duration and status from the summary. Any warnings turn the status amber
 * with their count and reveal a section listing them, separated by dashed lines; otherwise the
 * status is green and that section collapses.
 */
namespace prileren.UI.Features.SheetExport.Windows;

using System;
using System.Linq;
using System.Windows;
using prileren.Core.Features.SheetExport.Models;

public partial class SheetExportReportWindow : Window
{
    public SheetExportReportWindow(SheetExportSummary summary)
    {
        // This must run first, because DisplayResults writes to the controls it creates.
        InitializeComponent();
        DisplayResults(summary);
    }

    private void DisplayResults(SheetExportSummary summary)
    {
        // A null summary leaves every control at its XAML default.
        if (summary == null) return;

        TxtTotalSheets.Text = summary.TotalSheets.ToString();
        TxtPdfCount.Text = summary.PdfExported.ToString();
        TxtDwgCount.Text = summary.DwgExported.ToString();
        // The hh format drops whole days, so 25h03m shows as 01:03:00.
        TxtDuration.Text = summary.Duration.ToString(@"hh\:mm\:ss");

        if (summary.Warnings != null && summary.Warnings.Any())
        {
            TxtStatus.Text = $"Предупр. ({summary.Warnings.Count})";
            TxtStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(217, 119, 6));

            WarningSection.Visibility = Visibility.Visible;
            TxtWarnings.Text = string.Join(
                Environment.NewLine + "--------------------" + Environment.NewLine,
                summary.Warnings);
        }
        else
        {
            TxtStatus.Text = "Успешно";
            TxtStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(16, 185, 129));
            WarningSection.Visibility = Visibility.Collapsed;
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        // Setting this makes ShowDialog return true, which tells this button apart from the
        // caption close, where ShowDialog returns false.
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
