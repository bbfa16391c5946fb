/*
 * Holds room finish schedule options as plain properties with no logic. Each per-category entry
 * names a category, a filter parameter and value, a description parameter and optional prefixes.
 * Around that list sit a flag for creating the schedule, room-list grouping with its parameter
 * name, and two parameter names that link rooms and finishes.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace prileren.Core.Features.Finishing.Settings
{
    public class CategoryScheduleSettings
    {
        public BuiltInCategory Category { get; set; }
        public string FilterParam { get; set; }
        public string FilterValue { get; set; }
        public string DescParam { get; set; }
        
        // Опциональные префиксы для QTO 
        public string MatPrefix { get; set; } // Для "Мат. [Desc]"
        public string AreaPrefix { get; set; } // Для "Пл. [Desc]"
    }

    public class RoomFinishScheduleSettings
    {
        // Publish Settings
        public bool CreateSchedule { get; set; } = true;

        // Room List Settings
        public bool GroupByRoomList { get; set; } = false;
        public string RoomListParamName { get; set; }

        // Shared Coordination Parameters
        public string RoomLinkParam { get; set; }
        public string FinishLinkParam { get; set; }

        // Multi-Categories QTO
        public List<CategoryScheduleSettings> Categories { get; set; } = new List<CategoryScheduleSettings>();
    }
}
