/*
 * Persists the batch model export state as indented JSON in one file, whose path is fixed at
 * construction and defaults to AppPaths.ModelExportState. Load and Save hand that path to
 * LoadFromFile and SaveToFile, which stay public so any other path can be read or written
 * directly. Neither lets an I/O or JSON error escape: the failure is appended to the model export
 * log, and a failed read yields a fresh empty state.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using prileren.Core.Settings;

namespace prileren.Core.Features.ModelExport.Settings
{
    /// <summary>Хранилище состояния экспорта моделей в JSON (по умолчанию AppPaths.ModelExportState)</summary>
    public class JsonBatchExporterStateRepository : IBatchExporterStateRepository
    {
        private readonly string _filePath;

        /// <summary>
        /// The parameterless form chains to the path overload, so the default location is read
        /// once, when the object is built.
        /// </summary>
        public JsonBatchExporterStateRepository() : this(AppPaths.ModelExportState)
        {
        }

        public JsonBatchExporterStateRepository(string filePath)
        {
            _filePath = filePath;
        }

        public BatchExporterState Load() => LoadFromFile(_filePath);

        public void Save(BatchExporterState state) => SaveToFile(state, _filePath);

        /// <summary>Читает состояние из файла; если файла нет или он не читается — новое пустое состояние</summary>
        public BatchExporterState LoadFromFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    var state = JsonConvert.DeserializeObject<BatchExporterState>(File.ReadAllText(filePath));
                    // A file holding only the JSON literal null deserializes to null; falling
                    // through replaces it with a new state instead of returning null.
                    if (state != null) return state;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"[ОШИБКА] Не удалось прочитать состояние {filePath}: {ex.Message}");
            }
            return new BatchExporterState();
        }

        public void SaveToFile(BatchExporterState state, string filePath)
        {
            // A null state is ignored, so an existing file is left as it was rather than
            // overwritten.
            if (state == null) return;
            try
            {
                var dir = Path.GetDirectoryName(filePath);
                // A bare file name has an empty directory part, so creation is skipped and the
                // file is written relative to the current working directory.
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(filePath, JsonConvert.SerializeObject(state, Formatting.Indented));
            }
            catch (Exception ex)
            {
                WriteLog($"[ОШИБКА] Не удалось сохранить состояние {filePath}: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs inside the catch blocks above, so its own failures are swallowed to keep those
        /// methods from throwing.
        /// </summary>
        private static void WriteLog(string message)
        {
            try
            {
                AppPaths.EnsureDirectories();
                File.AppendAllText(AppPaths.ModelExportLog, $"{DateTime.Now:HH:mm:ss} | {message}{Environment.NewLine}");
            }
            catch { }
        }
    }
}
