// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): UIApplication and UIControlledApplication. This is not Revit.
// The ribbon is one per Revit session, so both classes share the stand-in's static ribbon (see Ribbon.cs).
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public partial class UIApplication
    {
        /// <summary>As in Revit (UIApplication(Application)). The newest one also becomes ExternalEvent.Application,
        /// the session that external events run in (stand-in).</summary>
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application;
            ExternalEvent.Application = this;
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary>The document open in the active window. Settable in the stand-in (Revit sets it when a document is activated).</summary>
        public UIDocument ActiveUIDocument { get; set; }

        /// <summary>No main window in the stand-in.</summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            return RibbonStore.GetPanels(tabName);
        }
    }

    /// <summary>The application as seen by IExternalApplication.OnStartup/OnShutdown.</summary>
    public partial class UIControlledApplication
    {
        /// <summary>Stand-in ctor (Revit makes this object itself).</summary>
        public UIControlledApplication()
        {
        }

        /// <summary>Throws ArgumentException when the tab exists already, as Revit does.</summary>
        public void CreateRibbonTab(string tabName)
        {
            RibbonStore.CreateTab(tabName);
        }

        /// <summary>Throws ArgumentException when there is no such tab, as Revit does.</summary>
        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            return RibbonStore.GetPanels(tabName);
        }

        /// <summary>Throws ArgumentException when the tab is missing or already has a panel of that name.</summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            return RibbonStore.CreatePanel(tabName, panelName);
        }

        /// <summary>Stand-in helper: the tabs created so far in this session.</summary>
        public static IList<string> RibbonTabs => RibbonStore.TabNames();

        /// <summary>Stand-in helper: forget the session's ribbon (a new Revit session).</summary>
        public static void ResetRibbon()
        {
            RibbonStore.Reset();
        }
    }
}
