namespace prileren.Core.Models
{
    public class RevitServerModelInfo
    {
        public string ServerName { get; set; }
        public string ProjectPath { get; set; }
        public string ModelName { get; set; }

        /// <summary>
        /// Конструирует корректный путь для Revit Server с учетом всех слэшей
        /// </summary>
        public string GetRevitServerPath()
        {
            // Trimming removes edge slashes, so "/Proj/Sub/" becomes "Proj/Sub" and no doubled
            // slash appears. A null path stays null and falls into the branch below.
            var fullPath = ProjectPath?.Trim('/');
            
            // Если путь пустой, путь только с серверной
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return $"RSN://{ServerName}/{ModelName}";
            }

            return $"RSN://{ServerName}/{fullPath}/{ModelName}";
        }

        /// <summary>
        /// This shows the untrimmed ProjectPath, so it can differ from GetRevitServerPath.
        /// </summary>
        public override string ToString() => $"{ServerName}:{ProjectPath}/{ModelName}";
    }
}
