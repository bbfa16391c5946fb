/*
 * Totals of one sheet export run: sheet, PDF and DWG counts, elapsed time and warnings, whose list
 * starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Итог экспорта листов: счётчики, длительность и предупреждения</summary>
    public class SheetExportSummary
    {
        public int TotalSheets { get; set; }
        public int PdfExported { get; set; }
        public int DwgExported { get; set; }
        public TimeSpan Duration { get; set; }
        public List<string> Warnings { get; set; } = new List<string>();
    }
}
