// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): UIControlledApplication.ControlledApplication, used by the
// add-in's start for the scheduled model export. This is not Revit.
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.UI
{
    public partial class UIControlledApplication
    {
        /// <summary>
        /// A new instance here, not the running session's.
        /// </summary>
        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
    }
}
