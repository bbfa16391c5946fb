/*
 * Defines how the batch exporter's saved state is loaded and saved, to a default location or an
 * explicit file, and holds project profiles with the index of the last active one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using prileren.Core.Models;

namespace prileren.Core.Settings
{
    public interface IBatchExporterStateRepository
    {
        BatchExporterState Load();
        void Save(BatchExporterState state);

        BatchExporterState LoadFromFile(string filePath);
        void SaveToFile(BatchExporterState state, string filePath);
    }

    /// <summary>Сохраняемое состояние окна экспорта моделей: профили проектов и последний выбранный</summary>
    public class BatchExporterState
    {
        public List<ProjectProfile> Projects { get; set; } = new List<ProjectProfile>();
        public int LastActiveProjectIndex { get; set; }
    }
}
