using System;
using System.IO;

namespace prileren.Core
{
    /// <summary>
    /// Единый источник правды для всех путей PrileRen.
    /// Формат: %AppData%\bim-helper\...
    /// </summary>
    public static class AppPaths
    {
        /// <summary>
        /// Корневая папка PrileRen: %AppData%\bim-helper
        /// </summary>
        public static string RootDir
        {
            // Recomputed on every access, so every path below follows the current ApplicationData
            // folder. None of these properties creates a folder.
            get
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appData, "bim-helper");
            }
        }

        /// <summary>
        /// Папка логов: %AppData%\bim-helper\logs
        /// </summary>
        public static string LogsDir => Path.Combine(RootDir, "logs");

        /// <summary>
        /// Логи
        /// </summary>
        public static string UpdateLog => Path.Combine(LogsDir, "Update.log");
        public static string DebugLog => Path.Combine(LogsDir, "Debug.log");
        public static string CriticalErrorLog => Path.Combine(LogsDir, "CriticalError.log");

        /// <summary>
        /// Файлы в корне
        /// </summary>
        public static string LicenseFile => Path.Combine(RootDir, ".sysdata");
        public static string TimestampFile => Path.Combine(RootDir, ".timestamp");

        /// <summary>
        /// Папка инструментов: %AppData%\bim-helper\Инструменты
        /// </summary>
        public static string ToolsDir => Path.Combine(RootDir, "Инструменты");

        /// <summary>
        /// Получить папку инструмента по имени: %AppData%\bim-helper\Инструменты\{имя}
        /// </summary>
        public static string ToolDir(string toolName) => Path.Combine(ToolsDir, toolName);

        /// <summary>
        /// Получить папку инструмента с созданием директории
        /// </summary>
        public static string EnsureToolDir(string toolName)
        {
            // The name is combined as given. A rooted name would replace the whole tools path.
            var dir = ToolDir(toolName);
            // CreateDirectory also creates missing parents and does nothing when the folder
            // already exists, so this can be called before every write.
            Directory.CreateDirectory(dir);
            return dir;
        }

        // ── Экспорт модели (Recolor) ────────────────────────────────────

        public static string ModelExportDir => ToolDir("Экспорт модели");
        public static string ModelExportLog => Path.Combine(ModelExportDir, "ModelExport.log");
        public static string ModelExportState => Path.Combine(ModelExportDir, "model_export.json");
        public static string SchedulerLog => Path.Combine(ModelExportDir, "Scheduler.log");
        public static string TasksDir => Path.Combine(ModelExportDir, "Tasks");

        // ── Экспорт листов (Sheet Export) ───────────────────────────────

        public static string SheetExportDir => ToolDir("Экспорт листов");
        public static string SheetExportLog => Path.Combine(SheetExportDir, "SheetExport.log");
        public static string SheetExportConfig => Path.Combine(SheetExportDir, "sheet_export_config.json");

        // ── Менеджер Браузера (SheetMigrator) ──────────────────────────

        public static string BrowserManagerDir => ToolDir("Менеджер Браузера");
        public static string CopySheetsConfig => Path.Combine(BrowserManagerDir, "CopySheetsConfig.json");
        public static string CopyViewsConfig => Path.Combine(BrowserManagerDir, "CopyViewsConfig.json");
        public static string RenumberSheetsConfig => Path.Combine(BrowserManagerDir, "RenumConfig.json");

        // ── Очистка модели (ModelCleanup) ───────────────────────────────
        public static string ModelCleanupDir => ToolDir("Очистка модели");
        public static string ModelCleanupLog => Path.Combine(ModelCleanupDir, "ModelCleanup.log");

        // ── Отделка (Finishing / RoomFinish) ───────────────────────────

        public static string FinishingDir => ToolDir("Отделка");
        public static string FinishTransferConfig => Path.Combine(FinishingDir, "RoomFinishSettings.json");
        public static string FinishScheduleConfig => Path.Combine(FinishingDir, "RoomFinishScheduleSettings.json");
        public static string RoomListConfig => Path.Combine(FinishingDir, "RoomListSettings.json");

        // ── Обращения (Feedback) ───────────────────────────────────────

        public static string FeedbackDir => ToolDir("Обращения");
        public static string FeedbackLog => Path.Combine(FeedbackDir, "Feedback.log");
        public static string FeedbackTempImagesDir => Path.Combine(FeedbackDir, "temp_images");

        // ── Высота строк (8мм) ─────────────────────────────────────────

        public static string RowHeightDir => ToolDir("8мм");
        public static string RowHeightLog => Path.Combine(RowHeightDir, "RowHeight.log");

        /// <summary>
        /// Создаёт папки панели (logs), экспорта модели, экспорта листов и задач.
        /// </summary>
        public static void EnsureDirectories()
        {
            // Only these folders are created here. Other tool folders are created on demand
            // through EnsureToolDir. CreateDirectory builds missing parents itself, so the order
            // of these calls is not load-bearing.
            Directory.CreateDirectory(RootDir);
            Directory.CreateDirectory(LogsDir);
            Directory.CreateDirectory(ModelExportDir);
            Directory.CreateDirectory(SheetExportDir);
            Directory.CreateDirectory(TasksDir);
        }

        /// <summary>
        /// Имя старой корневой папки PrileRen для миграции.
        /// </summary>
        private static readonly string OldRootDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "PrileRen");

        /// <summary>
        /// Миграция данных из старой папки PrileRen в новую bim-helper.
        /// </summary>
        public static void MigrateFromOldPath()
        {
            // Without the old folder nothing happens, not even folder creation.
            if (!Directory.Exists(OldRootDir)) return;

            // File.Copy does not create target folders, so the root, model export and Tasks
            // folders must exist before any copy.
            EnsureDirectories();

            // Файлы в корне
            MigrateFile(Path.Combine(OldRootDir, ".sysdata"), LicenseFile);
            MigrateFile(Path.Combine(OldRootDir, ".timestamp"), TimestampFile);

            // Экспорт модели (Recolor)
            MigrateFile(Path.Combine(OldRootDir, "batch_exporter.json"), ModelExportState);

            // Экспорт листов (PNG maker)
            MigrateFile(Path.Combine(OldRootDir, "sheet_export_config.json"), SheetExportConfig);

            // Tasks (из корня PrileRen в Экспорт модели/Tasks)
            var oldTasks = Path.Combine(OldRootDir, "Tasks");
            if (Directory.Exists(oldTasks))
            {
                // Only top-level *.json files are taken; subfolders and other files stay behind.
                // Old files are copied, never deleted, so a second run only copies what is still
                // missing.
                foreach (var f in Directory.GetFiles(oldTasks, "*.json"))
                    MigrateFile(f, Path.Combine(TasksDir, Path.GetFileName(f)));
            }
        }

        /// <summary>
        /// Copies at most once: an existing target is never overwritten. Any error is swallowed, so
        /// one failed file does not stop the rest of the migration.
        /// </summary>
        private static void MigrateFile(string oldPath, string newPath)
        {
            try
            {
                // For names starting with a dot (.sysdata, .timestamp), SetAttributes replaces the
                // whole attribute set, so the copy ends up marked Hidden only.
                if (File.Exists(oldPath) && !File.Exists(newPath))
                {
                    File.Copy(oldPath, newPath);
                    // Сохраняем hidden-атрибут для скрытых файлов
                    if (Path.GetFileName(newPath).StartsWith("."))
                        File.SetAttributes(newPath, FileAttributes.Hidden);
                }
            }
            catch { }
        }
    }
}
