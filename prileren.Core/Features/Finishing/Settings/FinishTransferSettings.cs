/*
 * These settings are the input to ExecuteTransfer. Each CategoryFilter selects instances of one
 * category whose type parameter TypeParamName reads as TargetValue, and RoomParamName's value is
 * then copied into FinishParamName. SelectedRoomIds is read only when UseAllRooms is false.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace prileren.Core.Features.Finishing.Settings
{
    public class CategoryFilter
    {
        public BuiltInCategory Category { get; set; }
        public string TypeParamName { get; set; }
        public string TargetValue { get; set; }
    }

    public class FinishTransferSettings
    {
        public ICollection<ElementId> SelectedRoomIds { get; set; } = new List<ElementId>();
        public bool UseAllRooms { get; set; } = false;

        public string RoomParamName { get; set; }
        public string FinishParamName { get; set; }
        
        public List<CategoryFilter> Filters { get; set; } = new List<CategoryFilter>();
    }
}
