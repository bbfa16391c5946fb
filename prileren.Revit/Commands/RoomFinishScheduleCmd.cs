/*
 * Opens a single modeless finish-schedule window after collecting parameter data. Room parameter
 * names come from the first room. For floors, ceilings and roofs it builds two things: a
 * per-category map from type parameter names to their distinct non-blank value strings, and one
 * sorted name list drawn from all their types plus a sample of instances. Revit work requested
 * from the window is routed through an ExternalEvent whose handler action is set by a callback.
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
public class RoomFinishScheduleCmd : IExternalCommand
{
    /// <summary>
    /// Shared across runs, so while the window is still loaded a new click only focuses it instead
    /// of building a second one.
    /// </summary>
    private static RoomFinishScheduleWindow? _window;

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
            TaskDialog.Show("bim-helper — Ведомость отделки: ошибка", ex.ToString());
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
        // Names here are not deduplicated, so two room parameters with the same name appear twice
        // in the list.
        if (firstRoom != null)
        {
            foreach (Parameter p in firstRoom.Parameters)
            {
                if (!string.IsNullOrEmpty(p.Definition.Name))
                    roomParams.Add(p.Definition.Name);
            }
        }
        roomParams.Sort();

        // Targeted elements
        var targetCategories = new List<BuiltInCategory> 
        { 
            BuiltInCategory.OST_Floors, 
            BuiltInCategory.OST_Ceilings, 
            BuiltInCategory.OST_Roofs 
        };
        
        // Keyed by category, then by parameter name, to the set of value strings seen across that
        // category's types; two floor types with Thickness "200" and "250" give Floors → Thickness
        // → {"200", "250"}.
        var elementParameters = new Dictionary<BuiltInCategory, Dictionary<string, HashSet<string>>>();
        var allUniqueParams = new HashSet<string>();

        // Имена и значения параметров типов по категориям
        foreach (var category in targetCategories)
        {
            // Every category gets an entry even when it has no types, so a lookup by any of the
            // three categories finds a map.
            elementParameters[category] = new Dictionary<string, HashSet<string>>();

            foreach (var type in new FilteredElementCollector(doc)
                .OfCategory(category)
                .WhereElementIsElementType()
                .ToList())
            {
                foreach (Parameter p in type.Parameters)
                {
                    var name = p.Definition.Name;
                    if (string.IsNullOrEmpty(name))
                        continue;

                    allUniqueParams.Add(name);

                    var value = ParameterValueHelper.SafeAsValueString(p);
                    // A blank value keeps the name out of this map, but the name was already added
                    // to the combined list above.
                    if (string.IsNullOrWhiteSpace(value))
                        continue;

                    if (!elementParameters[category].ContainsKey(name))
                        elementParameters[category][name] = new HashSet<string>();

                    elementParameters[category][name].Add(value);
                }
            }
        }

        // Параметры экземпляров (по выборке)
        foreach (var instance in new FilteredElementCollector(doc)
            .WherePasses(new ElementMulticategoryFilter(targetCategories))
            .WhereElementIsNotElementType()
            .Take(50)
            .ToList())
        {
            // Instance names come from at most the first 50 instances of the three categories, in
            // collector order, so names that appear only on later instances are missed.
            foreach (Parameter p in instance.Parameters)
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

        // This only stores the action; running it takes a Raise on externalEvent, which the window
        // also receives.
        void RaiseHandler(Action<UIApplication> action)
        {
            handler.Action = action;
        }

        _window = new RoomFinishScheduleWindow(
            externalEvent,
            RaiseHandler,
            roomParams,
            floorCeilingParams,
            elementParameters);

        var helper = new System.Windows.Interop.WindowInteropHelper(_window);
        helper.Owner = uiApp.MainWindowHandle;

        _window.Show();

        return Result.Succeeded;
    }
}
