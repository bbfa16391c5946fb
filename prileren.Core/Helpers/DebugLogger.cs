/*
 * Writes timestamped debug lines to one log file; the first message of a session overwrites the
 * file and later ones append.
 */
using System;
using System.IO;

namespace prileren.Core.Helpers
{
    public static class DebugLogger
    {

        private static bool _sessionStarted;
        
        private static string LogPath => AppPaths.DebugLog;
        
        public static void Log(string message)
        {
            // Any error, including a failure to create the folder, is swallowed, so logging never
            // throws to the caller.
            try
            {
                AppPaths.EnsureDirectories();
                
                // Lines carry only the time of day, to milliseconds.
                string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
                string line = $"[{timestamp}] {message}\n";
                
                // After start-up, ResetSession or ClearLog, the next message truncates the old log
                // instead of appending.
                if (!_sessionStarted)
                {
                    File.WriteAllText(LogPath, line);
                    _sessionStarted = true;
                }
                else
                {
                    File.AppendAllText(LogPath, line);
                }
            }
            catch { }
        }
        
        public static void ResetSession()
        {
            _sessionStarted = false;
        }
        
        public static void ClearLog()
        {
            try
            {
                if (File.Exists(LogPath))
                    File.Delete(LogPath);
            }
            catch { }
            _sessionStarted = false;
        }
    }
}
