/*
 * Holds the settings of the room finish schedule window as plain settable properties. Walls,
 * floors and ceilings each have a check flag, a filter parameter and value, a description
 * parameter, and material and area prefixes. DynamicCategorySaveData repeats the same set of
 * fields for groups the user adds, each with a group name and an integer in CategoryInt.
 * GroupByList, CreateSchedule and ShowPreview are bool? and so can be null, unlike the
 * per-category flags.
 */
using System.Collections.Generic;

namespace prileren.UI.Features.Finishing.Windows
{
    /// <summary>
    /// Stores one user-added group: its Process flag, group name, CategoryInt, and the same filter,
    /// description and prefix fields as the fixed categories.
    /// </summary>
    public class DynamicCategorySaveData
    {
        public bool Process { get; set; }
        public string GroupName { get; set; }
        public int CategoryInt { get; set; }
        public string FilterParam { get; set; }
        public string FilterValue { get; set; }
        public string DescParam { get; set; }
        public string MatPrefix { get; set; }
        public string AreaPrefix { get; set; }
    }

    /// <summary>
    /// Класс модели данных окна ведомости отделки для сохранения настроек.
    /// </summary>
    public class RoomFinishScheduleWindowSettings
    {
        public bool? GroupByList { get; set; }
        public string RoomListParam { get; set; }
        public string RoomLinkParam { get; set; }
        public string FinishLinkParam { get; set; }

        public bool ChkWalls { get; set; }
        public string WallFilterParam { get; set; }
        public string WallFilterValue { get; set; }
        public string WallDescParam { get; set; }
        public string WallMatPrefix { get; set; }
        public string WallAreaPrefix { get; set; }

        public bool ChkFloors { get; set; }
        public string FloorFilterParam { get; set; }
        public string FloorFilterValue { get; set; }
        public string FloorDescParam { get; set; }
        public string FloorMatPrefix { get; set; }
        public string FloorAreaPrefix { get; set; }

        public bool ChkCeilings { get; set; }
        public string CeilingFilterParam { get; set; }
        public string CeilingFilterValue { get; set; }
        public string CeilingDescParam { get; set; }
        public string CeilingMatPrefix { get; set; }
        public string CeilingAreaPrefix { get; set; }

        public bool? CreateSchedule { get; set; }
        public bool? ShowPreview { get; set; }

        /// <summary>
        /// Starts as an empty list, so a newly constructed settings object never holds a null list.
        /// </summary>
        public List<DynamicCategorySaveData> DynamicCategories { get; set; } = new List<DynamicCategorySaveData>();
    }
}
