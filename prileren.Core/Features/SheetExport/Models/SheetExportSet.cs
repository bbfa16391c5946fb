namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Набор листов (папка браузера) и его настройки экспорта в PDF и DWG</summary>
    public class SheetExportSet
    {
        public string Name { get; set; }

        // PDF
        public bool ExportPdf { get; set; }
        /// <summary>
        /// Only the PDF24 printer joins files; other printers get a warning instead.
        /// </summary>
        public bool PdfMerge { get; set; }
        public PdfColorMode PdfColorMode { get; set; }
        public string SelectedPrinter { get; set; }
        public string PdfFileName { get; set; }
        public string PdfOutputPath { get; set; }

        // DWG
        public bool ExportDwg { get; set; }
        public string DwgOutputPath { get; set; }
        public string SelectedDwgConfiguration { get; set; }
        public bool DwgInOneFolder { get; set; }
    }
}
