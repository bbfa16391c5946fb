/*
 * Lists the ways sheets can be exported to PDF.
 */
namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Метод экспорта PDF</summary>
    public enum PdfExportMethod
    {
        Revit,
        Pdf24,
        MsPrintToPdf
    }
}
