using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Revit.Services;
using prileren.UI.Features.ModelCleanup.ViewModels;
using prileren.UI.Features.ModelCleanup.Windows;
using System;
using System.Linq;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ModelCleanupCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var doc = commandData.Application.ActiveUIDocument.Document;
        if (doc.IsFamilyDocument)
        {
            TaskDialog.Show("Ошибка", "Инструмент очистки предназначен только для проектов.");
            return Result.Cancelled;
        }

        try
        {
            var service = new ModelCleanupService(doc);
            var vm = new ModelCleanupViewModel();
            
            var f = service.GetLoadableFamilies();
            var t = service.GetTemplatesAndFilters();
            var s = service.GetStylesAndMaterials();
            var l = service.GetLinksAndImports();

            vm.InitializeAllData(f, t, s, l);

            var window = new ModelCleanupWindow(vm);
            window.ShowDialog();

            if (!vm.IsProceed) return Result.Cancelled;

            var toDelete = vm.Items.Where(i => i.IsSelected).ToList();
            if (toDelete.Any())
            {
                var report = service.DeleteElements(toDelete);
                var reportWindow = new CleanupReportWindow(report);
                reportWindow.ShowDialog();
            }

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            message = ex.Message;
            return Result.Failed;
        }
    }
}
