/*
 * Compares a server version file with the running assembly's version and, when newer, downloads a
 * ZIP package into a fresh temp folder, extracts it and checks that it holds net48 or
 * net8.0-windows output. On success the extracted path and server info are kept in static
 * properties, which LaunchUpdater passes to the external updater with the target add-in folder and
 * the current process id. CheckAndDownloadAsync must succeed before LaunchUpdater does anything;
 * CheckAndPrepareUpdateAsync runs both in that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace prileren.Core.Services
{
    /// <summary>
    /// Менеджер обновлений.
    /// Скачивает и проверяет пакет, сохраняет путь для Updater.exe.
    /// </summary>
    public class UpdateManager
    {
        /// <summary>
        /// Serialises log writes; _isFirstLog makes the first line of each process run overwrite
        /// the previous log and later lines append.
        /// </summary>
        private static readonly object _logLock = new object();
        private static bool _isFirstLog = true;

        /// <summary>
        /// Version of the running add-in assembly, used as the baseline for comparison.
        /// </summary>
        public static Version CurrentVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>Путь к распакованному пакету (для запуска Updater.exe)</summary>
        public static string PendingUpdatePath { get; private set; }

        /// <summary>Информация о скачанном обновлении</summary>
        public static UpdateInfo PendingUpdateInfo { get; private set; }

        private static string LogPath => AppPaths.UpdateLog;

        private static void Log(string msg)
        {
            try
            {
                AppPaths.EnsureDirectories();
                lock (_logLock)
                {
                    string line = $"{DateTime.Now:HH:mm:ss} | {msg}{Environment.NewLine}";
                    if (_isFirstLog)
                    {
                        File.WriteAllText(LogPath, line);
                        _isFirstLog = false;
                    }
                    else
                    {
                        File.AppendAllText(LogPath, line);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Проверяет наличие обновления и (если есть) скачивает его.
        /// Возвращает UpdateInfo, если пакет скачан и подготовлен к обновлению.
        /// Возвращает null, если обновления нет или произошла ошибка.
        /// </summary>
        public async Task<UpdateInfo> CheckAndDownloadAsync()
        {
            // Every failure, including network errors, a malformed version string or extraction
            // errors, is logged and returns null.
            try
            {
                Log($"Проверка обновлений. Текущая версия: {CurrentVersion}");
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) })
                {
                    // 1. Получаем version.json
                    string versionJson = await client.GetStringAsync(Constants.UpdateJsonUrl);
                    var serverInfo = JsonConvert.DeserializeObject<UpdateInfo>(versionJson);
                    if (serverInfo == null || string.IsNullOrWhiteSpace(serverInfo.Version))
                    {
                        Log("Сервер вернул пустой ответ");
                        return null;
                    }

                    // new Version throws on a malformed string, which the outer catch turns into
                    // null.
                    var serverVersion = new Version(serverInfo.Version);
                    Log($"Версия на сервере: {serverVersion}");
                    if (serverVersion <= CurrentVersion)
                    {
                        Log("Обновление не требуется");
                        return null;
                    }

                    Log($"Доступно обновление {serverInfo.Version}! Скачиваем...");

                    // 2. Готовим временную папку
                    string tempRoot = Path.Combine(Path.GetTempPath(), "prileren_Update");
                    string zipPath = Path.Combine(tempRoot, "update.zip");
                    string extractPath = Path.Combine(tempRoot, "Extracted");

                    // The whole temp folder is deleted first so FileMode.CreateNew and
                    // ExtractToDirectory never meet existing files.
                    if (Directory.Exists(tempRoot)) Directory.Delete(tempRoot, true);
                    Directory.CreateDirectory(extractPath);

                    // 3. Скачиваем ZIP
                    using (var response = await client.GetAsync(serverInfo.DownloadUrl))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Log($"Ошибка скачивания: HTTP {(int)response.StatusCode}");
                            return null;
                        }
                        // The response body is streamed straight to disk.
                        using (var fs = new FileStream(zipPath, FileMode.CreateNew))
                            await response.Content.CopyToAsync(fs);
                    }
                    Log($"Скачан ZIP: {new FileInfo(zipPath).Length} байт");

                    // 4. Распаковываем
                    ZipFile.ExtractToDirectory(zipPath, extractPath);
                    Log($"Распакован в {extractPath}");

                    // 5. Проверяем наличие нужных папок
                    bool has48 = Directory.Exists(Path.Combine(extractPath, "net48"));
                    bool has8 = Directory.Exists(Path.Combine(extractPath, "net8.0-windows"));
                    // At least one framework folder must exist, otherwise the package is rejected
                    // and nothing is marked pending.
                    if (!has48 && !has8)
                    {
                        Log("ОШИБКА: в архиве нет ни net48, ни net8.0-windows. Пакет собран неправильно.");
                        return null;
                    }

                    // 6. Сохраняем состояние
                    PendingUpdatePath = extractPath;
                    PendingUpdateInfo = serverInfo;

                    return serverInfo;
                }
            }
            catch (Exception ex)
            {
                Log($"Ошибка: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Запускает Updater.exe для применения уже скачанных файлов.
        /// Вызывать только если PendingUpdatePath не пуст.
        /// </summary>
        public static void LaunchUpdater()
        {
            // Without a prepared package the call only logs and returns.
            if (string.IsNullOrEmpty(PendingUpdatePath))
            {
                Log("LaunchUpdater: нет скачанного обновления");
                return;
            }

            // The updater executable is expected next to this assembly.
            string dllPath = Assembly.GetExecutingAssembly().Location;
            string clientDir = Path.GetDirectoryName(dllPath);
            string updaterPath = Path.Combine(clientDir, Constants.UpdaterExeName);

            if (!File.Exists(updaterPath))
            {
                Log($"ОШИБКА: Updater.exe не найден в {clientDir}");
                return;
            }

            // Папка надстройки: над net48 / net8.0-windows, как в пакете
            string dirName = Path.GetFileName(clientDir);
            // When the assembly sits in a net48 or net8.0-windows folder the target is its parent,
            // e.g. ...\Addin\net48 gives ...\Addin, matching the package layout.
            string targetDir = dirName == "net48" || dirName == "net8.0-windows" ? Path.GetDirectoryName(clientDir) : clientDir;

            // The current process id is passed to the updater as its third argument.
            int revitPid = Process.GetCurrentProcess().Id;
            Log($"Запуск Updater: package={PendingUpdatePath}, target={targetDir}, pid={revitPid}");

            // Paths are quoted so spaces survive argument parsing; a failure to start the process
            // is not caught here.
            Process.Start(new ProcessStartInfo
            {
                FileName = updaterPath,
                Arguments = $"\"{PendingUpdatePath}\" \"{targetDir}\" {revitPid}",
                UseShellExecute = false,
                CreateNoWindow = false
            });
        }

        /// <summary>
        /// Полный цикл проверки, скачивания и запуска Updater.exe.
        /// </summary>
        public async Task CheckAndPrepareUpdateAsync()
        {
            // LaunchUpdater runs only when a package was downloaded and validated in this call.
            var info = await CheckAndDownloadAsync();
            if (info != null)
            {
                LaunchUpdater();
            }
        }
    }
}
