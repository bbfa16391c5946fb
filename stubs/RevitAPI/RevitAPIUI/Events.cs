// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.Events. This is not Revit.
using System;

namespace Autodesk.Revit.UI.Events
{
    /// <summary>Raised (through UIApplication.RaiseDialogBoxShowing in the stand-in) when Revit would show a dialog.</summary>
    public partial class DialogBoxShowingEventArgs : EventArgs
    {
        /// <summary>Stand-in ctor: the id of the dialog that is about to be shown.</summary>
        public DialogBoxShowingEventArgs(string dialogId)
        {
            DialogId = dialogId;
        }

        public string DialogId { get; }

        /// <summary>Stand-in helper: the result a handler chose, null when none did (the dialog would be shown).</summary>
        public int? OverriddenResult { get; private set; }

        public bool OverrideResult(int resultCode)
        {
            OverriddenResult = resultCode;
            return true;
        }
    }
}
