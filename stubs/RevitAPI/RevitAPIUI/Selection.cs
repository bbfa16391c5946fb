// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.Selection. This is not Revit.
// No user here: the selected ids are set through SetElementIds, and what the user would click in PickObject is
// queued beforehand in the stand-in helper PresetPicks; with nothing (acceptable) queued, PickObject acts as Esc and
// throws Autodesk.Revit.Exceptions.OperationCanceledException, as Revit does.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public enum ObjectType
    {
        Element = 1,
    }

    public partial class Selection
    {
        private readonly UIDocument _uiDocument;
        private List<ElementId> _ids = new List<ElementId>();

        internal Selection(UIDocument uiDocument)
        {
            _uiDocument = uiDocument;
        }

        /// <summary>Stand-in helper: the references the user will pick, in order.</summary>
        public Queue<Reference> PresetPicks { get; } = new Queue<Reference>();

        public ICollection<ElementId> GetElementIds() => _ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            // Null clears the selection here; Revit throws.
            _ids = elementIds == null ? new List<ElementId>() : elementIds.Distinct().ToList();
        }

        /// <summary>Returns the next preset pick that the filter allows (Revit does not let the user pick others);
        /// none left means the user pressed Esc.</summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            // objectType is ignored; the prompt goes to the console, not the status bar.
            if (!string.IsNullOrEmpty(statusPrompt)) System.Console.WriteLine("[PickObject] " + statusPrompt);
            while (PresetPicks.Count > 0)
            {
                Reference reference = PresetPicks.Dequeue();
                if (selectionFilter == null) return reference;
                Element element = _uiDocument.Document.GetElement(reference);
                if (element != null && selectionFilter.AllowElement(element)) return reference;
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }
    }
}
