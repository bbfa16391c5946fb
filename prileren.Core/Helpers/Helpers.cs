/*
 * Provides small shared helpers: an ElementId-to-long conversion, a natural-order string comparer
 * backed by the Windows shell, and sheet-format detection. Detection reads a title block's width
 * and height, converts feet to millimetres and matches the sides against a table of ISO and
 * extended formats within a fixed tolerance; anything else gets a descriptive non-standard label.
 * The batch method collects title blocks once for many sheets, while the single-sheet method
 * queries one sheet and falls back to its outline.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Autodesk.Revit.UI;
using prileren.Core.Models;

namespace prileren.Core.Extensions
{
    public static class ElementIdExtensions
    {
        public static long GetIdValue(this ElementId id)
        {
            // Both a null id and InvalidElementId yield -1 here.
            if (id == null || id == ElementId.InvalidElementId) return -1L;
            return id.Value;
        }
    }
}

namespace prileren.Core.Helpers
{
    public class NaturalStringComparer : IComparer<string>
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        public int Compare(string x, string y)
        {
            // StrCmpLogicalW compares runs of digits by numeric value, so "Sheet 2" sorts before
            // "Sheet 10".
            return StrCmpLogicalW(x, y);
        }
    }

    // -------------------------------------------------------------------------
    // Распознавание формата листа по штампу
    // -------------------------------------------------------------------------
    public static class SheetFormatDetector
    {
        // Таблица известных форматов (мм)
        public static readonly IReadOnlyList<(string Name, double LongMm, double ShortMm)> AllFormats =
            new List<(string, double, double)>
            {
                ("A0", 1189, 841),
                ("A1", 841, 594),
                ("A2", 594, 420),
                ("A3", 420, 297),
                ("A4", 297, 210),
                ("A5", 210, 148),
                ("A6", 148, 105),
                ("A4x3", 630, 297),
                ("A4x4", 841, 297),
                ("A4x5", 1051, 297),
                ("A4x6", 1261, 297),
                ("A4x7", 1471, 297),
                ("A4x8", 1682, 297),
                ("A4x9", 1892, 297),
                ("A3x2", 594, 420),
                ("A3x3", 891, 420),
                ("A3x4", 1189, 420),
                ("A3x5", 1486, 420),
                ("A3x6", 1783, 420),
                ("A3x7", 2080, 420),
                ("A2x2", 840, 594),
                ("A2x3", 1261, 594),
                ("A2x4", 1682, 594),
                ("A2x5", 2102, 594),
                ("A1x2", 1188, 841),
                ("A1x3", 1783, 841),
                ("A1x4", 2378, 841),
                ("A0x2", 1682, 1189),
                ("A0x3", 2523, 1189)
            };

        /// <summary>Пытается получить размеры (в мм) стандартного формата по его названию.</summary>
        public static bool TryGetFormatSize(string formatName, out double longMm, out double shortMm)
        {
            longMm = 0;
            shortMm = 0;
            // Null, empty or blank names are rejected with both sizes left at 0.
            if (string.IsNullOrWhiteSpace(formatName)) return false;

            // Нормализуем строку формата: кириллические А/Х заменяются латинскими, регистр приводится к верхнему.
            string normalized = formatName.Trim()
                .Replace('А', 'A').Replace('а', 'a')
                .Replace('Х', 'X').Replace('х', 'x')
                .ToUpperInvariant();

            // The normalized name is compared case-insensitively in table order, e.g. Cyrillic
            // "а3" becomes "A3" and returns 420 by 297.
            foreach (var f in AllFormats)
            {
                if (string.Equals(f.Name, normalized, StringComparison.OrdinalIgnoreCase))
                {
                    longMm = f.LongMm;
                    shortMm = f.ShortMm;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Revit stores lengths in internal feet; one foot is 304.8 mm.
        /// </summary>
        private const double FtToMm = 304.8;
        /// <summary>
        /// Each side may differ from a table entry by up to 12 mm and still count as that format.
        /// </summary>
        private const double IsoToleranceMm = 12.0; // допуск для ISO-форматов

        /// <summary>Пакетное определение форматов всех листов документа.</summary>
        public static Dictionary<ElementId, string> GetSheetFormats(Document doc, IEnumerable<ViewSheet> sheets)
        {
            var result = new Dictionary<ElementId, string>();
            // Null input gives an empty dictionary, not an exception.
            if (doc == null || sheets == null) return result;

            // Null sheets are dropped; ids are compared as longs so the title-block filter can use
            // a hash set.
            List<ViewSheet> sheetList = sheets.Where(s => s != null).ToList();
            HashSet<long> sheetIds = new HashSet<long>(sheetList.Select(s => s.Id.ToInt64()));

            // Одним проходом собираем все штампы на всех нужных листах
            List<FamilyInstance> allTitleBlocks = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>()
                .Where(tb => tb.OwnerViewId != null && sheetIds.Contains(tb.OwnerViewId.ToInt64()))
                .ToList();

            foreach (ViewSheet sheet in sheetList)
            {
                // Each sheet takes the first collected title block it owns; with several title
                // blocks on one sheet, only that first one decides the format.
                FamilyInstance tb = allTitleBlocks.FirstOrDefault(tbInst => tbInst.OwnerViewId.ToInt64() == sheet.Id.ToInt64());
                
                if (tb != null && TryGetTitleBlockSizeMm(tb, out double w, out double h))
                {
                    result[sheet.Id] = DetermineFormatName(w, h);
                }
                else
                {
                    // Unlike GetSheetFormat, this batch path has no outline fallback: a sheet
                    // without a readable title block is reported as A4.
                    result[sheet.Id] = "A4";
                }
            }

            return result;
        }

        public static string GetSheetFormat(ViewSheet sheet)
        {
            if (sheet == null) return "A4";

            // The collector scoped to the sheet id returns only elements owned by that sheet, so
            // the first title block on it is used.
            FamilyInstance titleBlock = new FilteredElementCollector(sheet.Document, sheet.Id)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>()
                .FirstOrDefault();

            if (titleBlock != null && TryGetTitleBlockSizeMm(titleBlock, out double w, out double h))
            {
                return DetermineFormatName(w, h);
            }

            // Фоллбэк: по габаритам листа
            string outlineFormat = TryGetFormatFromOutline(sheet);
            if (!string.IsNullOrWhiteSpace(outlineFormat)) return outlineFormat;

            // A4 is the last resort when neither the title block nor the outline yields a size.
            return "A4";
        }

        private static string DetermineFormatName(double w, double h)
        {
            // Sides are sorted first, so portrait and landscape sheets of the same size match the
            // same entry.
            double longSide = Math.Max(w, h);
            double shortSide = Math.Min(w, h);

            // Entries are tried in table order and the first within tolerance wins, so duplicate
            // sizes resolve to the earlier name: 594 by 420 is reported as A2, never A3x2, and 840
            // by 594 as A1 rather than A2x2.
            foreach (var f in AllFormats)
            {
                if (Math.Abs(longSide - f.LongMm) <= IsoToleranceMm &&
                    Math.Abs(shortSide - f.ShortMm) <= IsoToleranceMm)
                {
                    return f.Name;
                }
            }

            // Нестандарт — ориентация определяется по фактическому соотношению
            string orientation = w > h ? "Альбомная" : "Книжная";
            return $"Нестандарт ({Math.Round(w)}x{Math.Round(h)}) {orientation}";
        }

        private static bool TryGetTitleBlockSizeMm(FamilyInstance titleBlock, out double widthMm, out double heightMm)
        {
            widthMm = 0;
            heightMm = 0;
            if (titleBlock == null) return false;

            // The size is read from the instance first and from its type when the instance lacks
            // the parameter.
            Parameter widthParam = titleBlock.get_Parameter(BuiltInParameter.SHEET_WIDTH) ??
                                   titleBlock.Symbol?.get_Parameter(BuiltInParameter.SHEET_WIDTH);

            Parameter heightParam = titleBlock.get_Parameter(BuiltInParameter.SHEET_HEIGHT) ??
                                    titleBlock.Symbol?.get_Parameter(BuiltInParameter.SHEET_HEIGHT);

            if (widthParam == null || heightParam == null) return false;

            // Values are rounded to whole millimetres, e.g. 1.378 ft × 304.8 ≈ 420 mm.
            widthMm = Math.Round(widthParam.AsDouble() * FtToMm);
            heightMm = Math.Round(heightParam.AsDouble() * FtToMm);

            // Zero or negative sizes count as failure so the caller uses its fallback.
            return widthMm > 0 && heightMm > 0;
        }

        /// <summary>Фоллбэк при отсутствии штампа: формат по габаритам листа (Outline).</summary>
        private static string TryGetFormatFromOutline(ViewSheet sheet)
        {
            try
            {
                BoundingBoxUV outline = sheet.Outline;
                if (outline == null) return null;

                // The outline extent in sheet UV coordinates is converted the same way as
                // title-block sizes.
                double wMm = Math.Round((outline.Max.U - outline.Min.U) * FtToMm);
                double hMm = Math.Round((outline.Max.V - outline.Min.V) * FtToMm);

                if (wMm <= 0 || hMm <= 0) return null;
                return DetermineFormatName(wMm, hMm);
            }
            catch
            {
                // Any exception while reading the outline is treated as no result, so
                // GetSheetFormat goes on to A4.
                return null;
            }
        }
    }
}
