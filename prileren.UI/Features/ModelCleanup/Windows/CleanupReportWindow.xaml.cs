/*
 * Shows the result of a cleanup run as the deleted count out of the selected total. When the
 * report has any errors, it also turns the status red, shows the error section and lists the
 * errors separated by blank lines. The buttons open the log file or close the window.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using prileren.UI.Features.ModelCleanup.ViewModels;

namespace prileren.UI.Features.ModelCleanup.Windows;

public partial class CleanupReportWindow : Window
{
    private readonly string _logPath;

    public CleanupReportWindow(CleanupReport report)
    {
        InitializeComponent();
        _logPath = report.LogFilePath;

        TxtDeleted.Text = $"{report.DeletedCount} из {report.TotalSelected}";

        if (report.Errors != null && report.Errors.Any())
        {
            TxtStatus.Text = "С ошибками";
            TxtStatus.Foreground = new SolidColorBrush(Color.FromRgb(231, 76, 60)); // Красный
            ErrorSection.Visibility = Visibility.Visible;
            TxtErrors.Text = string.Join("\n\n", report.Errors);
        }
    }

    private void OnOpenLogClick(object sender, RoutedEventArgs e)
    {
        // UseShellExecute makes the system open the log path with whatever program is associated
        // with its file type, instead of starting it as an executable.
        Process.Start(new ProcessStartInfo(_logPath)
        {
            UseShellExecute = true
        });
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
