// Stand-in for Autodesk Revit's API (RevitAPI.dll): Document's active view, printing, export, SaveAs and Close.
// This is not Revit: a plain in-memory stand-in with the real Revit 2024/2025 signatures.
// Every export writes the file(s) it is asked for, with plain text content naming the document, the views and the
// options (they are not real PDF/DWG/IFC/NWC files):
//   - PDF: one "<sheet number> - <sheet name>.pdf" (other views: "<view name>.pdf") per view, or, with
//     options.Combine, one "<options.FileName>.pdf" (the document's title when FileName is empty);
//   - DWG: one file per view, "<name>.dwg" for a single view, else "<name>-<view>.dwg", "<view>.dwg" when name is empty;
//   - IFC: "<name>.ifc", by the option FileType 1 "<name>.ifcxml", 2 and 3 "<name>.ifczip"; Navisworks: "<name>.nwc".
// SaveAs writes the document through WriteToFile (DocumentFile.cs).
// Stand-in additions (not in Revit): ActiveView is settable (Revit sets it when a view is activated; UIDocument.ActiveView
// sets it here); CurrentSheetsOrganizationId/CurrentViewsOrganizationId (BrowserOrganization.MakeCurrentFor...);
// IsClosed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private View _activeView;
        private PrintManager _printManager;

        /// <summary>The active view; null when it has been deleted or none was activated.</summary>
        public View ActiveView
        {
            get => _activeView != null && _activeView.IsValidObject ? _activeView : null;
            set
            {
                if (value != null && !ReferenceEquals(value.Document, this))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The view does not belong to this document.");
                _activeView = value;
            }
        }

        public PrintManager PrintManager => _printManager ?? (_printManager = new PrintManager(this));

        /// <summary>Stand-in: true once Close has run.</summary>
        public bool IsClosed { get; private set; }

        internal ElementId CurrentSheetsOrganizationId { get; set; } = ElementId.InvalidElementId;
        internal ElementId CurrentViewsOrganizationId { get; set; } = ElementId.InvalidElementId;

        public bool Export(string folder, IList<ElementId> viewIds, PDFExportOptions options)
        {
            if (options == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(options));
            var views = ViewsToExport(folder, viewIds);
            if (options.Combine)
            {
                string name = string.IsNullOrWhiteSpace(options.FileName) ? Title : options.FileName;
                WriteExport(folder, name, ".pdf", "PDF", views, DescribePdf(options));
            }
            else
            {
                foreach (var view in views)
                    WriteExport(folder, PrintManager.ViewLabel(view), ".pdf", "PDF", new[] { view }, DescribePdf(options));
            }
            return true;
        }

        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
        {
            if (options == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(options));
            var list = ViewsToExport(folder, views);
            string detail = "MergedViews: " + options.MergedViews + "; SharedCoords: " + options.SharedCoords;
            foreach (var view in list)
            {
                string label = PrintManager.ViewLabel(view);
                string file = string.IsNullOrEmpty(name) ? label : (list.Count == 1 ? name : name + "-" + label);
                WriteExport(folder, file, ".dwg", "DWG", new[] { view }, detail);
            }
            return true;
        }

        public bool Export(string folder, string name, IFCExportOptions options)
        {
            if (options == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(options));
            CheckFolder(folder);
            var view = GetElement(options.FilterViewId) as View;
            var detail = new StringBuilder().Append("FileVersion: ").Append(options.FileVersion)
                .Append("; WallAndColumnSplitting: ").Append(options.WallAndColumnSplitting)
                .Append("; ExportBaseQuantities: ").Append(options.ExportBaseQuantities);
            foreach (var o in options.GetOptions()) detail.AppendLine().Append(o.Key).Append(" = ").Append(o.Value);
            options.GetOptions().TryGetValue("FileType", out string fileType);
            string extension = fileType == "1" ? ".ifcxml" : fileType == "2" || fileType == "3" ? ".ifczip" : ".ifc";
            WriteExport(folder, name, extension, "IFC", view == null ? new View[0] : new[] { view }, detail.ToString());
            return true;
        }

        public void Export(string folder, string name, NavisworksExportOptions options)
        {
            if (options == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(options));
            CheckFolder(folder);
            View view = null;
            if (options.ExportScope == NavisworksExportScope.View)
            {
                view = GetElement(options.ViewId) as View
                       ?? throw new Autodesk.Revit.Exceptions.ArgumentException("options.ViewId is not a view of this document.");
            }
            string detail = "Scope: " + options.ExportScope + "; Coordinates: " + options.Coordinates +
                            "; ExportLinks: " + options.ExportLinks + "; FacetingFactor: " + options.FacetingFactor;
            WriteExport(folder, name, ".nwc", "NWC", view == null ? new View[0] : new[] { view }, detail);
        }

        /// <summary>Writes the document to the path (DocumentFile.cs) and makes it the document's file, as Revit does.</summary>
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (string.IsNullOrWhiteSpace(filepath)) throw new Autodesk.Revit.Exceptions.ArgumentException("The path is empty.");
            if (options == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(options));
            if (File.Exists(filepath) && !options.OverwriteExistingFile)
                throw new Autodesk.Revit.Exceptions.FileArgumentAlreadyExistsException("The file \"" + filepath + "\" already exists.");
            WriteToFile(filepath);
            PathName = Path.GetFullPath(filepath);
            Title = Path.GetFileNameWithoutExtension(filepath);
            IsModified = false;
        }

        /// <summary>Closes the document (saving it first to its file when asked and it has one).</summary>
        public bool Close(bool saveModified)
        {
            if (IsClosed) return false;
            if (saveModified && IsModified && !string.IsNullOrEmpty(PathName)) WriteToFile(PathName);
            IsClosed = true;
            Application.Documents.Erase(this);
            return true;
        }

        // ---------------- stand-in helpers ----------------

        private List<View> ViewsToExport(string folder, ICollection<ElementId> viewIds)
        {
            CheckFolder(folder);
            if (viewIds == null || viewIds.Count == 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("No views to export.");
            var views = new List<View>();
            foreach (var id in viewIds)
            {
                if (!(GetElement(id) is View view) || view.IsTemplate)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Element " + id + " is not a printable view of this document.");
                views.Add(view);
            }
            return views;
        }

        private static void CheckFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The folder \"" + folder + "\" does not exist.");
        }

        private void WriteExport(string folder, string name, string extension, string format, IEnumerable<View> views, string detail)
        {
            if (string.IsNullOrWhiteSpace(name)) name = Title;
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            if (!name.EndsWith(extension, StringComparison.OrdinalIgnoreCase)) name += extension;
            var text = new StringBuilder()
                .AppendLine("Revit stand-in " + format + " export (not a real " + format + " file)")
                .AppendLine("Document: " + Title);
            foreach (var view in views) text.AppendLine("View: " + PrintManager.ViewLabel(view) + " [" + view.Id + "]");
            text.AppendLine(detail);
            File.WriteAllText(Path.Combine(folder, name), text.ToString(), Encoding.UTF8);
        }

        private static string DescribePdf(PDFExportOptions o) =>
            "Zoom: " + o.ZoomType + " " + o.ZoomPercentage + "%; Placement: " + o.PaperPlacement + "; Colors: " + o.ColorDepth +
            "; Raster: " + o.AlwaysUseRaster;
    }
}
