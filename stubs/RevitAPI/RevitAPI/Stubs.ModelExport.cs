// Stand-in for Autodesk Revit's API (RevitAPI.dll): what the batch model export and its scheduled run use beyond
// revit-api.md: ControlledApplication.ApplicationInitialized (Autodesk.Revit.ApplicationServices) and its
// ApplicationInitializedEventArgs (Autodesk.Revit.DB.Events). This is not Revit: a plain stand-in with the real Revit
// 2024/2025 signatures; the stand-in has no start-up of its own, so nothing raises the event here.
// Stand-in setting (not in Revit): WorksharingUtils.RevitServerFolder, the folder that holds the Revit Server's models
// (the folder the Revit Server REST stand-in serves); WorksharingUtils.CreateNewLocal reads RSN://host/folder/model.rvt
// from folder/model.rvt under it. Unset: server models can't be reached, as before.
using System;
using System.IO;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The application as seen by IExternalApplication.OnStartup (UIControlledApplication.ControlledApplication).</summary>
    public partial class ControlledApplication
    {
        /// <summary>Raised once Revit has started; the sender is the Application.</summary>
        public event EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs> ApplicationInitialized;
    }
}

namespace Autodesk.Revit.DB.Events
{
    /// <summary>Arguments of ControlledApplication.ApplicationInitialized.</summary>
    public partial class ApplicationInitializedEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.DB
{
    public static partial class WorksharingUtils
    {
        /// <summary>Stand-in setting: the folder of the Revit Server's models; null when the server can't be reached.</summary>
        public static string RevitServerFolder { get; set; }

        /// <summary>Stand-in: the file of a Revit Server model "RSN://host/folder/model.rvt" under RevitServerFolder.</summary>
        internal static string ServerModelFile(string rsnPath)
        {
            if (string.IsNullOrEmpty(RevitServerFolder))
                throw new Autodesk.Revit.Exceptions.CentralModelException("The stand-in cannot reach Revit Server models: " + rsnPath);
            string path = rsnPath.Substring("RSN://".Length);
            int slash = path.IndexOf('/');
            path = slash < 0 ? "" : path.Substring(slash + 1);
            return Path.Combine(RevitServerFolder, path.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
