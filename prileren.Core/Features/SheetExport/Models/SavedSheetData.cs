namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Сохранённый формат листа (лист ищется по UniqueId)</summary>
    public class SavedSheetData
    {
        /// <summary>
        /// Stays the same across sessions, unlike an ElementId, so it is the lookup key.
        /// </summary>
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string Format { get; set; }
    }
}
