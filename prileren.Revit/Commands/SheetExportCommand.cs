/*
 * Opens the sheet export window modally for the active document, with a file logger writing to the
 * sheet export log path and the view model set as the window's data context.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Core;
using prileren.Core.Services;
using prileren.Revit.Services;
using System.Diagnostics;
using System.Windows.Interop;

using prileren.UI.Features.SheetExport.ViewModels;
using prileren.UI.Windows;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public class SheetExportCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData data, ref string message, ElementSet elements)
    {
        UIDocument uidoc = data.Application.ActiveUIDocument;
        // With no active document there is nothing to export, so the command ends without showing
        // anything.
        if (uidoc == null) return Result.Cancelled;

        var logger = new FileBatchExportLogger(AppPaths.SheetExportLog);
        var viewModel = new SheetExportViewModel(uidoc, logger);
        
        var window = new SheetExportWindow();
        window.DataContext = viewModel;
        
        // Запускаем окно, привязанное к Revit
        var helper = new WindowInteropHelper(window);
        // The Process object is disposed right after its main window handle is read.
        using (var revit = Process.GetCurrentProcess()) helper.Owner = revit.MainWindowHandle;
        window.ShowDialog();

        return Result.Succeeded;
    }
}
