/*
 * Writes timestamped, level-tagged lines about batch PDF export to one log file, scrubbing each
 * message first. The constructor fixes the path and deletes any earlier file, so each logger
 * instance starts an empty log. All four public methods pass through Sanitize and then Write,
 * which appends under a lock. Every I/O failure is swallowed, so logging never throws into the
 * export.
 */
using System;
using System.IO;
using System.Text;
using prileren.Core;
using prileren.Core.Services;

namespace prileren.Revit.Services
{
    /// <summary>
    /// Лог пакетного экспорта PDF.
    /// Технический путь/строка сохранённого PDF в лог не пишется — только итог по папке и имя файла.
    /// </summary>
    public class FileBatchExportLogger : IBatchExportLogger
    {
        /// <summary>
        /// Stays null if the constructor's setup throws before assignment, and Write then turns
        /// every call into a no-op.
        /// </summary>
        private readonly string _logFilePath;
        private readonly object _lock = new object();

        public FileBatchExportLogger(string logFilePath = null)
        {
            try
            {
                AppPaths.EnsureDirectories();
                _logFilePath = logFilePath ?? AppPaths.ModelExportLog;

                if (File.Exists(_logFilePath))
                {
                    File.Delete(_logFilePath);
                }
            }
            catch { }
        }

        public void Info(string message) => Write("INF", Sanitize(message));
        public void Warn(string message) => Write("WRN", Sanitize(message));
        public void Error(string message) => Write("ERR", Sanitize(message));
        public void Error(string message, Exception ex) => Write("ERR", Sanitize(message) + " | " + Sanitize(ex.Message));

        private void Write(string level, string message)
        {
            if (string.IsNullOrEmpty(_logFilePath)) return;

            // The lock keeps lines from parallel callers whole, since appends to the same file
            // could otherwise interleave.
            lock (_lock)
            {
                try
                {
                    string logLine = $"{DateTime.Now:HH:mm:ss} [{level}] {message}";
                    File.AppendAllText(_logFilePath, logLine + Environment.NewLine, Encoding.UTF8);
                }
                catch { }
            }
        }

        /// <summary>Убирает пути сохранённых PDF и ветки реестра из строк лога (оставляем только итоговую папку / имя полезно).</summary>
        private static string Sanitize(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return msg;
            // When the marker text is present, the message is cut at the first colon after it,
            // dropping whatever follows; this early return also skips the registry and path
            // scrubbing below.
            int idx = msg.IndexOf("Доступно ", StringComparison.Ordinal);
            if (idx >= 0)
            {
                int colon = msg.IndexOf(':', idx);
                if (colon >= 0)
                    return msg.Substring(0, colon);
            }

            msg = msg.Replace("SOFTWARE\\PDF24\\Services\\PDF", "[reg]");
            msg = msg.Replace("SOFTWARE\\PDF24\\Profiles\\default", "[reg]");
            if (msg.Contains(":\\"))
            {
                try
                {
                    // Splitting on double quotes puts quoted text at odd indices: 'Saved
                    // "C:\out\a.pdf" ok' gives ["Saved ", "C:\out\a.pdf", " ok"], and rejoining
                    // yields 'Saved "a.pdf" ok'; unquoted paths are left as they are.
                    var parts = msg.Split('"');
                    for (int i = 1; i < parts.Length; i += 2)
                    {
                        if (parts[i].Contains(":\\"))
                            parts[i] = Path.GetFileName(parts[i]);
                    }
                    msg = string.Join("\"", parts);
                }
                catch { }
            }

            return msg;
        }
    }
}
