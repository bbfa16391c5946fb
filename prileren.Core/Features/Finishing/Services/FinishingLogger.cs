/*
 * Appends time-stamped lines to a log file per tool in the finishing tool folder; for example,
 * toolName "Номер помещения" writes "Номер помещения.log". The lock orders appends within the
 * process, and every failure is swallowed so logging never throws.
 */
using System;
using System.IO;

namespace prileren.Core.Features.Finishing.Services
{
    public static class FinishingLogger
    {
        private static readonly object _lockObj = new object();

        public static void Log(string toolName, string message)
        {
            try
            {
                string folderPath = AppPaths.EnsureToolDir("Отделка");
                string filePath = Path.Combine(folderPath, $"{toolName}.log");
                string entry = $"[{DateTime.Now:dd.MM.yyyy HH:mm:ss}] {message}{Environment.NewLine}";
                
                lock (_lockObj)
                {
                    File.AppendAllText(filePath, entry);
                }
            }
            catch {}
        }
    }
}
