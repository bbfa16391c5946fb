/*
 * Exports a list of Revit sheets to PDF, either through Revit's built-in PDF export or by printing
 * each sheet to a chosen printer, with extra handling when the printer name contains PDF24.
 * ExportSheetSet is the entry point and sends the built-in option to ExportViaRevitPdf. For a real
 * printer it first creates paper sizes. Then, per sheet, it activates the sheet, adds symmetric
 * corner marks through CenterPrintAreaToTitleBlock and applies print parameters inside a
 * transaction that is rolled back after submitting. For PDF24 it waits for each output file, can
 * join the files with the PDF24 command-line tool, and restores the temporary auto-save settings
 * at the end. Progress and problems go to a callback, a warnings list, an optional logger and a
 * time-stamped log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Core.Helpers;
using prileren.Core.Services;
using prileren.Core.Features.SheetExport.Models;

namespace prileren.Core.Features.SheetExport.Services
{
    public class PdfExportService
    {
        private readonly UIDocument _uiDoc;
        private readonly Document _doc;
        private readonly IBatchExportLogger? _logger;
        /// <summary>
        /// Name of the print setting saved for each sheet; it is deleted before every save and once
        /// more after the loop by CleanupTempPrintSetting.
        /// </summary>
        private const string TempSettingName = "bim-helper_Temp";
        /// <summary>
        /// Pseudo-printer name that GetInstalledPrinters lists first; choosing it makes
        /// ExportSheetSet use Revit's export API instead of a system printer.
        /// </summary>
        public const string RevitPdfPrinter = "Revit PDF (встроенный)";

        public PdfExportService(UIDocument uiDoc, IBatchExportLogger? logger = null)
        {
            _uiDoc = uiDoc;
            _doc = uiDoc.Document;
            _logger = logger;
        }

        /// <summary>
        /// Appends one time-stamped line to the sheet-export log; every failure is swallowed so
        /// logging cannot interrupt an export.
        /// </summary>
        private void WriteLog(string message)
        {
            try
            {
                AppPaths.EnsureDirectories();
                File.AppendAllText(AppPaths.SheetExportLog, $"{DateTime.Now:HH:mm:ss} | {message}{Environment.NewLine}");
            }
            catch { }
        }

        /// <summary>
        /// If enumerating system printers throws, the list still holds the pseudo-printer, which is
        /// always first.
        /// </summary>
        public List<string> GetInstalledPrinters()
        {
            var list = new List<string> { RevitPdfPrinter };
            try
            {
                foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    if (!string.IsNullOrWhiteSpace(printer)) list.Add(printer);
                }
            }
            catch { }
            return list;
        }

        /// <summary>
        /// The pseudo-printer is reported available without probing; other names are checked
        /// through PrinterSettings.IsValid, and an exception marks the printer unavailable with its
        /// message.
        /// </summary>
        public PrinterTestResult TestPrinter(string printerName)
        {
            var result = new PrinterTestResult { PrinterName = printerName };
            if (printerName == RevitPdfPrinter)
            {
                result.IsAvailable = true;
                return result;
            }
            try
            {
                var settings = new System.Drawing.Printing.PrinterSettings { PrinterName = printerName };
                result.IsAvailable = settings.IsValid;
                if (!settings.IsValid) result.ErrorMessage = "Принтер не найден";
            }
            catch (Exception ex)
            {
                result.IsAvailable = false;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Case-insensitive substring test, so "pdf24 Printer" matches too; null gives false.
        /// </summary>
        private static bool IsPdf24(string? printerName)
        {
            if (printerName == null) return false;
            return printerName.IndexOf("PDF24", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns how many sheets counted as successful. Each tuple pairs a sheet with its format
        /// text such as "A3". originalOpenViews holds ids of views open before export; its first
        /// entry is the view re-activated at the end. Null or empty input returns 0 before anything
        /// is logged.
        /// </summary>
        public int ExportSheetSet(List<Tuple<ViewSheet, string>> sheets, string printerName, string outputFolder, string baseFileName,
            bool merge, PdfColorMode colorMode, List<string> warnings, List<long> originalOpenViews, Action<int, int, string>? progressCallback = null)
        {
            if (sheets == null || !sheets.Any()) return 0;

            WriteLog($"--- НАЧАЛО ЭКСПОРТА В PDF: {baseFileName} ---");
            WriteLog($"Принтер: {printerName}, Листов: {sheets.Count}");

            if (printerName == RevitPdfPrinter)
                return ExportViaRevitPdf(sheets, outputFolder, baseFileName, merge, colorMode, warnings, progressCallback);

            bool isPdf24 = IsPdf24(printerName);
            if (!Directory.Exists(outputFolder)) Directory.CreateDirectory(outputFolder);

            // The helper exists only for PDF24, so each null-conditional call below does nothing
            // for other printers.
            Pdf24RegistryHelper? pdf24Registry = isPdf24 ? new Pdf24RegistryHelper(_logger) : null;
            string workingFolder = outputFolder;
            List<string> resultFiles = new List<string>();
            int successCount = 0;

            ViewSheet? previousSheetToClose = null;

            // The finally block restores PDF24 auto-save settings even when a print or merge step
            // throws.
            try
            {
                // Auto-save is pointed at the output folder before any job is submitted, because
                // WaitForFile looks for the files there.
                pdf24Registry?.SetTempAutoSaveSettings(workingFolder);

                // Formats are normalized before Distinct, so "а3" and "A3 " both become "A3" and
                // the paper size is created once, before TryApplyPaperSize searches for it.
                foreach (var format in sheets.Select(t => NormalizeFormat(t.Item2)).Distinct())
                    EnsurePaperSizeExists(printerName, format);

                int i = 0; int total = sheets.Count;
                foreach (var sheetData in sheets)
                {
                    i++;
                    ViewSheet sheet = sheetData.Item1;
                    // Sheets that were open before the export stay open; others are closed once
                    // the next sheet has been activated.
                    bool isOriginallyOpen = originalOpenViews.Contains(ElementIdCompat.ToInt64(sheet.Id));

                    if (progressCallback != null) progressCallback.Invoke(i, total, $"Печать PDF ({i}/{total}): {sheet.SheetNumber}...");

                    string currentFormat = NormalizeFormat(sheetData.Item2);
                    string sanitizedSheetName = SanitizeFileName($"{sheet.SheetNumber}_{sheet.Name}");
                    
                    // PrintRange.Current prints the active view, so each sheet must be active
                    // before its job is submitted.
                    if (_uiDoc.ActiveView.Id != sheet.Id) _uiDoc.ActiveView = sheet;

                    // The previous sheet is closed only after the new one is active, so the view
                    // being closed is never the one about to print.
                    if (previousSheetToClose != null)
                    {
                        _uiDoc.GetOpenUIViews().FirstOrDefault(v => ElementIdCompat.ToInt64(v.ViewId) == ElementIdCompat.ToInt64(previousSheetToClose.Id))?.Close();
                        previousSheetToClose = null;
                    }
                    if (!isOriginallyOpen) previousSheetToClose = sheet;

                    // PDF24 takes the next file name from this setting, so it must be set before
                    // SubmitPrint.
                    pdf24Registry?.SetCurrentFilename(sanitizedSheetName);

                    // Rolling back after SubmitPrint discards the corner marks, parameter changes
                    // and saved temporary setting, leaving the model unchanged.
                    using (Transaction t = new Transaction(_doc, "bim-helper Print"))
                    {
                        t.Start();
                        
                        var titleBlockBB = CenterPrintAreaToTitleBlock(sheet);
                        bool needsManualZoom = false;

                        // Проверяем соответствие формата штампа вручную (защита от VIEWPORT SCALE FACTOR)
                        if (titleBlockBB != null && SheetFormatDetector.TryGetFormatSize(currentFormat, out double expectedLongSize, out double expectedShortSize))
                        {
                            // Revit lengths are in feet, and 304.8 converts them to millimetres.
                            // Only the longer side is compared, so orientation does not matter.
                            // For example, an expected long side of 420 mm against a measured 445
                            // mm differs by 25, which exceeds the 20 mm tolerance and switches to
                            // FitToPage.
                            double w = (titleBlockBB.Max.X - titleBlockBB.Min.X) * 304.8;
                            double h = (titleBlockBB.Max.Y - titleBlockBB.Min.Y) * 304.8;
                            if (Math.Abs(Math.Max(w, h) - expectedLongSize) > 20.0) // Допуск 20мм
                            {
                                needsManualZoom = true;
                            }
                        }

                        PrintManager pm = _doc.PrintManager;
                        pm.SelectNewPrintDriver(printerName);
                        pm.PrintRange = PrintRange.Current;
                        PrintSetup ps = pm.PrintSetup;
                        // Switching to the in-session setting lets the parameters below be edited
                        // without altering any named setting.
                        ps.CurrentPrintSetting = ps.InSession;
                        PrintParameters param = ps.CurrentPrintSetting.PrintParameters;

                        // With a matched paper size the sheet prints at 100% unless the title
                        // block mismatch above flagged it. Without a match it always fits to the
                        // page.
                        if (TryApplyPaperSize(pm, param, currentFormat))
                        {
                            // Устанавливаем корректный тип масштаба
                            param.ZoomType = needsManualZoom ? ZoomType.FitToPage : ZoomType.Zoom;
                            param.Zoom = 100;
                            param.PaperPlacement = PaperPlacementType.Center;
                        }
                        else
                        {
                            param.ZoomType = ZoomType.FitToPage;
                            param.PaperPlacement = PaperPlacementType.Center;
                        }

                        // An orientation failure is ignored, leaving whatever orientation the
                        // setting already had.
                        try { param.PageOrientation = DetectOrientation(sheet, currentFormat); } catch { }
                        
                        param.HideCropBoundaries = true;
                        param.HideScopeBoxes = true;
                        param.HideReforWorkPlanes = true;
                        param.HideUnreferencedViewTags = true;

                        // Any mode other than Color or Grayscale maps to black lines.
                        try { param.ColorDepth = colorMode == PdfColorMode.Color ? ColorDepthType.Color : (colorMode == PdfColorMode.Grayscale ? ColorDepthType.GrayScale : ColorDepthType.BlackLine); } catch { }

                        try 
                        { 
                            // The old temporary setting is deleted first so SaveAs can reuse the
                            // name. A failure anywhere in this block leaves the in-session setting
                            // in use.
                            DeletePrintSettingIfExists(TempSettingName);
                            ps.SaveAs(TempSettingName);
                            var setting = FindPrintSetting(TempSettingName);
                            if (setting != null) ps.CurrentPrintSetting = setting;
                        } catch { }

                        pm.PrintToFile = true;
                        // This is the same path that WaitForFile checks for PDF24 output.
                        pm.PrintToFileName = Path.Combine(workingFolder, sanitizedSheetName + ".pdf");
                        pm.Apply();
                        pm.SubmitPrint();
                        t.RollBack(); 
                    }

                    // Only PDF24 output is verified on disk; other printers count as successful as
                    // soon as the job is submitted.
                    if (isPdf24)
                    {
                        string expectedFile = Path.Combine(workingFolder, sanitizedSheetName + ".pdf");
                        if (WaitForFile(expectedFile))
                        {
                            resultFiles.Add(expectedFile);
                            WriteLog($"Успешно: {sanitizedSheetName}");
                            successCount++;
                        }
                        else
                        {
                            WriteLog($"[ОШИБКА] Файл не готов или занят: {sanitizedSheetName}");
                            warnings.Add($"[ОШИБКА] Файл не создан: Лист {sheet.SheetNumber}");
                        }
                    }
                    else { WriteLog($"Отправлено на сторонний принтер: {sanitizedSheetName}"); successCount++; }
                }

                // The last sheet is still open here if it was not open originally. The first
                // originally open view is activated first, so the sheet is not active when it is
                // closed. An id of 0 comes from FirstOrDefault on an empty list and skips
                // re-activation.
                if (previousSheetToClose != null)
                {
                    long activeOriginalId = originalOpenViews.FirstOrDefault();
                    if (activeOriginalId != 0)
                    {
                        View? originalView = _doc.GetElement(ElementIdCompat.FromInt64(activeOriginalId)) as View;
                        if (originalView != null && _uiDoc.ActiveView.Id != originalView.Id) _uiDoc.ActiveView = originalView;
                    }
                    _uiDoc.GetOpenUIViews().FirstOrDefault(v => ElementIdCompat.ToInt64(v.ViewId) == ElementIdCompat.ToInt64(previousSheetToClose.Id))?.Close();
                }

                // Runs in its own committed transaction after all per-sheet transactions have
                // rolled back.
                CleanupTempPrintSetting();

                // Only files confirmed by WaitForFile are merged. The single files are deleted
                // only when MergeFiles reports that the joined file exists, and delete errors are
                // ignored.
                if (merge && isPdf24 && resultFiles.Any())
                {
                    if (progressCallback != null) progressCallback.Invoke(total, total, "Склейка файлов в один документ...");
                    WriteLog("Склейка файлов PDF24...");
                    string finalPath = Path.Combine(outputFolder, baseFileName + ".pdf");
                    if (MergeFiles(resultFiles, finalPath))
                        foreach (var f in resultFiles) { try { if (File.Exists(f)) File.Delete(f); } catch { } }
                }
                else if (merge && !isPdf24)
                {
                    WriteLog("[ВНИМАНИЕ] Сторонний принтер не поддерживает объединение.");
                    warnings.Add("Внимание: Сторонний принтер не поддерживает объединение листов.");
                }
            }
            finally { pdf24Registry?.RestoreOriginalSettings(); }
            return successCount;
        }

        /// <summary>
        /// Exports all sheets in one Export call, with the corner marks added inside a transaction
        /// that is rolled back afterwards. On success it returns sheets.Count. Any exception is
        /// logged, added to warnings and turns into 0, so a partial result is never counted.
        /// </summary>
        private int ExportViaRevitPdf(List<Tuple<ViewSheet, string>> sheets, string outputFolder, string baseFileName, bool merge, PdfColorMode colorMode, List<string> warnings, Action<int, int, string>? progressCallback = null)
        {
            if (!Directory.Exists(outputFolder)) Directory.CreateDirectory(outputFolder);
            try
            {
                // Progress is reported as a single 0-of-1 step here and 1-of-1 at the end, since
                // the export is one call.
                if (progressCallback != null) progressCallback.Invoke(0, 1, $"Экспорт {sheets.Count} листов (Встроенный PDF Revit)...");
                var sheetIds = sheets.Select(t => t.Item1.Id).ToList();
                var options = new PDFExportOptions
                {
                    Combine = merge,
                    FileName = merge ? baseFileName : string.Empty,
                    ZoomType = ZoomType.Zoom,
                    ZoomPercentage = 100,
                    PaperPlacement = PaperPlacementType.Center,
                    HideCropBoundaries = true,
                    HideScopeBoxes = true,
                    HideReferencePlane = true,
                    HideUnreferencedViewTags = true,
                    AlwaysUseRaster = false
                };

                switch (colorMode)
                {
                    case PdfColorMode.Color: options.ColorDepth = ColorDepthType.Color; break;
                    case PdfColorMode.Grayscale: options.ColorDepth = ColorDepthType.GrayScale; break;
                    default: options.ColorDepth = ColorDepthType.BlackLine; break;
                }

                using (Transaction t = new Transaction(_doc, "bim-helper PDF"))
                {
                    t.Start();
                    foreach (var tuple in sheets)
                    {
                        CenterPrintAreaToTitleBlock(tuple.Item1);
                    }
                    // A false result is turned into an exception so it follows the same catch path
                    // as other failures.
                    if (!_doc.Export(outputFolder, sheetIds, options)) throw new InvalidOperationException("Revit не выполнил экспорт листов");
                    t.RollBack();
                }

                if (progressCallback != null) progressCallback.Invoke(1, 1, "Генерация завершена.");
                WriteLog($"--- ЭКСПОРТ REVIT PDF ЗАВЕРШЕН ---");
                return sheets.Count;
            }
            catch (Exception ex)
            {
                WriteLog($"[КРИТИЧЕСКАЯ ОШИБКА] Revit PDF: {ex.Message}");
                _logger?.Error($"Revit PDF: {ex.Message}");
                warnings.Add($"Критическая ошибка Revit PDF: {ex.Message}");
                return 0;
            }
        }
        
        /// <summary>
        /// Makes the sheet's content extents symmetric around the title block centre by drawing two
        /// tiny detail lines at mirrored corners, and returns the title block box in sheet
        /// coordinates. It returns null when there is no title block or no box. It creates
        /// elements, so callers must have a transaction open.
        /// </summary>
        private BoundingBoxXYZ? CenterPrintAreaToTitleBlock(ViewSheet sheet)
        {
            // Only the first title block found on the sheet is used.
            FamilyInstance? titleBlock = new FilteredElementCollector(_doc, sheet.Id)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>()
                .FirstOrDefault();

            if (titleBlock == null) return null;

            // 1. Получаем габарит самой рамки (Anchor)
            BoundingBoxXYZ? tbBB = titleBlock.get_BoundingBox(sheet);
            if (tbBB == null) return null;

            // 2. Надежный способ - собираем габариты ВСЕХ элементов на листе (кроме сам листа)
            List<Element> elementsOnSheet = new FilteredElementCollector(_doc, sheet.Id)
                .WhereElementIsNotElementType()
                .Excluding(new[] { sheet.Id })
                .ToList();

            // The box starts as the title block and grows to include every non-type element on the
            // sheet except the sheet itself.
            double minX = tbBB.Min.X;
            double minY = tbBB.Min.Y;
            double maxX = tbBB.Max.X;
            double maxY = tbBB.Max.Y;

            foreach (Element el in elementsOnSheet)
            {
                BoundingBoxXYZ? bb = el.get_BoundingBox(sheet);
                if (bb != null)
                {
                    if (bb.Min.X < minX) minX = bb.Min.X;
                    if (bb.Min.Y < minY) minY = bb.Min.Y;
                    if (bb.Max.X > maxX) maxX = bb.Max.X;
                    if (bb.Max.Y > maxY) maxY = bb.Max.Y;
                }
            }

            // 3. Находим центр рамки
            XYZ center = new XYZ((tbBB.Min.X + tbBB.Max.X) / 2.0, (tbBB.Min.Y + tbBB.Max.Y) / 2.0, 0.0);

            // 4. Находим насколько ушли габариты от центра (влево, вправо, вверх, вниз)
            double leftDist = center.X - minX;
            double rightDist = maxX - center.X;
            double bottomDist = center.Y - minY;
            double topDist = maxY - center.Y;

            // 5. Зеркалим, чтобы центр рамки стал центром габаритов
            double newHalfWidth = Math.Max(leftDist, rightDist);
            double newHalfHeight = Math.Max(bottomDist, topDist);

            // Example: a title block from (0,0) to (2,1) has centre (1,0.5). If a viewport reaches
            // x=2.4, rightDist is 1.4 and leftDist is 1, so the half width is 1.4, giving min x
            // -0.4 and max x 2.4.
            XYZ min = new XYZ(center.X - newHalfWidth, center.Y - newHalfHeight, 0.0);
            XYZ max = new XYZ(center.X + newHalfWidth, center.Y + newHalfHeight, 0.0);

            // Each line is 0.01 ft long and points inward from its corner, so it stays inside the
            // computed box. A failure is only logged, and the title block box is still returned.
            try
            {
                // Добавляем зеркальные угловые метки, чтобы габариты листа стали симметричны
                DetailCurve dc1 = _doc.Create.NewDetailCurve(sheet, Line.CreateBound(min, min + new XYZ(0.01, 0, 0)));
                DetailCurve dc2 = _doc.Create.NewDetailCurve(sheet, Line.CreateBound(max, max - new XYZ(0.01, 0, 0)));
                
                // Looks up a graphics style by a fixed category id; if none is found, the lines
                // keep their default style.
                GraphicsStyle? invStyle = new FilteredElementCollector(_doc).OfClass(typeof(GraphicsStyle))
                    .Cast<GraphicsStyle>()
                    .FirstOrDefault(gs => gs.GraphicsStyleCategory != null && 
                                          ElementIdCompat.ToInt64(gs.GraphicsStyleCategory.Id) == -2000064L);
                
                if (invStyle != null) 
                {
                    dc1.LineStyle = invStyle;
                    dc2.LineStyle = invStyle;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"Ошибка выравнивания: {ex.Message}");
            }

            return tbBB;
        }

        private void DeletePrintSettingIfExists(string name)
        {
            // Deletes the first case-insensitive name match; errors are swallowed, which also
            // covers calls made without an open transaction.
            try { var s = FindPrintSetting(name); if (s != null) _doc.Delete(s.Id); } catch { }
        }

        private PrintSetting? FindPrintSetting(string name)
        {
            try { return new FilteredElementCollector(_doc).OfClass(typeof(PrintSetting)).Cast<PrintSetting>().FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
            catch { return null; }
        }

        private void CleanupTempPrintSetting()
        {
            try { using (Transaction t = new Transaction(_doc, "Cleanup")) { t.Start(); DeletePrintSettingIfExists(TempSettingName); t.Commit(); } } catch { }
        }

        /// <summary>
        /// Only formats that SheetFormatDetector can size get a paper size; the short side is
        /// passed before the long side.
        /// </summary>
        private void EnsurePaperSizeExists(string printerName, string? selectedFormat)
        {
            if (string.IsNullOrWhiteSpace(selectedFormat)) return;
            string format = selectedFormat!.ToUpperInvariant();
            if (SheetFormatDetector.TryGetFormatSize(format, out double longMm, out double shortMm))
                PaperSizeCreator.Create(printerName, format, shortMm, longMm);
        }

        /// <summary>
        /// Tries strategies in order and stops at the first hit: exact name, the name with an "ISO
        /// " prefix, the format as a standalone token, a plain substring for formats containing X,
        /// then a name holding both side lengths. It returns true only if assigning the paper size
        /// also succeeds.
        /// </summary>
        private bool TryApplyPaperSize(PrintManager pm, PrintParameters param, string? selectedFormat)
        {
            if (pm == null || string.IsNullOrWhiteSpace(selectedFormat)) return false;
            string normalized = selectedFormat!.ToUpperInvariant().Trim();
            PaperSize? match = null;
            foreach (PaperSize ps in pm.PaperSizes) { if (string.Equals((ps?.Name ?? "").Trim(), normalized, StringComparison.OrdinalIgnoreCase)) { match = ps; break; } }
            if (match == null) foreach (PaperSize ps in pm.PaperSizes) { if (string.Equals((ps?.Name ?? "").Trim(), "ISO " + normalized, StringComparison.OrdinalIgnoreCase)) { match = ps; break; } }
            // The lookarounds stop partial tokens from matching: for "A3", "ISO A3 (297 x 420)"
            // matches, but "A30" and "A3X3" do not.
            if (match == null) { string pat = @"(?<![A-Z0-9])" + System.Text.RegularExpressions.Regex.Escape(normalized) + @"(?![A-Z0-9X])"; foreach (PaperSize ps in pm.PaperSizes) { if (System.Text.RegularExpressions.Regex.IsMatch((ps?.Name ?? "").ToUpperInvariant(), pat)) { match = ps; break; } } }
            if (match == null && normalized.Contains("X")) { foreach (PaperSize ps in pm.PaperSizes) { if ((ps?.Name ?? "").ToUpperInvariant().Contains(normalized)) { match = ps; break; } } }
            if (match == null && SheetFormatDetector.TryGetFormatSize(normalized, out double longMm, out double shortMm))
            {
                // Lengths are truncated to whole millimetres and tried in both orders; for sides
                // 297 and 420 the patterns "297.*420" and "420.*297" both match "420 x 297 mm".
                string patL = $@"{(int)shortMm}.*{(int)longMm}", patS = $@"{(int)longMm}.*{(int)shortMm}";
                foreach (PaperSize ps in pm.PaperSizes) { if (System.Text.RegularExpressions.Regex.IsMatch(ps?.Name ?? "", patL) || System.Text.RegularExpressions.Regex.IsMatch(ps?.Name ?? "", patS)) { match = ps; break; } }
            }
            if (match != null) { try { param.PaperSize = match; return true; } catch { return false; } }
            return false;
        }

        /// <summary>
        /// Uses the instance width and height parameters, falling back to the type's parameters. It
        /// returns Landscape when width exceeds height, and also when no title block or parameter
        /// is found or an error occurs.
        /// </summary>
        private PageOrientationType DetectOrientation(ViewSheet sheet, string? selectedFormat)
        {
            try {
                FamilyInstance? tb = new FilteredElementCollector(_doc, sheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().FirstOrDefault();
                if (tb != null) {
                    var widthParam = tb.get_Parameter(BuiltInParameter.SHEET_WIDTH) ?? tb.Symbol.get_Parameter(BuiltInParameter.SHEET_WIDTH);
                    var heightParam = tb.get_Parameter(BuiltInParameter.SHEET_HEIGHT) ?? tb.Symbol.get_Parameter(BuiltInParameter.SHEET_HEIGHT);
                    if (widthParam != null && heightParam != null) return widthParam.AsDouble() > heightParam.AsDouble() ? PageOrientationType.Landscape : PageOrientationType.Portrait;
                }
            }
            catch { }
            return PageOrientationType.Landscape;
        }

        /// <summary>
        /// Blank input becomes "A4". Cyrillic А and Х are replaced with Latin letters before
        /// upper-casing, so "а3" gives "A3" and "А2х3" gives "A2X3".
        /// </summary>
        private static string NormalizeFormat(string? v) => string.IsNullOrWhiteSpace(v) ? "A4" : v.Trim().Replace('А', 'A').Replace('а', 'a').Replace('Х', 'X').Replace('х', 'x').ToUpperInvariant();
        /// <summary>
        /// Every invalid file-name character becomes an underscore, so "A-101_Plan/Level 1" becomes
        /// "A-101_Plan_Level 1".
        /// </summary>
        private static string SanitizeFileName(string name) { foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_'); return name.Trim(); }

        /// <summary>
        /// Polls up to 60 times at 500 ms, about 30 seconds in total. A file counts as ready only
        /// when it exists, is non-empty and can be opened exclusively, which means the writer has
        /// released it. Returns false on timeout.
        /// </summary>
        private bool WaitForFile(string path)
        {
            for (int i = 0; i < 60; i++) {
                if (File.Exists(path) && new FileInfo(path).Length > 0) { try { using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) return true; } catch (IOException) { } }
                Thread.Sleep(500);
            }
            return false;
        }

        /// <summary>
        /// Looks for the tool in the 64-bit and then the 32-bit program folder and joins the files
        /// in list order into output. It waits for the process to exit plus another half second,
        /// then returns whether output exists. It returns false if the tool is not found.
        /// </summary>
        private bool MergeFiles(List<string> files, string output)
        {
            string? pdf24 = @"C:\Program Files\PDF24\pdf24-DocTool.exe"; if (!File.Exists(pdf24!)) pdf24 = @"C:\Program Files (x86)\PDF24\pdf24-DocTool.exe";
            if (File.Exists(pdf24))
            {
                string args = "-noProgress -join -profile \"default/good\" -outputFile \"" + output + "\" " + string.Join(" ", files.Select(f => "\"" + f + "\""));
                var psi = new System.Diagnostics.ProcessStartInfo(pdf24!, args) { WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden };
                using (var process = System.Diagnostics.Process.Start(psi)) process?.WaitForExit();
                Thread.Sleep(500);
                return File.Exists(output);
            }
            return false;
        }
    }
}
