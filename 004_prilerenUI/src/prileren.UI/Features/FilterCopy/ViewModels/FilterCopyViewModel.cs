using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace prileren.UI.Features.FilterCopy.ViewModels
{
    public class SourceItemViewModel
    {
        public string Name { get; set; }
        public Document SourceDoc { get; set; }
        public bool IsLink { get; set; }

        public string DisplayName => IsLink ? $"[Связь] {Name}" : $"[Открыт] {Name}";
    }
}
