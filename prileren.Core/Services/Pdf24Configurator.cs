/*
 * Keeps the old PDF24 auto-save entry points compilable: enabling auto-save always throws
 * NotSupportedException, while disabling does nothing.
 */
using System;
using Microsoft.Win32;
using prileren.Core.Features.SheetExport.Services;

namespace prileren.Core.Services
{
    /// <summary>
    /// УСТАРЕВШИЙ класс. Используйте Pdf24RegistryHelper из Pdf24RegistryHelper.cs.
    /// Оставлен для обратной совместимости.
    /// </summary>
    [Obsolete("Используйте Pdf24RegistryHelper из prileren.Core.Features.SheetExport.Services")]
    public static class Pdf24Configurator
    {
        [Obsolete("Используйте Pdf24RegistryHelper.SetTempAutoSaveSettings()")]
        public static void EnableAutoSave(string directoryPath, string fileName)
        {
            // This method has no working path; callers must switch to Pdf24RegistryHelper.
            throw new NotSupportedException("Pdf24Configurator устарел. Используйте Pdf24RegistryHelper из Pdf24RegistryHelper.cs");
        }

        /// <summary>
        /// Left empty so callers that restore settings complete without error.
        /// </summary>
        [Obsolete("Используйте Pdf24RegistryHelper.RestoreOriginalSettings()")]
        public static void DisableAutoSave()
        {
        }
    }
}
