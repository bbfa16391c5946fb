// Stand-in for Autodesk Revit's API (RevitAPI.dll): what the sheet-export tests use beyond Print.cs:
// PaperSizeSet.Clear (real Revit member), so that a test can give the stand-in driver another paper list
// (e.g. "ISO A3" forms) through Clear and PrintManager.AddPaperSize.
// This is not Revit: a plain in-memory stand-in with the real Revit 2024/2025 signatures.
namespace Autodesk.Revit.DB
{
    public partial class PaperSizeSet
    {
        /// <summary>Removes every paper size from the set.</summary>
        public void Clear() => _sizes.Clear();
    }
}
