/*
 * Revit command that opens the sheet copying window as a modal dialog owned by Revit's main
 * window, and turns any exception during startup into an error dialog and a Failed result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.UI.Features.BrowserManager.Windows;
using System;
using System.Diagnostics;
using System.Windows.Interop;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public class CopySheetsCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            var window = new CopySheetsWindow(commandData.Application);

            // Привязываем к окну Revit
            var windowHwnd = Process.GetCurrentProcess().MainWindowHandle;
            // Without a main window handle the dialog is still shown, just with no owner.
            if (windowHwnd != IntPtr.Zero)
            {
                var helper = new WindowInteropHelper(window);
                // Setting the owner by handle ties the WPF window to Revit's window so it stays on
                // top of it.
                helper.Owner = windowHwnd;
            }

            // ShowDialog blocks until the window closes, so Succeeded is returned only afterwards.
            window.ShowDialog();

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            TaskDialog.Show("Ошибка", "Произошла ошибка при запуске инструмента:\n" + ex.Message);
            return Result.Failed;
        }
    }
}
