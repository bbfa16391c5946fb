/*
 * Limits interactive picking to schedule instances placed on sheets and never accepts references
 * such as faces or edges.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace prileren.Revit.Utils;

public class ScheduleSelectionFilter : ISelectionFilter
{
    public bool AllowElement(Element elem)
    {
        return elem is ScheduleSheetInstance;
    }

    public bool AllowReference(Reference reference, XYZ position)
    {
        return false;
    }
}
