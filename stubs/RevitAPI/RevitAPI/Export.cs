// Stand-in for Autodesk Revit's API (RevitAPI.dll): export options (PDF, DWG, IFC, Navisworks) and DWG export setups.
// This is not Revit: a plain in-memory stand-in with the real Revit 2024/2025 signatures. The Document.Export
// overloads that use these options are in Document.Export.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class PDFExportOptions
    {
        public PDFExportOptions() { }

        /// <summary>True: all views in one file named FileName; false: one file per view.</summary>
        public bool Combine { get; set; }
        public string FileName { get; set; } = "";
        public ZoomType ZoomType { get; set; } = ZoomType.Zoom;
        public int ZoomPercentage { get; set; } = 100;
        public PaperPlacementType PaperPlacement { get; set; } = PaperPlacementType.Center;
        public bool HideCropBoundaries { get; set; } = true;
        public bool HideScopeBoxes { get; set; } = true;
        public bool HideReferencePlane { get; set; } = true;
        public bool HideUnreferencedViewTags { get; set; }
        public bool AlwaysUseRaster { get; set; }
        public ColorDepthType ColorDepth { get; set; } = ColorDepthType.Color;
    }

    public partial class DWGExportOptions
    {
        public DWGExportOptions() { }

        /// <summary>True: the views placed on a sheet go into the sheet's file; false: one xref file each.</summary>
        public bool MergedViews { get; set; }
        public bool SharedCoords { get; set; }

        internal DWGExportOptions Copy() => (DWGExportOptions)MemberwiseClone();
    }

    /// <summary>A named DWG export setup saved in the document.</summary>
    public partial class ExportDWGSettings : Element
    {
        private DWGExportOptions _options = new DWGExportOptions();

        public ExportDWGSettings(Document document) : base(document) { }

        /// <summary>As in Revit: a new setup; a name in use is refused.</summary>
        public static ExportDWGSettings Create(Document document, string name)
        {
            if (document.ElementsInOrder.OfType<ExportDWGSettings>().Any(s => s.Name == name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("An export setup named \"" + name + "\" already exists.");
            return new ExportDWGSettings(document) { Name = name };
        }

        /// <summary>A copy of the setup's options (changing it does not change the setup).</summary>
        public DWGExportOptions GetDWGExportOptions() => _options.Copy();

        public void SetDWGExportOptions(DWGExportOptions options) =>
            _options = (options ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(options))).Copy();
    }

    /// <summary>
    /// Only three of Revit's IFCVersion values are here; Revit has more (such as IFC2x3 and
    /// IFC4RV), so code that names any of the others does not build against this stub.
    /// </summary>
    public enum IFCVersion
    {
        Default = 0,
        IFC2x3CV2 = 5,
        IFC4 = 6,
    }

    public partial class IFCExportOptions
    {
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>();

        public IFCExportOptions() { }

        public ElementId FilterViewId { get; set; } = ElementId.InvalidElementId;
        public IFCVersion FileVersion { get; set; } = IFCVersion.Default;
        public bool WallAndColumnSplitting { get; set; }
        public bool ExportBaseQuantities { get; set; }

        /// <summary>A named option for the IFC exporter (a later value replaces an earlier one).</summary>
        public void AddOption(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The option name is empty.");
            _options[name] = value ?? "";
        }

        /// <summary>Stand-in helper: the options added so far.</summary>
        public IDictionary<string, string> GetOptions() => new Dictionary<string, string>(_options);
    }

    public enum NavisworksExportScope { Model = 0, View = 1 }

    public enum NavisworksCoordinates { Internal = 0, Shared = 1 }

    public partial class NavisworksExportOptions
    {
        public NavisworksExportOptions() { }

        public NavisworksExportScope ExportScope { get; set; } = NavisworksExportScope.Model;
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
        public NavisworksCoordinates Coordinates { get; set; } = NavisworksCoordinates.Shared;
        public bool ExportElementIds { get; set; } = true;
        public bool ConvertElementProperties { get; set; }
        public bool ConvertLights { get; set; }
        public bool ExportUrls { get; set; } = true;
        public bool ExportLinks { get; set; }
        public bool ConvertLinkedCADFormats { get; set; } = true;
        public bool ExportParts { get; set; }
        public bool DivideFileIntoLevels { get; set; } = true;
        public bool ExportRoomGeometry { get; set; } = true;
        public bool ExportRoomAsAttribute { get; set; } = true;
        public bool FindMissingMaterials { get; set; } = true;
        public double FacetingFactor { get; set; } = 1.0;
    }
}
