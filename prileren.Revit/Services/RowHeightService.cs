/*
 * Sets one fixed 8 mm height on the body rows of a schedule inside its own transaction, and
 * appends start, result and error lines to a text log. FixScheduleRowHeight starts and commits the
 * transaction itself, and Revit allows only one open transaction on a document. The Log helper
 * serializes writes through a static lock and swallows any file error.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using prileren.Core;

namespace prileren.Revit.Services;

/// <summary>
/// Фиксация высоты строк тела спецификации (8 мм).
/// </summary>
public class RowHeightService
{
    private const double RowHeightMm = 8.0;
    private static readonly object _logLock = new object();

    public void FixScheduleRowHeight(Document doc, ViewSchedule schedule)
    {
        Log($"Спецификация \"{schedule.Name}\": начало");
        try
        {
            // Revit stores lengths in internal units (feet), so 8 mm becomes 8 / 304.8 ≈ 0.02625
            // before it is assigned.
            double height = UnitUtils.ConvertToInternalUnits(RowHeightMm, UnitTypeId.Millimeters);
            int count = 0;

            using (Transaction t = new Transaction(doc, "bim-helper: Строки 8 мм"))
            {
                t.Start();

                schedule.RowHeightOverride = RowHeightOverrideOptions.All;
                schedule.RowHeight = height;
                TableSectionData body = schedule.GetTableData().GetSectionData(SectionType.Body);
                // This is the body row count read after the change, used only for the log. It is
                // not a count of rows whose height actually differed.
                count = body.NumberOfRows;

                t.Commit();
            }

            Log($"Спецификация \"{schedule.Name}\": строк изменено: {count} (высота {RowHeightMm} мм)");
        }
        catch (Exception ex)
        {
            Log($"Спецификация \"{schedule.Name}\": ОШИБКА {ex.Message}");
            // The error is rethrown after logging so the caller still sees it. The using block has
            // already disposed the uncommitted transaction, which rolls the change back.
            throw;
        }
    }

    private static void Log(string message)
    {
        try
        {
            lock (_logLock)
            {
                Directory.CreateDirectory(AppPaths.RowHeightDir);
                // Any failure to create the folder or write the line is ignored, so logging can
                // never break the row-height operation.
                File.AppendAllText(AppPaths.RowHeightLog, $"[{DateTime.Now:dd.MM.yyyy HH:mm:ss}] {message}{Environment.NewLine}");
            }
        }
        catch { }
    }
}
