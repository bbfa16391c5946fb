/*
 * Reports the command as available in every state, including when no document is open, because it
 * always returns true.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace prileren.Revit.Availability;

public class NoDocumentAvailability : IExternalCommandAvailability
{
    public bool IsCommandAvailable(UIApplication application, CategorySet selectedCategories)
    {
        return true;
    }
}
