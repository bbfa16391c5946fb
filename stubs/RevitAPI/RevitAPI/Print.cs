// Stand-in for Autodesk Revit's API (RevitAPI.dll): printing (PrintManager, PrintSetup, print settings, paper sizes).
// This is not Revit: a plain in-memory stand-in with the real Revit 2024/2025 signatures. Nothing goes to a printer:
// PrintManager.SubmitPrint writes the file named by PrintToFileName when PrintToFile is set (a plain text file naming
// the printer, the view and the print parameters, not a real PDF/PLT), and records every job in SubmittedJobs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public enum PrintRange { Current = 0 }
    public enum ZoomType { FitToPage = 0, Zoom = 1 }
    public enum PaperPlacementType { Center = 0 }
    public enum PageOrientationType { Portrait = 0, Landscape = 1 }
    public enum ColorDepthType { BlackLine = 0, GrayScale = 1, Color = 2 }

    /// <summary>A paper size offered by the current print driver.</summary>
    public partial class PaperSize
    {
        /// <summary>Stand-in ctor (Revit gets paper sizes from the driver).</summary>
        public PaperSize(string name) { Name = name; }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public partial class PaperSizeSet : IEnumerable
    {
        private readonly List<PaperSize> _sizes = new List<PaperSize>();

        /// <summary>Adds a size; false when one of that name is there already.</summary>
        public bool Insert(PaperSize item)
        {
            if (item == null || _sizes.Any(s => s.Name == item.Name)) return false;
            _sizes.Add(item);
            return true;
        }

        public IEnumerator GetEnumerator() => _sizes.ToList().GetEnumerator();
    }

    /// <summary>The print parameters of a print setting.</summary>
    public partial class PrintParameters
    {
        public ZoomType ZoomType { get; set; } = ZoomType.Zoom;
        public int Zoom { get; set; } = 100;
        public PaperPlacementType PaperPlacement { get; set; } = PaperPlacementType.Center;
        public PageOrientationType PageOrientation { get; set; } = PageOrientationType.Landscape;
        public bool HideCropBoundaries { get; set; }
        public bool HideScopeBoxes { get; set; }
        public bool HideReforWorkPlanes { get; set; }
        public bool HideUnreferencedViewTags { get; set; }
        public ColorDepthType ColorDepth { get; set; } = ColorDepthType.Color;
        public PaperSize PaperSize { get; set; }

        internal PrintParameters Copy() => (PrintParameters)MemberwiseClone();

        internal string Describe() =>
            $"Paper: {PaperSize?.Name ?? "(driver default)"}; Orientation: {PageOrientation}; Zoom: {ZoomType} {Zoom}%; " +
            $"Placement: {PaperPlacement}; Colors: {ColorDepth}";
    }

    public interface IPrintSetting
    {
        PrintParameters PrintParameters { get; }
    }

    /// <summary>The unsaved "&lt;In-Session&gt;" print setting.</summary>
    public partial class InSessionPrintSetting : IPrintSetting
    {
        internal InSessionPrintSetting() { }

        public PrintParameters PrintParameters { get; internal set; } = new PrintParameters();
    }

    /// <summary>A named print setting saved in the document.</summary>
    public partial class PrintSetting : Element, IPrintSetting
    {
        public PrintSetting(Document document) : base(document) { }

        public PrintParameters PrintParameters { get; internal set; } = new PrintParameters();
    }

    public partial class PrintSetup
    {
        private readonly Document _document;
        private IPrintSetting _current;

        internal PrintSetup(Document document)
        {
            _document = document;
            InSession = new InSessionPrintSetting();
            _current = InSession;
        }

        public InSessionPrintSetting InSession { get; }

        public IPrintSetting CurrentPrintSetting
        {
            get
            {
                if (_current is PrintSetting ps && !ps.IsValidObject) _current = InSession;
                return _current;
            }
            set => _current = value ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(value));
        }

        /// <summary>Saves the current parameters as a new PrintSetting; Revit refuses a name in use.</summary>
        public bool SaveAs(string newName)
        {
            if (string.IsNullOrWhiteSpace(newName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.");
            bool taken = _document.ElementsInOrder.OfType<PrintSetting>()
                .Any(s => string.Equals(s.Name, newName, StringComparison.OrdinalIgnoreCase));
            if (taken) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A print setting named \"" + newName + "\" already exists.");
            var setting = new PrintSetting(_document) { Name = newName };
            setting.PrintParameters = CurrentPrintSetting.PrintParameters.Copy();
            return true;
        }
    }

    /// <summary>One print job the stand-in received (SubmittedJobs).</summary>
    public partial class PrintJob
    {
        public string PrinterName { get; internal set; }
        public string ViewName { get; internal set; }
        public ElementId ViewId { get; internal set; }
        public string FileName { get; internal set; }
        public string Parameters { get; internal set; }
    }

    public partial class PrintManager
    {
        private readonly Document _document;

        internal PrintManager(Document document)
        {
            _document = document;
            PrintSetup = new PrintSetup(document);
            // The stand-in driver's own paper list (ISO sizes); AddPaperSize adds forms a test needs.
            foreach (var name in new[] { "A4", "A3", "A2", "A1", "A0" }) PaperSizes.Insert(new PaperSize(name));
        }

        /// <summary>Stand-in helper: jobs submitted so far (printed or written to file).</summary>
        public static List<PrintJob> SubmittedJobs { get; } = new List<PrintJob>();

        public string PrinterName { get; private set; } = "Microsoft Print to PDF";
        public PrintRange PrintRange { get; set; } = PrintRange.Current;
        public PrintSetup PrintSetup { get; }
        public bool PrintToFile { get; set; }
        public string PrintToFileName { get; set; } = "";
        public PaperSizeSet PaperSizes { get; } = new PaperSizeSet();
        public bool IsApplied { get; private set; }

        /// <summary>Stand-in helper: a paper size (printer form) the driver offers from now on.</summary>
        public void AddPaperSize(string name) => PaperSizes.Insert(new PaperSize(name));

        public void SelectNewPrintDriver(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The printer name is empty.");
            PrinterName = printerName;
            IsApplied = false;
        }

        public void Apply() => IsApplied = true;

        /// <summary>Prints the range (Current: the document's active view).</summary>
        public bool SubmitPrint()
        {
            if (PrintRange != PrintRange.Current)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The stand-in prints the current view only.");
            return SubmitPrint(_document.ActiveView);
        }

        public bool SubmitPrint(View view)
        {
            if (view == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("There is no view to print.");
            var parameters = PrintSetup.CurrentPrintSetting.PrintParameters;
            var job = new PrintJob
            {
                PrinterName = PrinterName,
                ViewId = view.Id,
                ViewName = ViewLabel(view),
                FileName = PrintToFile ? PrintToFileName : null,
                Parameters = parameters.Describe()
            };
            if (PrintToFile)
            {
                if (string.IsNullOrWhiteSpace(PrintToFileName))
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("PrintToFileName is not set.");
                var folder = Path.GetDirectoryName(Path.GetFullPath(PrintToFileName));
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                var text = new StringBuilder()
                    .AppendLine("Revit stand-in print (not a real print file)")
                    .AppendLine("Printer: " + PrinterName)
                    .AppendLine("Document: " + _document.Title)
                    .AppendLine("View: " + job.ViewName)
                    .AppendLine(job.Parameters)
                    .ToString();
                File.WriteAllText(PrintToFileName, text, Encoding.UTF8);
            }
            lock (SubmittedJobs) SubmittedJobs.Add(job);
            return true;
        }

        internal static string ViewLabel(View view) =>
            view is ViewSheet sheet ? sheet.SheetNumber + " - " + sheet.Name : view.Name;
    }
}
