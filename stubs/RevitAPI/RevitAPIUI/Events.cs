// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.Events. This is not Revit.
using System;

namespace Autodesk.Revit.UI.Events
{
    /// <summary>Raised when Revit would show a dialog.</summary>
    public partial class DialogBoxShowingEventArgs : EventArgs
    {
        public bool OverrideResult(int resultCode)
        {
            return true;
        }
    }
}
