/*
 * Defines informational, warning and error logging for batch export, with an overload that also
 * takes an exception.
 */
using System;

namespace prileren.Core.Services
{
    /// <summary>Журнал пакетного экспорта</summary>
    public interface IBatchExportLogger
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception ex);
    }
}
