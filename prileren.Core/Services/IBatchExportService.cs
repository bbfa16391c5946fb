/*
 * Runs a batch export from a task configuration, returning a summary and optionally reporting
 * progress.
 */
using System;
using prileren.Core.Models;

namespace prileren.Core.Services
{
    /// <summary>Сервис пакетного экспорта моделей</summary>
    public interface IBatchExportService
    {
        BatchExportSummary Export(BatchExportTask config, Action<int, int, string> onProgress = null);
    }
}
