using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace prileren.UI.Features.Lintels.ViewModels;

/// <summary>
/// Данные для расстановки перемычек, которые окно передаёт обработчику внешнего события
/// (сам обработчик, LintelPlacementHandler, живёт в надстройке).
/// </summary>
public interface ILintelPlacementHandler
{
    /// <summary>
    /// The window fills these before raising the external event, and the handler reads them later
    /// on the Revit thread. Only these values reach it.
    /// </summary>
    ElementId SelectedLintelTypeId { get; set; }
    List<ElementId> SelectedDoorIds { get; set; }

    /// <summary>Опирание перемычки, мм.</summary>
    int BearingValue { get; set; }

    /// <summary>Параметр перемычки, в который записывается опирание.</summary>
    string BearingParam { get; set; }

    /// <summary>Параметр перемычки, в который записывается длина (ширина проёма).</summary>
    string LintelLengthParam { get; set; }
}
