/*
 * Loads and saves the saved sheet set settings as one indented JSON file at
 * AppPaths.SheetExportConfig, appending failures to the sheet export log instead of throwing. Load
 * returns an empty config when the file is missing, unreadable or holds JSON null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using prileren.Core.Features.SheetExport.Models;

namespace prileren.Core.Features.SheetExport.Services
{
    /// <summary>Чтение и запись сохранённых настроек экспорта листов (AppPaths.SheetExportConfig)</summary>
    public static class SheetExportConfigService
    {
        /// <summary>Загружает настройки; если файла нет или он не читается — пустые настройки</summary>
        public static SheetExportConfig Load()
        {
            try
            {
                if (File.Exists(AppPaths.SheetExportConfig))
                {
                    var config = JsonConvert.DeserializeObject<SheetExportConfig>(File.ReadAllText(AppPaths.SheetExportConfig));
                    // A file containing just null deserializes to null, which is replaced by an
                    // empty config below.
                    if (config != null) return config;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"[ОШИБКА] Не удалось прочитать настройки: {ex.Message}");
            }
            return new SheetExportConfig();
        }

        public static void Save(List<SheetSetData> sets)
        {
            try
            {
                AppPaths.EnsureDirectories();
                // A null list is saved as an empty Sets array, so the file written here always
                // carries Sets.
                var config = new SheetExportConfig { Sets = sets ?? new List<SheetSetData>() };
                File.WriteAllText(AppPaths.SheetExportConfig, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
            catch (Exception ex)
            {
                WriteLog($"[ОШИБКА] Не удалось сохранить настройки: {ex.Message}");
            }
        }

        /// <summary>
        /// Called from catch blocks whose callers expect no exception, so its own errors are
        /// swallowed.
        /// </summary>
        private static void WriteLog(string message)
        {
            try
            {
                AppPaths.EnsureDirectories();
                File.AppendAllText(AppPaths.SheetExportLog, $"{DateTime.Now:HH:mm:ss} | {message}{Environment.NewLine}");
            }
            catch { }
        }
    }
}
