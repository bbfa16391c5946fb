
namespace prileren.Core.Settings
{
    /// <summary>
    /// Поведение задачи
    /// </summary>
    public enum TaskFrequency
    {
        /// <summary>
        /// If stored as numbers, reordering these values changes saved tasks.
        /// </summary>
        Daily,
        Weekly,
        Monthly
    }
}
