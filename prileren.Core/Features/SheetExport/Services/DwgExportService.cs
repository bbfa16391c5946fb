/*
 * Lists the DWG export setups by name and exports each sheet with a separate export call. Files go
 * either into one folder or into a subfolder per sheet named "number - name". A failure on one
 * sheet is added to warnings and does not stop the others. The return value counts the sheets that
 * exported successfully.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace prileren.Core.Features.SheetExport.Services
{
    public class DwgExportService
    {
        private readonly Document _doc;

        public DwgExportService(Document doc)
        {
            _doc = doc;
        }

        public List<string> GetExportSetups()
        {
            return new FilteredElementCollector(_doc)
                .OfClass(typeof(ExportDWGSettings))
                .Cast<ExportDWGSettings>()
                .Select(s => s.Name)
                .ToList();
        }

        public int ExportDwg(List<ViewSheet> sheets, string setupName, string outputFolder, bool inOneFolder, Action<int, int, string> progressCallback = null, List<string> warnings = null)
        {
            // A null or empty list returns 0 before any folder is created.
            if (sheets == null || !sheets.Any()) return 0;

            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            var setup = new FilteredElementCollector(_doc)
                .OfClass(typeof(ExportDWGSettings))
                .Cast<ExportDWGSettings>()
                .FirstOrDefault(s => s.Name == setupName);

            // The warning is raised only for a non-empty name that was not found; an empty name
            // silently uses the default options.
            if (setup == null && !string.IsNullOrEmpty(setupName))
                warnings?.Add($"DWG: настройка экспорта «{setupName}» не найдена в проекте, использованы параметры по умолчанию.");

            var options = setup != null ? setup.GetDWGExportOptions() : new DWGExportOptions();
            // Force specific combination settings
            options.MergedViews = true;

            int total = sheets.Count;
            int current = 0;
            int exportedCount = 0;

            foreach (var sheet in sheets)
            {
                current++;
                // Called before each export with a 1-based index, for example (3, 10, …) for the
                // third of ten sheets.
                progressCallback?.Invoke(current, total, $"Экспорт DWG ({current}/{total}): {sheet.SheetNumber}...");

                try
                {
                    string exportFolder;
                    if (inOneFolder)
                    {
                        exportFolder = outputFolder;
                    }
                    else
                    {
                        // Отдельная папка для листа: НомерЛиста - Название
                        string sName = SanitizeName(sheet.SheetNumber + " - " + sheet.Name);
                        // Sheets whose number and name sanitize to the same text share one folder.
                        exportFolder = Path.Combine(outputFolder, sName);
                        if (!Directory.Exists(exportFolder))
                            Directory.CreateDirectory(exportFolder);
                    }

                    _doc.Export(exportFolder, string.Empty, new List<ElementId> { sheet.Id }, options);
                    exportedCount++;
                }
                catch (Exception ex)
                {
                    warnings?.Add($"DWG: не удалось экспортировать лист {sheet.SheetNumber} «{sheet.Name}»: {ex.Message}");
                }
            }

            return exportedCount;
        }

        /// <summary>
        /// Replaces each character not allowed in file names with "_" and trims the ends; for
        /// example, "A-101 - Plan/Section" becomes "A-101 - Plan_Section".
        /// </summary>
        private static string SanitizeName(string name)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char c in invalidChars)
            {
                name = name.Replace(c, '_');
            }
            return name.Trim();
        }
    }
}
