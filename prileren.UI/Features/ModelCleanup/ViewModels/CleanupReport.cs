using System;
using System.Collections.Generic;

namespace prileren.UI.Features.ModelCleanup.ViewModels;

/// <summary>
/// Итог очистки модели для окна отчёта.
/// </summary>
public class CleanupReport
{
    public int TotalSelected { get; set; }
    public int DeletedCount { get; set; }
    /// <summary>
    /// The list is get-only and starts empty; callers append messages to it.
    /// </summary>
    public List<string> Errors { get; } = new List<string>();
    public TimeSpan Duration { get; set; }
    public string LogFilePath { get; set; }
}
