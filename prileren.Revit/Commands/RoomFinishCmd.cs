/*
 * Opens a modeless room-finish window, at most one at a time, after sampling parameter names from
 * the model. It takes the names of the first room, of the first wall instance, and the union of
 * names over all floor, ceiling and roof types. Because the window stays open while Revit runs,
 * model changes go through an ExternalEvent whose handler action the window sets through a
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using prileren.Core.Features.Finishing.Services;
using prileren.Revit.Infrastructure;
using prileren.UI.Features.Finishing.Windows;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public class RoomFinishCmd : IExternalCommand
{
    /// <summary>
    /// Static, so it outlives a single command run; a second click while the window is still loaded
    /// only refocuses it.
    /// </summary>
    private static RoomFinishWindow? _window;

    public Result Execute(ExternalCommandData commandData,
        ref string message,
        ElementSet elements)
    {
        try
        {
            return ExecuteInternal(commandData);
        }
        catch (Exception ex)
        {
            // The user sees the full exception text, stack included, while message receives only
            // the summary.
            TaskDialog.Show("bim-helper — Номер помещения: ошибка", ex.ToString());
            message = ex.Message;
            return Result.Failed;
        }
    }

    private Result ExecuteInternal(ExternalCommandData commandData)
    {
        var uiApp = commandData.Application;
        var doc = uiApp.ActiveUIDocument.Document;

        // If window is already open, just refocus and return
        if (_window != null && _window.IsLoaded)
        {
            _window.Focus();
            return Result.Succeeded;
        }

        // Parameters for Room
        var roomParams = new List<string>();
        var firstRoom = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Rooms)
            .OfType<Room>()
            .FirstOrDefault();
        // Only one room is sampled, so parameters that exist only on other rooms are not offered;
        // with no rooms the list stays empty.
        if (firstRoom != null) roomParams = GetParameterNames(firstRoom);

        // Parameters for Wall
        var wallParams = new List<string>();
        var firstWall = new FilteredElementCollector(doc)
            .OfClass(typeof(Wall))
            .WhereElementIsNotElementType()
            .FirstOrDefault();
        if (firstWall != null) wallParams = GetParameterNames(firstWall);

        // Parameters for Floor / Ceiling (Types)
        var targetCategories = new List<BuiltInCategory> 
        { 
            BuiltInCategory.OST_Floors, 
            BuiltInCategory.OST_Ceilings, 
            BuiltInCategory.OST_Roofs 
        };
        
        var allUniqueParams = new HashSet<string>();

        // Names come from types, not instances, and the HashSet merges names that several types or
        // categories share.
        foreach (var type in new FilteredElementCollector(doc)
            .WhereElementIsElementType()
            .WherePasses(new ElementMulticategoryFilter(targetCategories))
            .ToList())
        {
            foreach (Parameter p in type.Parameters)
            {
                if (!string.IsNullOrEmpty(p.Definition.Name))
                    allUniqueParams.Add(p.Definition.Name);
            }
        }

        var floorCeilingParams = allUniqueParams.ToList();
        floorCeilingParams.Sort();

        // Event & window
        var handler = new GenericEventHandler();
        var externalEvent = ExternalEvent.Create(handler);

        // This only stores the action on the handler; running it needs a separate Raise on
        // externalEvent, which the window receives alongside this callback.
        void RaiseHandler(Action<UIApplication> action)
        {
            handler.Action = action;
        }

        _window = new RoomFinishWindow(
            doc,
            externalEvent,
            RaiseHandler,
            roomParams,
            wallParams,
            floorCeilingParams);

        var helper = new System.Windows.Interop.WindowInteropHelper(_window);
        // Owned by Revit's main window, so the modeless window stays above it.
        helper.Owner = uiApp.MainWindowHandle;

        _window.Show();

        return Result.Succeeded;
    }

    /// <summary>
    /// Sorts the names and then drops repeats, so two parameters both named "Mark" give one entry;
    /// an element with no named parameters gives an empty list.
    /// </summary>
    private List<string> GetParameterNames(Element element)
    {
        var list = new List<string>();
        foreach (Parameter p in element.Parameters)
        {
            if (!string.IsNullOrEmpty(p.Definition.Name))
                list.Add(p.Definition.Name);
        }
        list.Sort();
        return list.Distinct().ToList();
    }
}
