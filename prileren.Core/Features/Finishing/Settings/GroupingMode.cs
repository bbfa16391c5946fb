namespace prileren.Core.Features.Finishing.Settings
{
    /// <summary>
    /// Режим группировки помещений для отдельной таблицы.
    /// </summary>
    public enum GroupingMode
    {
        Project, // Вся модель одной таблицей
        Level,   // Таблица по уровню
        Custom   // Таблица по кастомному параметру 'Квартира'
    }
}
