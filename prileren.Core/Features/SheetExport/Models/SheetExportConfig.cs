using System.Collections.Generic;

namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Содержимое sheet_export_config.json: сохранённые настройки наборов листов</summary>
    public class SheetExportConfig
    {
        /// <summary>
        /// A new config starts with an empty list rather than null.
        /// </summary>
        public List<SheetSetData> Sets { get; set; } = new List<SheetSetData>();
    }
}
