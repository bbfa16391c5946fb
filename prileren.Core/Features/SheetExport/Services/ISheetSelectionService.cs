using System.Collections.Generic;
using prileren.Core.Features.SheetExport.Models;
using Autodesk.Revit.UI;

namespace prileren.Core.Features.SheetExport.Services
{
    /// <summary>Сервис формирования списка листов для экспорта на основе выбранных листов/сетов.</summary>
    public interface ISheetSelectionService
    {
        /// <summary>Формирует список SheetExportItem на основе текущего выделения в Revit.</summary>
        /// <param name="uiDoc">Текущий UIDocument.</param>
        /// <returns>Список SheetExportItem (пустой если нет выделения).</returns>
        IList<SheetExportItem> Select(UIDocument uiDoc);
    }
}
