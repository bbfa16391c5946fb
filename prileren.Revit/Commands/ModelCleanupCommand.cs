/*
 * Gathers four groups of candidate elements from a project and lets the user tick which ones to
 * remove in a modal window. It then deletes the ticked ones and shows a report. The service both
 * supplies the lists and performs the deletion, while the view model carries the user's choices
 * between those two steps.
 */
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
        // Family documents are turned away before any collection runs.
        if (doc.IsFamilyDocument)
        {
            TaskDialog.Show("Ошибка", "Инструмент очистки предназначен только для проектов.");
            return Result.Cancelled;
        }

        try
        {
            var service = new ModelCleanupService(doc);
            var vm = new ModelCleanupViewModel();
            
            var families = service.GetLoadableFamilies();
            var templates = service.GetTemplatesAndFilters();
            var styles = service.GetStylesAndMaterials();
            var links = service.GetLinksAndImports();

            vm.InitializeAllData(families, templates, styles, links);

            var window = new ModelCleanupWindow(vm);
            window.ShowDialog();

            // Closing the window without confirming leaves IsProceed false, so nothing is deleted.
            if (!vm.IsProceed) return Result.Cancelled;

            var toDelete = vm.Items.Where(i => i.IsSelected).ToList();
            // The report window appears only when at least one item was ticked.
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
