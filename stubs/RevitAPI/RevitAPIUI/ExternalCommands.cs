// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): command/application interfaces, Result, ExternalCommandData.
// This is not Revit: a plain in-memory stand-in with the real Revit 2024/2025 signatures, so the add-in builds and runs in tests.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>Result of an external command or application (real numeric values).</summary>
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    /// <summary>The add-in's entry point (named in the .addin manifest).</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>What Revit hands to a command. Revit builds it; the stand-in's public ctor lets a test do so.</summary>
    public partial class ExternalCommandData
    {
        /// <summary>Stand-in ctor (Revit has no public one).</summary>
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }
}
