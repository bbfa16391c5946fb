/*
 * Opens the batch model export window modally, wiring together a file logger, a Revit-backed
 * export service and a view model that also receives the running Revit version number. Any
 * exception is passed back to Revit through message with a Failed result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Revit.Services;
using prileren.UI.Windows;
using prileren.UI.ViewModels;
using System;
using System.Diagnostics;
using System.Windows.Interop;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public class ModelExportCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            var uiApp = commandData.Application;
            string version = uiApp.Application.VersionNumber;
            // The logger is created with null here, while the sheet export command passes it a log
            // path.
            var logger = new FileBatchExportLogger(null); 
            var service = new RevitBatchExportService(uiApp, logger);
            var viewModel = new BatchExportViewModel(service, version);
            var window = new ModelExportWindow(viewModel);
            
            // Привязываем окно к Revit для корректного поведения модальности
            var helper = new WindowInteropHelper(window);
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            
            window.ShowDialog();
            
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            message = ex.Message;
            return Result.Failed;
        }
    }
}
