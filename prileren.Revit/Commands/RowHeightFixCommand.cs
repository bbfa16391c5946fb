/*
 * Resolves which schedule to fix, either the active schedule view or one the user picks on the
 * active sheet, and passes it with the document to the row-height service. Any other active view,
 * or a picked element that is not a schedule instance, ends with an error dialog and a Cancelled
 * result.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using prileren.Revit.Services;
using prileren.Revit.Utils;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public class RowHeightFixCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiDoc = commandData.Application.ActiveUIDocument;
        var doc = uiDoc.Document;
        ViewSchedule schedule = null!;

        try
        {
            if (doc.ActiveView is ViewSchedule vs)
            {
                schedule = vs;
            }
            else if (doc.ActiveView is ViewSheet)
            {
                // Picking is restricted by ScheduleSelectionFilter; pressing Esc throws
                // OperationCanceledException, which the catch at the end turns into Cancelled.
                var reference = uiDoc.Selection.PickObject(ObjectType.Element, new ScheduleSelectionFilter(), "Выберите спецификацию для фиксации строк (8мм)");
                if (reference == null) return Result.Cancelled;
                var sheetInst = doc.GetElement(reference) as ScheduleSheetInstance;
                if (sheetInst != null)
                {
                    // The sheet instance only places the schedule on the sheet; its ScheduleId
                    // leads to the schedule view itself.
                    schedule = doc.GetElement(sheetInst.ScheduleId) as ViewSchedule;
                }
            }
            else
            {
                TaskDialog.Show("Ошибка", "Откройте саму спецификацию или перейдите на Лист и выберите её.");
                return Result.Cancelled;
            }

            if (schedule == null)
            {
                TaskDialog.Show("Ошибка", "Не удалось определить спецификацию для обработки.");
                return Result.Cancelled;
            }

            var service = new RowHeightService();
            service.FixScheduleRowHeight(doc, schedule);

            return Result.Succeeded;
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return Result.Cancelled; }
        catch (Exception ex) { message = ex.Message; return Result.Failed; }
    }
}
