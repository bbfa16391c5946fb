namespace prileren.Core.Features.SheetExport.Models
{
    /// <summary>Режим цвета печати</summary>
    public enum PdfColorMode
    {
        Color,      // Цветной (полный)
        BlackWhite, // Черно-белый
        Grayscale   // Оттенки серого
    }
}
