/*
 * Opens a modal fill pattern editor for a project document and, if the user confirms, creates a
 * new pattern from the chosen one with the entered name, scale, rotation, target and orientation.
 * FillPatternService supplies the existing patterns to the view model and later builds the new
 * pattern. The view model carries the user's choices back once the dialog has closed.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Revit.Services;
using prileren.UI.Features.FillPatternEditor.ViewModels;
using prileren.UI.Features.FillPatternEditor.Windows;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class FillPatternModifierCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIApplication uiapp = commandData.Application;
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Document doc = uidoc.Document;

        // Family documents are rejected before any service is built, and the command returns
        // Cancelled rather than Failed.
        if (doc.IsFamilyDocument)
        {
            TaskDialog.Show("Ошибка", "Редактор штриховок работает только в среде проекта.");
            return Result.Cancelled;
        }

        try
        {
            var service = new FillPatternService(doc);
            var viewModel = new FillPatternModifierViewModel();
            viewModel.Initialize(service.GetAllPatterns());

            var window = new FillPatternModifierWindow(viewModel);
            // ShowDialog blocks until the window closes, so the view model's values are read only
            // after the user has finished.
            window.ShowDialog();

            // When IsProceed is false the dialog was closed without confirming, so nothing is
            // created and Cancelled is returned.
            if (viewModel.IsProceed)
            {
                bool success = service.CreateModifiedPattern(
                    viewModel.SelectedPattern,
                    viewModel.NewPatternName,
                    viewModel.ScaleMultiplier,
                    viewModel.RotationAngle,
                    viewModel.SelectedTarget,
                    viewModel.SelectedOrientation);

                if (success)
                {
                    TaskDialog.Show("Готово", $"Штриховка '{viewModel.NewPatternName}' успешно создана в проекте!");
                    return Result.Succeeded;
                }
                else
                {
                    // The service reports failure only as false, so the message names a taken name
                    // as one likely cause rather than the actual one.
                    TaskDialog.Show("Ошибка", "Произошла ошибка при создании штриховки. Возможно, имя уже занято.");
                    return Result.Failed;
                }
            }

            return Result.Cancelled;
        }
        catch (Exception ex)
        {
            // The exception text goes back to Revit through message together with the Failed
            // result.
            message = ex.Message;
            return Result.Failed;
        }
    }
}
