/*
 * Groups cleanup choices as plain auto-properties: Remove flags for sheets, schedules, links and
 * view kinds, plus Keep strings. Every flag defaults to false and every string to null, so a fresh
 * instance asks for no removal.
 */
namespace prileren.Core.Models
{
    public class TransmitSettings
    {
        public bool RemoveAllSheets { get; set; }
        public bool RemoveSchedules { get; set; }
        public bool RemoveRevitLinks { get; set; }
        public bool RemoveCadLinks { get; set; }
        public bool Remove3DViews { get; set; }
        public bool RemoveDetailViews { get; set; }
        public bool RemoveRenderings { get; set; }
        public bool RemoveColumnSchedules { get; set; }
        public bool RemoveLegends { get; set; }
        
        // Флаги удаления типов видов
        public bool RemoveWalkthroughs { get; set; }
        public bool RemoveAreaPlans { get; set; }
        public bool RemoveStructuralPlans { get; set; }
        public bool RemoveCeilingPlans { get; set; }
        public bool RemoveFloorPlans { get; set; }
        public bool RemoveSections { get; set; }
        public bool RemoveElevations { get; set; }
        public bool RemoveDraftingViews { get; set; }

        // Filters/Whitelists
        public string KeepPublishSets { get; set; }
        public string KeepSchedules { get; set; }
        public string KeepLegends { get; set; }
    }
}
