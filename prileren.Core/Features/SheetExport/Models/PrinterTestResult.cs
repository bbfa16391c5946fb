/*
 * Outcome of checking one printer: name, whether it is usable, and the error text otherwise.
 */
namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Результат проверки принтера</summary>
    public class PrinterTestResult
    {
        public string PrinterName { get; set; }
        public bool IsAvailable { get; set; }
        public string ErrorMessage { get; set; }
    }
}
