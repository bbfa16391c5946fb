/*
 * Opens one modeless room list window covering rooms, areas and spaces. Before opening, it counts
 * how many elements of each of these three categories are selected and how many exist in the
 * document. It also collects the sorted parameter names found on the first instance and the first
 * type in those categories. The window receives an ExternalEvent over a GenericEventHandler and a
 * callback that stores an action on the handler, so work started from the window runs later
 * through the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Revit.Infrastructure;
using prileren.UI.Features.Finishing.Windows;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public class RoomListCmd : IExternalCommand
{
    /// <summary>
    /// Static so the single window survives between runs; while it is loaded, later runs only focus
    /// it.
    /// </summary>
    private static RoomListWindow? _window;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            // Exceptions are kept from reaching Revit: the full exception text is shown in a
            // dialog, and only the short message is returned.
            return ExecuteInternal(commandData);
        }
        catch (Exception ex)
        {
            TaskDialog.Show("bim-helper — Список помещений: ошибка", ex.ToString());
            message = ex.Message;
            return Result.Failed;
        }
    }

    private Result ExecuteInternal(ExternalCommandData commandData)
    {
        UIApplication uiapp = commandData.Application;
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Document doc = uidoc.Document;

        if (_window != null && _window.IsLoaded)
        {
            _window.Focus();
            return Result.Succeeded;
        }

        ICollection<ElementId> selectedIds = uidoc.Selection.GetElementIds();
        int selRooms = 0, selAreas = 0, selSpaces = 0;

        // Selected elements without a category are skipped, and elements from any other category
        // add to none of the counters.
        foreach (ElementId id in selectedIds)
        {
            Element el = doc.GetElement(id);
            if (el?.Category == null) continue;
            // The category id's integer is compared with each BuiltInCategory value cast to int.
            int catId = el.Category.Id.IntegerValue;
            // BuiltInCategory.OST_Rooms = -2000160
            // BuiltInCategory.OST_Areas = -2003200
            // BuiltInCategory.OST_MEPSpaces = -2003600
            if (catId == (int)BuiltInCategory.OST_Rooms) selRooms++;
            else if (catId == (int)BuiltInCategory.OST_Areas) selAreas++;
            else if (catId == (int)BuiltInCategory.OST_MEPSpaces) selSpaces++;
        }

        // The totals count instances only, so type elements are left out.
        int totalRooms = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms)
                                                           .WhereElementIsNotElementType()
                                                           .GetElementCount();

        int totalAreas = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Areas)
                                                           .WhereElementIsNotElementType()
                                                           .GetElementCount();

        int totalSpaces = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MEPSpaces)
                                                            .WhereElementIsNotElementType()
                                                            .GetElementCount();

        var catFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>
        {
            BuiltInCategory.OST_Rooms,
            BuiltInCategory.OST_Areas,
            BuiltInCategory.OST_MEPSpaces
        });

        IList<Element> allInstances = new FilteredElementCollector(doc)
            .WherePasses(catFilter)
            .WhereElementIsNotElementType()
            .ToElements();

        IList<Element> allTypes = new FilteredElementCollector(doc)
            .WherePasses(catFilter)
            .WhereElementIsElementType()
            .ToElements();

        HashSet<string> uniqueParams = new HashSet<string>();

        // Names come from only the first instance and the first type found, whichever category
        // each belongs to, so parameters found only on other elements are not listed. The set
        // drops names that appear on both.
        if (allInstances.Any())
        {
            Element firstInst = allInstances.First();
            foreach (Parameter p in firstInst.Parameters)
            {
                if (!string.IsNullOrEmpty(p.Definition.Name))
                    uniqueParams.Add(p.Definition.Name);
            }
        }

        if (allTypes.Any())
        {
            Element firstType = allTypes.First();
            foreach (Parameter p in firstType.Parameters)
            {
                if (!string.IsNullOrEmpty(p.Definition.Name))
                    uniqueParams.Add(p.Definition.Name);
            }
        }

        // Sorted with the default string comparison before being passed to the window.
        List<string> sortedParams = uniqueParams.ToList();
        sortedParams.Sort();

        GenericEventHandler handler = new GenericEventHandler();
        ExternalEvent extEvent = ExternalEvent.Create(handler);

        // The lambda lets the window set handler.Action before it raises extEvent, so the handler
        // runs whatever action was set last.
        _window = new RoomListWindow(
            extEvent,
            action => handler.Action = action,
            sortedParams,
            selRooms,
            totalRooms,
            selAreas,
            totalAreas,
            selSpaces,
            totalSpaces
        );

        // Revit's main window handle becomes the owner, which keeps the modeless window above
        // Revit.
        new System.Windows.Interop.WindowInteropHelper(_window).Owner = uiapp.MainWindowHandle;
        _window.Show();

        return Result.Succeeded;
    }
}
