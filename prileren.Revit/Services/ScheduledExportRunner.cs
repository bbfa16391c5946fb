/*
 * Runs a batch export task named on Revit's command line. GetTaskPath pulls the task file path out
 * of the arguments. Run reads that JSON file, passes the task to RevitBatchExportService, builds a
 * text report, writes it to the scheduler log and, if both credentials are present, sends it to
 * Telegram. Failures in these steps are logged, not thrown. Afterwards the process may be killed
 * if the task asks for it, so code after Run does not execute in that case.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using prileren.Core;
using prileren.Core.Models;
using prileren.Core.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace prileren.Revit.Services
{
    /// <summary>
    /// Экспорт по расписанию: Revit, запущенный задачей Windows с /prileren_task:"&lt;json&gt;" (BatchExportViewModel.RegisterTask),
    /// выполняет задачу, пишет журнал в AppPaths.SchedulerLog и отправляет итог в Telegram
    /// </summary>
    public static class ScheduledExportRunner
    {
        private const string TaskArgument = "/prileren_task:";

        /// <summary>Путь к файлу задачи из командной строки Revit; null — Revit запущен без задачи</summary>
        public static string GetTaskPath(string[] args)
        {
            // Matching is case-insensitive and only the first matching argument counts. Null args
            // or no match give null. For example, /PRILEREN_TASK:"C:\t.json" yields C:\t.json.
            string arg = args?.FirstOrDefault(a => a.StartsWith(TaskArgument, StringComparison.OrdinalIgnoreCase));
            // Trim only strips quote characters at both ends; quotes inside the path stay.
            return arg?.Substring(TaskArgument.Length).Trim('"');
        }

        /// <summary>Выполняет задачу; закрывает Revit, если так задано в задаче</summary>
        public static BatchExportSummary Run(UIApplication uiApp, string taskPath)
        {
            BatchExportTask task = null;
            BatchExportSummary summary = null;
            try
            {
                Log($"Запуск задачи: {taskPath}");
                // A missing file or invalid JSON throws here and goes to the catch with task and
                // summary still null. In that case Revit is not closed and null is returned.
                task = JsonConvert.DeserializeObject<BatchExportTask>(File.ReadAllText(taskPath));

                summary = new RevitBatchExportService(uiApp, new FileBatchExportLogger()).Export(task);
                // Duration is derived here from the service's start and finish times.
                summary.Duration = summary.FinishedAt - summary.StartedAt;

                // The hh format shows only the hours part of the TimeSpan and drops whole days.
                // For example, 25 h 30 min prints as 01:30:00.
                string report = $"bim-helper: экспорт по расписанию ({Path.GetFileNameWithoutExtension(taskPath)})\n" +
                                $"Моделей: {summary.TotalModels}\nRVT: {summary.RvtExported}, NWC: {summary.NwcExported}, IFC: {summary.IfcExported}\n" +
                                $"Время: {summary.Duration:hh\\:mm\\:ss}\n" +
                                (summary.Errors.Any() ? $"Ошибки ({summary.Errors.Count}):\n" + string.Join("\n", summary.Errors) : "Успешно");
                Log(report);

                if (!string.IsNullOrWhiteSpace(task.TelegramToken) && !string.IsNullOrWhiteSpace(task.TelegramChatId))
                {
                    // The async send is waited on synchronously, so the calling thread blocks
                    // until Telegram answers. False means the message did not go out.
                    bool sent = new TelegramSender(task.TelegramToken, task.TelegramChatId).SendMessageAsync(report).GetAwaiter().GetResult();
                    Log(sent ? "Отчёт отправлен в Telegram" : "Не удалось отправить отчёт в Telegram");
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() logs the type, message and stack trace. If the failure happened
                // after Export, the already filled summary is still returned.
                Log($"Ошибка выполнения задачи: {ex}");
            }

            // Closing depends only on the task having been read, so it happens even when export or
            // reporting failed. Kill ends the process at once, and the summary is never returned.
            if (task != null && task.CloseRevitAfterFinish)
            {
                Log("Закрытие Revit");
                Process.GetCurrentProcess().Kill();
            }
            return summary;
        }

        private static void Log(string message)
        {
            try
            {
                AppPaths.EnsureDirectories();
                File.AppendAllText(AppPaths.SchedulerLog, $"[{DateTime.Now:dd.MM.yyyy HH:mm:ss}] {message}{Environment.NewLine}");
            }
            catch { }
        }
    }
}
