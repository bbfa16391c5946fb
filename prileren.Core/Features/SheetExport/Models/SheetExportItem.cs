using Autodesk.Revit.DB;

namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Лист для экспорта: ссылка на лист в модели, номер, имя, формат и отметка выбора</summary>
    public class SheetExportItem
    {
        /// <summary>
        /// Meaningful only in the open model; UniqueId is the value kept in SavedSheetData.
        /// </summary>
        public ElementId Id { get; set; }
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string SheetNumber { get; set; }
        public string Format { get; set; }
        public bool IsSelected { get; set; }
    }
}
