using Newtonsoft.Json;

namespace prileren.Core.Settings
{
    public interface IBatchExporterStateRepository
    {
        BatchExporterState Load();
        void Save(BatchExporterState state);

        BatchExporterState LoadFromFile(string filePath);
        void SaveToFile(BatchExporterState state, string filePath);
    }
}
