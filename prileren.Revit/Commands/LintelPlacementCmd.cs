/*
 * Places lintel family instances above selected doors that are hosted in walls. LintelsCommand
 * opens one modeless window and gives its view model an ExternalEvent that wraps a
 * LintelPlacementHandler, so placement runs later in Revit's API context. Execute reads the
 * properties set on the handler, so they must hold the user's choices before the event is raised.
 * All placements run in one transaction, and each lintel's length comes from the door's opening
 * width. The bearing is entered in millimetres and written in internal units to a named family
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.UI.Features.Lintels.ViewModels;
using prileren.UI.Features.Lintels.Windows;

namespace prileren.Revit.Commands;

public class LintelPlacementHandler : IExternalEventHandler, ILintelPlacementHandler
{
    /// <summary>
    /// Execute does nothing unless this id is set and SelectedDoorIds holds at least one id, so no
    /// empty transaction is opened.
    /// </summary>
    public ElementId? SelectedLintelTypeId { get; set; }
    public List<ElementId> SelectedDoorIds { get; set; } = new();
    /// <summary>
    /// Bearing length in whole millimetres; Execute converts it to feet before writing it.
    /// </summary>
    public int BearingValue { get; set; }
    /// <summary>
    /// This and LintelLengthParam name instance parameters of the lintel family; a null or empty
    /// name skips writing that value.
    /// </summary>
    public string? BearingParam { get; set; }
    public string? LintelLengthParam { get; set; }

    public void Execute(UIApplication app)
    {
        if (SelectedLintelTypeId == null || SelectedDoorIds.Count == 0) return;

        Document doc = app.ActiveUIDocument.Document;

        using (Transaction t = new Transaction(doc, "bim-helper: Расстановка перемычек"))
        {
            t.Start();

            // A symbol must be active before it can be placed, and activation changes the
            // document, so it happens after the transaction starts.
            FamilySymbol lintelSymbol = doc.GetElement(SelectedLintelTypeId) as FamilySymbol;
            if (!lintelSymbol.IsActive) lintelSymbol.Activate();

            // Преобразуем опирание из мм в футы (внутренняя единица Revit)
            double bearingFeet = UnitUtils.ConvertToInternalUnits(BearingValue, UnitTypeId.Millimeters);

            // Counts only doors whose placement threw; doors skipped by the checks below are not
            // counted or reported.
            int failed = 0;
            foreach (var doorId in SelectedDoorIds)
            {
                try
                {
                    FamilyInstance door = doc.GetElement(doorId) as FamilyInstance;
                    if (door == null) continue;

                    // Разрешаем расстановку только для дверей, размещённых в стенах
                    if (door.Host is not Wall hostWall) continue;

                    if (door.Location is not LocationPoint loc) continue;
                    Level doorLevel = doc.GetElement(door.LevelId) as Level;

                    // Умный парсинг ширины проема с индивидуальным фоллбэком для каждого источника (ВКП, Стандартный параметр, 900 мм)
                    double clearOpeningWidth = GetAutomaticDoorWidth(door);

                    // The door's insertion point and host wall are reused, so each lintel is
                    // hosted in the same wall at the door's origin, on the door's level.
                    FamilyInstance newLintel = doc.Create.NewFamilyInstance(
                        loc.Point,
                        lintelSymbol,
                        hostWall,
                        doorLevel,
                        Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                    // Устанавливаем параметр длины перемычки
                    SetParameterValue(newLintel, LintelLengthParam, clearOpeningWidth);

                    // Записываем параметр опирания в заранее указанный пользователем параметр семьи
                    SetParameterValue(newLintel, BearingParam, bearingFeet);
                }
                catch (Exception)
                {
                    // A failing door is counted and skipped, so the remaining doors are still
                    // placed and the transaction still commits.
                    failed++;
                    continue;
                }
            }
            // The commit keeps every lintel that was placed even when some doors failed; the count
            // is reported afterwards.
            t.Commit();
            if (failed > 0) TaskDialog.Show("bim-helper", $"Не удалось разместить перемычки над дверями: {failed} шт.");
        }
    }

    /// <summary>
    /// Returns the first positive width in internal feet, checking each source on the instance
    /// before its type. Example: if 'Ширина проема' reads 0 and the rough width reads 3.0 ft, 3.0
    /// ft is returned. If all four sources are missing or non-positive, 900 mm (about 2.953 ft) is
    /// returned.
    /// </summary>
    private double GetAutomaticDoorWidth(FamilyInstance door)
    {
        // 1. Сначала проверяем именно наш ВКП-параметр (экземпляр или тип)
        Parameter userWidthParam = door.LookupParameter("Ширина проема") ?? door.Symbol.LookupParameter("Ширина проема");

        // 2. Стандартный параметр Revit "Ширина структурного проема" (BuiltInParameter.ROUGH_WIDTH = -1001305)
        Parameter roughWidthParam = door.get_Parameter(BuiltInParameter.ROUGH_WIDTH) ?? door.Symbol.get_Parameter(BuiltInParameter.ROUGH_WIDTH);

        // 3. Альтернативный стандартный параметр Revit "Ш" (BuiltInParameter.DOOR_WIDTH = -1001301)
        Parameter doorWidthParam = door.get_Parameter(BuiltInParameter.DOOR_WIDTH) ?? door.Symbol.get_Parameter(BuiltInParameter.DOOR_WIDTH);

        // 4. Дополнительно проверим локализованный параметр "Ширина"
        Parameter widthParam = door.LookupParameter("Ширина") ?? door.Symbol.LookupParameter("Ширина");

        // Попытка взять ВКП-параметр
        if (userWidthParam != null && userWidthParam.AsDouble() > 0.0)
            return userWidthParam.AsDouble();

        // Попытка взять стандартный параметр ширины структурного проема
        if (roughWidthParam != null && roughWidthParam.AsDouble() > 0.0)
            return roughWidthParam.AsDouble();

        // Попытка взять стандартный параметр ширины двери ("Ш")
        if (doorWidthParam != null && doorWidthParam.AsDouble() > 0.0)
            return doorWidthParam.AsDouble();

        // Попытка взять локализованный параметр ширины
        if (widthParam != null && widthParam.AsDouble() > 0.0)
            return widthParam.AsDouble();

        // Защитный дефолт: 900 мм, если в семье двери где-то ошибочно написано "0"
        return UnitUtils.ConvertToInternalUnits(900, UnitTypeId.Millimeters);
    }

    /// <summary>
    /// Expects a value already in internal units. A missing name, a parameter that is not found or
    /// a read-only parameter leaves the lintel unchanged without any error.
    /// </summary>
    private void SetParameterValue(FamilyInstance element, string paramName, double value)
    {
        if (string.IsNullOrEmpty(paramName)) return;
        Parameter p = element.LookupParameter(paramName);
        if (p != null && !p.IsReadOnly)
            p.Set(value);
    }

    public string GetName() => "bim-helper Lintel Placement Event";
}

[Transaction(TransactionMode.Manual)]
public class LintelsCommand : IExternalCommand
{
    /// <summary>
    /// Static so the open window outlives a single command run; a second run focuses it instead of
    /// opening another.
    /// </summary>
    private static LintelsWindow? _currentWindow;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            UIApplication uiApp = commandData.Application;

            // IsLoaded turns false once the window has been closed, so the next run builds a new
            // window with a fresh handler and event.
            if (_currentWindow != null && _currentWindow.IsLoaded)
            {
                _currentWindow.Focus();
                return Result.Succeeded;
            }

            var handler = new LintelPlacementHandler();
            // ExternalEvent.Create must be called here, inside a valid API context, so that the
            // modeless window can request document changes later.
            ExternalEvent externalEvent = ExternalEvent.Create(handler);

            var viewModel = new LintelsViewModel(uiApp, handler, externalEvent);
            _currentWindow = new LintelsWindow(viewModel);

            // Making Revit's main window the owner keeps the modeless window above Revit.
            new WindowInteropHelper(_currentWindow).Owner = Process.GetCurrentProcess().MainWindowHandle;
            _currentWindow.Show();

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            message = ex.Message;
            return Result.Failed;
        }
    }
}
