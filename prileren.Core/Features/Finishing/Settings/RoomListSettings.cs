/*
 * Holds room list options as plain properties with no logic. These cover element selection by ids
 * or an all-elements flag, a category list, a grouping mode with two custom parameter names, and
 * source and target parameter names. WriteToType defaults to false.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace prileren.Core.Features.Finishing.Settings
{
    public class RoomListSettings
    {
        public ICollection<ElementId> SelectedElementIds { get; set; } = new List<ElementId>();
        public bool UseAllElements { get; set; } = false;
        public List<BuiltInCategory> Categories { get; set; } = new List<BuiltInCategory>();

        public bool WriteToType { get; set; } = false;
        public GroupingMode GroupMode { get; set; }
        public string CustomParam1 { get; set; }
        public string CustomParam2 { get; set; }
        public string SourceParamName { get; set; }
        public string TargetParamName { get; set; }
    }
}
