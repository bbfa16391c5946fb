/*
 * Serializable settings of one sheet set as kept in the config file; unlike SheetExportSet, the
 * PDF color mode is stored as a plain int, and Items starts as an empty list.
 */
using System.Collections.Generic;

namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Сохранённые настройки одного набора листов</summary>
    public class SheetSetData
    {
        public string Name { get; set; }
        public bool ExportPdf { get; set; }
        public bool ExportDwg { get; set; }
        public bool PdfMerge { get; set; }
        public int PdfColorMode { get; set; }
        public string SelectedPrinter { get; set; }
        public string PdfOutputPath { get; set; }
        public string DwgOutputPath { get; set; }
        public List<SavedSheetData> Items { get; set; } = new List<SavedSheetData>();
    }
}
