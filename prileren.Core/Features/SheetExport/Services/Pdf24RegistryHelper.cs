/*
 * Switches the PDF24 printer's per-user registry settings into silent auto-save mode for a print
 * job and puts them back afterwards. The expected order is SetTempAutoSaveSettings, then
 * SetCurrentFilename before each printed document, then RestoreOriginalSettings; the snapshot in
 * _originalValues is the state these calls share. Every method catches its own exceptions and
 * reports them through the optional logger instead of throwing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using prileren.Core.Services;

namespace prileren.Core.Features.SheetExport.Services
{
    /// <summary>
    /// Временная настройка автосохранения PDF24 через реестр (HKCU\SOFTWARE\PDF24\Services\PDF).
    /// Запоминает исходные значения и восстанавливает их после печати.
    /// </summary>
    public class Pdf24RegistryHelper
    {
        private const string RegistryPath = @"SOFTWARE\PDF24\Services\PDF";

        /// <summary>
        /// The values that are both overwritten and restored; AutoSaveFilename is captured too
        /// although only SetCurrentFilename writes it, so the per-file name is undone as well.
        /// </summary>
        private static readonly string[] AutoSaveValueNames =
        {
            "Handler", "AutoSaveDir", "AutoSaveFilename", "AutoSaveUseFileChooser",
            "AutoSaveOpenDir", "AutoSaveOverwriteFile", "AutoSaveShowProgress"
        };

        private readonly IBatchExportLogger _logger;

        // Исходные значения: имя -> (значение, тип); null — значения не было
        private Dictionary<string, Tuple<object, RegistryValueKind>> _originalValues;

        public Pdf24RegistryHelper(IBatchExportLogger logger)
        {
            _logger = logger;
        }

        /// <summary>Включает автосохранение PDF24 в указанную папку без диалогов (исходные значения запоминаются)</summary>
        public void SetTempAutoSaveSettings(string folder)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    // The snapshot is taken only on the first call after construction or a
                    // restore, so calling again does not record the temporary values as the
                    // originals.
                    if (_originalValues == null)
                    {
                        _originalValues = new Dictionary<string, Tuple<object, RegistryValueKind>>();
                        foreach (var name in AutoSaveValueNames)
                        {
                            // DoNotExpandEnvironmentNames keeps an expandable string such as
                            // %USERPROFILE%\PDF in raw form, so writing it back with its recorded
                            // kind restores exactly what was there.
                            object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                            // A missing value is recorded as null so the restore deletes it
                            // instead of creating an empty one.
                            _originalValues[name] = value == null ? null : Tuple.Create(value, key.GetValueKind(name));
                        }
                    }

                    key.SetValue("Handler", "autoSave", RegistryValueKind.String);
                    // A null folder becomes an empty string because RegistryKey.SetValue rejects a
                    // null value.
                    key.SetValue("AutoSaveDir", folder ?? "", RegistryValueKind.String);
                    key.SetValue("AutoSaveUseFileChooser", 0, RegistryValueKind.DWord);
                    key.SetValue("AutoSaveOpenDir", 0, RegistryValueKind.DWord);
                    key.SetValue("AutoSaveOverwriteFile", 1, RegistryValueKind.DWord);
                    key.SetValue("AutoSaveShowProgress", 0, RegistryValueKind.DWord);
                }
                _logger?.Info($"PDF24: автосохранение включено, папка {folder}");
            }
            catch (Exception ex)
            {
                _logger?.Error("PDF24: не удалось настроить автосохранение", ex);
            }
        }

        /// <summary>Задаёт имя файла (без расширения) для следующей печати</summary>
        public void SetCurrentFilename(string fileName)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    key.SetValue("AutoSaveFilename", fileName ?? "", RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                _logger?.Error($"PDF24: не удалось задать имя файла {fileName}", ex);
            }
        }

        /// <summary>Возвращает значения PDF24, запомненные в SetTempAutoSaveSettings</summary>
        public void RestoreOriginalSettings()
        {
            // Without a snapshot there is nothing to restore, which also makes a second call do
            // nothing.
            if (_originalValues == null) return;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    foreach (var pair in _originalValues)
                    {
                        // Passing false means no exception when the value is already absent.
                        if (pair.Value == null) key.DeleteValue(pair.Key, false);
                        else key.SetValue(pair.Key, pair.Value.Item1, pair.Value.Item2);
                    }
                }
                // Cleared only after every value was written; if a write fails the snapshot
                // survives, so a later call can try again.
                _originalValues = null;
                _logger?.Info("PDF24: исходные настройки восстановлены");
            }
            catch (Exception ex)
            {
                _logger?.Error("PDF24: не удалось восстановить настройки", ex);
            }
        }
    }
}
