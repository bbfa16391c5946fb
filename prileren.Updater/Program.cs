/*
 * Copies an unpacked update into one or more plugin folders once the host process has exited, and
 * shows progress in a small window. Main takes the source folder, the target folder and a process
 * ID. It sets up the log file, blocks until that process ends, then builds the form and starts
 * DoUpdate on a background thread once the form is shown. DoUpdate waits for the remaining
 * processes, collects the target folders, copies each source file into each folder with retries,
 * and reports each step through the form's thread-marshalling methods. Log is used from both
 * threads and serialises its writes through one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace prileren.Updater
{
    class Program
    {
        /// <summary>
        /// Log returns without writing while this is null or empty, so nothing is logged before
        /// Main sets it.
        /// </summary>
        private static string _logPath;

        private static readonly object _logLock = new object();

        // Запись в файл
        private static bool _isFirstLog = true; // Флаг первого сообщения

        /// <summary>
        /// Prefixes the message with the local time and tries up to five writes, 500 ms apart. If
        /// all five fail, the line is silently lost, and if it was the first message, the next call
        /// again tries to overwrite the file.
        /// </summary>
        private static void Log(string message)
        {
            if (string.IsNullOrEmpty(_logPath)) return;

            lock (_logLock)
            {
                string logLine = $"{DateTime.Now:HH:mm:ss} | {message}{Environment.NewLine}";

                // Пытаемся записать (с повтором при ошибке блокировки)
                int retries = 5;
                while (retries > 0)
                {
                    try
                    {
                        if (_isFirstLog)
                        {
                            // ПЕРВЫЙ вызов — ПЕРЕЗАПИСЫВАЕМ файл
                            File.WriteAllText(_logPath, logLine);
                            _isFirstLog = false;
                        }
                        else
                        {
                            // ВСЕ ОСТАЛЬНЫЕ вызовы — ДОБАВЛЯЕМ
                            File.AppendAllText(_logPath, logLine);
                        }
                        break;
                    }
                    catch
                    {
                        retries--;
                        // There is no pause after the last failed try, so a write that fails every
                        // time costs four pauses (about 2 s).
                        if (retries > 0) Thread.Sleep(500);
                    }
                }
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Ожидаем аргументы: путь к распакованным файлам, путь к папке назначения, PID Revit
            if (args.Length < 3) return;

            string sourceDir = args[0];
            string targetDir = args[1];
            // A non-numeric PID ends the program silently, before any log file exists.
            if (!int.TryParse(args[2], out int revitPid))
            {
                return;
            }

            // 1. Настраиваем логгер
            string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "bim-helper", "logs");
            // CreateDirectory also creates any missing parent folders under the roaming AppData
            // folder.
            if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);
            _logPath = Path.Combine(logDir, "Update.log");
            
            Log("=====================================");
            Log($"ЗАПУСК ОБНОВЛЕНИЯ. PID: {revitPid}");

            // 2. Ждем завершения процесса Revit
            try
            {
                Log("Ожидание закрытия Revit...");
                // GetProcessById throws ArgumentException when no process has that ID, and the
                // catch treats this as already exited. Other exceptions here are not caught and
                // end Main before any window appears.
                Process.GetProcessById(revitPid).WaitForExit();
            }
            catch (ArgumentException)
            {
                // Процесс уже закрыт - продолжаем
            }

            Thread.Sleep(2000);

            // 3. Запускаем интерфейс прогресса
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            UpdateProgressForm form = new UpdateProgressForm();
            
            var screen = Screen.PrimaryScreen.WorkingArea;
            form.StartPosition = FormStartPosition.Manual;
            // Puts the window's bottom-right corner 15 px inside the primary screen's work area.
            // With the form's 420×200 size on a 1920×1040 work area, it lands at (1485, 825).
            form.Location = new System.Drawing.Point(screen.Right - form.Width - 15, screen.Bottom - form.Height - 15);
            
            Thread workThread = new Thread(() => DoUpdate(form, sourceDir, targetDir));
            // As a background thread, a worker still blocked in a wait or a copy does not keep the
            // process alive after the form closes.
            workThread.IsBackground = true;
            form.Shown += (s, e) => workThread.Start(); // окно создано: SetStatus идёт через Invoke
            
            // Blocks until the form closes, either through CloseForm after success or through the
            // Close button after an error.
            Application.Run(form);
        }

        private static void DoUpdate(UpdateProgressForm form, string sourceDir, string targetDir)
        {
            try
            {
                // ==================== ОЖИДАНИЕ ЗАКРЫТИЯ ВСЕХ REVIT ====================
                form.SetStatus("Проверка запущенных окон Revit...", 5);
                Process currentProcess = Process.GetCurrentProcess();
                // The path of this running executable, compared with each destination path so the
                // updater can replace itself.
                string currentExePath = currentProcess.MainModule.FileName;

                // Waits on every process with this name, not just the PID from Main, so that no
                // open instance still holds the plugin files while they are copied.
                Process[] revits = Process.GetProcessesByName("Revit");
                if (revits.Length > 0)
                {
                    Log($"Ждем закрытия {revits.Length} процессов Revit...");
                    form.SetStatus("Ожидание закрытия ВСЕХ окон Revit...", 5);

                    foreach (var r in revits)
                    {
                        try { r.WaitForExit(); }
                        catch { /* Процесс уже закрыт */ }
                    }
                }

                // ==================== ПОИСК ВСЕХ ВЕРСИЙ ПЛАГИНА ====================
                form.SetStatus("Поиск версий плагина...", 10);

                // After ShowError the window stays open with its Close button, and nothing has
                // been copied.
                if (!Directory.Exists(sourceDir))
                {
                    form.ShowError("Ошибка: папка с распакованным обновлением не найдена.");
                    return;
                }

                string appDataAddins = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins");
                List<string> targetDirs = new List<string>();

                // Ищем все версии Revit (2020-2030)
                for (int year = 2020; year <= 2030; year++)
                {
                    // These three names are probed under each year folder from 2020 to 2030, so up
                    // to 33 paths are checked, and every one that exists is updated.
                    string[] folderNames = { "bim-helper", "PrileRen", "prileren" };
                    foreach (var folderName in folderNames)
                    {
                        string revitPath = Path.Combine(appDataAddins, year.ToString(), folderName);
                        if (Directory.Exists(revitPath))
                        {
                            targetDirs.Add(revitPath);
                            Log($"Найдена папка: Revit {year} ({folderName})");
                        }
                    }
                }

                // Добавляем текущую папку (для безопасности)
                bool currentExists = false;
                foreach (var d in targetDirs)
                {
                    // Uses a case-insensitive exact string match, so the folder from Main is
                    // appended only when the scan did not already find it.
                    if (d.Equals(targetDir, StringComparison.OrdinalIgnoreCase))
                    {
                        currentExists = true;
                        break;
                    }
                }
                if (!currentExists) targetDirs.Add(targetDir);

                // ==================== КОПИРОВАНИЕ В КАЖДУЮ ПАПКУ ====================
                // Файлы для копирования
                var filesToCopy = new List<string>();
                // The list is built once and reused for every target, and files ending in .old at
                // any depth are left out.
                foreach (string srcFile in Directory.GetFiles(sourceDir, "*.*", SearchOption.AllDirectories))
                {
                    if (!srcFile.EndsWith(".old", StringComparison.OrdinalIgnoreCase))
                        filesToCopy.Add(srcFile);
                }

                // Used only for the progress bar; for example, 4 files and 2 folders give 8
                // operations.
                int totalOperations = filesToCopy.Count * targetDirs.Count;
                int completedOperations = 0;

                foreach (var currentTargetDir in targetDirs)
                {
                    Log("--- ОБНОВЛЕНИЕ ПАПКИ: " + currentTargetDir + " ---");

                    // ОЧИСТКА .old файлов
                    try
                    {
                        // Only the folder's top level is cleaned, and a failure here is logged
                        // while copying still goes ahead.
                        string[] oldFiles = Directory.GetFiles(currentTargetDir, "*.old", SearchOption.TopDirectoryOnly);
                        foreach (string oldFile in oldFiles)
                        {
                            if (!oldFile.Equals(currentExePath, StringComparison.OrdinalIgnoreCase))
                            {
                                File.Delete(oldFile);
                            }
                        }
                    }
                    catch (Exception ex) { Log("Ошибка очистки .old: " + ex.Message); }

                    // КОПИРОВАНИЕ
                    foreach (string srcFile in filesToCopy)
                    {
                        string relativePath = srcFile.Substring(sourceDir.Length + 1);
                        string destFile = Path.Combine(currentTargetDir, relativePath);

                        try
                        {
                            string destSubDir = Path.GetDirectoryName(destFile);
                            if (!Directory.Exists(destSubDir)) Directory.CreateDirectory(destSubDir);

                            // Self-update для самого Updater.exe
                            if (destFile.Equals(currentExePath, StringComparison.OrdinalIgnoreCase))
                            {
                                string oldPath = currentExePath + ".old";
                                if (File.Exists(oldPath)) File.Delete(oldPath);
                                File.Move(currentExePath, oldPath);
                            }

                            // Механизм с повторами для системных файлов
                            int retries = 5;
                            // Only IOException is retried, five attempts 1.5 s apart, and the last
                            // one is rethrown. Any exception reaches the outer catch, which logs
                            // it, shows the locked-file message and stops the whole update,
                            // leaving later files and folders untouched.
                            while (retries > 0)
                            {
                                try
                                {
                                    File.Copy(srcFile, destFile, true);
                                    break;
                                }
                                catch (IOException)
                                {
                                    retries--;
                                    if (retries == 0) throw;
                                    Thread.Sleep(1500);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log("[ОШИБКА] " + destFile + " | " + ex.Message);
                            form.ShowError($"Файл заблокирован:\n{relativePath}\nЗакройте все окна Revit.");
                            return;
                        }

                        // Обновляем прогресс
                        completedOperations++;
                        if (totalOperations > 0)
                        {
                            // Maps progress into the range 10–95: with 8 operations, after 3 the
                            // bar shows 10 + 255/8 = 41 percent.
                            int percent = 10 + (int)((completedOperations * 85.0) / totalOperations);
                            // For the scanned paths the parent is the year folder; for the folder
                            // passed to Main it is whatever that folder's parent is named.
                            string versionInfo = new DirectoryInfo(currentTargetDir).Parent.Name; // Получаем год Revit
                            form.SetStatus($"Версия {versionInfo}: Копирование {relativePath}", percent);
                        }
                    }
                }

                form.SetStatus("Очистка временных файлов...", 97);
                // Removes the folder that contains sourceDir, with everything under it. Failures
                // are ignored, so a leftover temp file does not turn a finished update into an
                // error.
                try { Directory.Delete(Directory.GetParent(sourceDir).FullName, true); }
                catch { /* Игнорируем ошибку */ }

                form.SetStatus("Обновление успешно завершено!", 100);
                Log("=== ОБНОВЛЕНИЕ ЗАВЕРШЕНО ===");
                
                // Keeps the success message visible for 2 s, then closing the form ends
                // Application.Run and the program.
                Thread.Sleep(2000);
                form.CloseForm();
            }
            catch (Exception ex)
            {
                Log("[КРИТИЧЕСКАЯ ОШИБКА] " + ex.Message);
                form.ShowError("Критическая ошибка:\n" + ex.Message);
            }
        }
    }
}
