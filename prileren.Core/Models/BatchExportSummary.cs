using System;
using System.Collections.Generic;

namespace prileren.Core.Models
{
    /// <summary>
    /// Итог пакетного экспорта: сколько моделей обработано, сколько файлов выгружено и какие были ошибки
    /// </summary>
    public class BatchExportSummary
    {
        public DateTime StartedAt { get; set; }
        public DateTime FinishedAt { get; set; }
        /// <summary>
        /// Stored separately; nothing here keeps it equal to FinishedAt minus StartedAt.
        /// </summary>
        public TimeSpan Duration { get; set; }

        public int TotalModels { get; set; }
        public int RvtExported { get; set; }
        public int NwcExported { get; set; }
        public int IfcExported { get; set; }

        /// <summary>
        /// Starts as an empty list, so adding errors needs no null check.
        /// </summary>
        public List<string> Errors { get; set; } = new List<string>();
    }
}
