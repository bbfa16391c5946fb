/*
 * Tests sheet-set export by calling the browser-organization, PDF, DWG and settings services
 * directly, in the order the sheet export view model uses them. Model builds a document whose
 * sheets are grouped into browser folders by the "Раздел" parameter. SetSheets turns one folder
 * into a set ordered by natural number comparison. ExportPdf and ExportDwg write into
 * Out/<set>/PDF or Out/<set>/DWG and return the count the services report. The tests cover
 * grouping and ordering, the saved settings round trip, merged and per-sheet PDF naming with paper
 * sizes, named DWG setups, and failure paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using prileren.Core.Features.SheetExport.Models;
using prileren.Core.Features.SheetExport.Services;
using prileren.Core.Helpers;
using Xunit;

namespace prileren.Tests
{
    /// <summary>
    /// Jobs 9 and 10 (issue #8): sheet sets to PDF and DWG. SheetExportViewModel cannot load under Mono: its
    /// compiler-made lambda cache class (SheetExportViewModel+&lt;&gt;c) has a Func&lt;Window, bool&gt; field (from
    /// SheetExportViewModel.cs:283) and LoadTree's lambdas live in that class, so the constructor fails on
    /// PresentationFramework. The tests call the services as the view model does (LoadTree/LoadState/SaveState and
    /// ExecuteExportAsync, SheetExportViewModel.cs:110-155, 210-245, 348-407).
    /// </summary>
    public class SheetExportTests : TempAppData
    {
        /// <summary>
        /// Every export goes under this folder, with one subfolder per set and then one per format.
        /// </summary>
        private string Out => Path.Combine(Root, "out");

        /// <summary>A project with a plan open and four sheets, folders by "Раздел" (АР: А-10, А-2, А-1; КЖ: КЖ-1),
        /// or with no browser organization at all.</summary>
        private static UIDocument Model(bool folders = true)
        {
            var doc = new Document("Проект");
            doc.ActiveView = new View(doc) { Name = "План 1" };
            if (folders)
            {
                // Made current for sheets, so the sheet tree has one folder per "Раздел" value: АР
                // and КЖ.
                var organization = new BrowserOrganization(doc) { Name = "По разделам" };
                organization.FolderParameterNames.Add("Раздел");
                organization.MakeCurrentForSheets();
            }
            // The sheets are created out of order, with А-10 before А-2, so the natural sort is
            // really exercised.
            foreach (var (number, name, folder) in new[] { ("А-10", "Фасады", "АР"), ("А-2", "План 2/3 этажа", "АР"), ("А-1", "План 1 этажа", "АР"), ("КЖ-1", "Фундаменты", "КЖ") })
                new ViewSheet(doc) { Name = name, SheetNumber = number }.AddParameter("Раздел", StorageType.String, folder);
            return new UIDocument(doc);
        }

        /// <summary>The sheets of a set as LoadTree lists them (SheetExportViewModel.cs:145).</summary>
        private static List<ViewSheet> SetSheets(Document doc, string set) =>
            new BrowserOrganizationService().GetSheetsTree(doc).SubFolders[set].Sheets.OrderBy(s => s.SheetNumber, new NaturalStringComparer()).ToList();

        private string Folder(string set, string kind) => Path.Combine(Out, set, kind);

        /// <summary>The PDF branch of SheetExportViewModel.cs:226-234 for a set with every sheet ticked, format "A4"
        /// (LoadTree's default) but <paramref name="a3Sheet"/>; returns what ExportSheetSet returns (what it counts).</summary>
        private int ExportPdf(UIDocument ui, string set, string printer, bool merge, List<string> warnings, string a3Sheet = null)
        {
            // Each sheet is paired with its format: A3 for the chosen sheet and A4 for all others.
            var items = SetSheets(ui.Document, set).Select(s => Tuple.Create(s, s.SheetNumber == a3Sheet ? "A3" : "A4")).ToList();
            Directory.CreateDirectory(Folder(set, "PDF"));
            // The ids of the views open before export are passed in. The printer test checks
            // afterwards that the active view is unchanged.
            var openViews = ui.GetOpenUIViews().Select(v => v.ViewId.ToInt64()).ToList();
            return new PdfExportService(ui).ExportSheetSet(items, printer, Folder(set, "PDF"), set, merge, PdfColorMode.Color, warnings, openViews);
        }

        /// <summary>The DWG branch of SheetExportViewModel.cs:236-242.</summary>
        private int ExportDwg(UIDocument ui, string set, string setup, SheetExportSummary summary)
        {
            Directory.CreateDirectory(Folder(set, "DWG"));
            return new DwgExportService(ui.Document).ExportDwg(SetSheets(ui.Document, set), setup, Folder(set, "DWG"), true, null, summary.Warnings);
        }

        /// <summary>
        /// Ordinal order sorts file names by code point. "А-10_" comes before "А-1_" because '0'
        /// precedes '_', and "А-1 - " comes before "А-10" because a space precedes '0'.
        /// </summary>
        private static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        [Fact]
        public void SheetSets_OnePerBrowserFolder_NaturalOrder_SettingsBackAfterReopen()
        {
            var doc = Model().Document;
            var sort = new NaturalStringComparer();
            var tree = new BrowserOrganizationService().GetSheetsTree(doc);
            // Natural ordering makes the folder order predictable.
            Assert.Equal(new[] { "АР", "КЖ" }, tree.SubFolders.Keys.OrderBy(k => k, sort));
            var sheets = SetSheets(doc, "АР");
            Assert.Equal(new[] { "А-1", "А-2", "А-10" }, sheets.Select(s => s.SheetNumber));
            // Without a browser organization, all sheets fall into the single folder "Не в папке".
            Assert.Equal(new[] { "Не в папке" }, new BrowserOrganizationService().GetSheetsTree(Model(folders: false).Document).SubFolders.Keys);

            // SaveState on closing, LoadState on the next opening
            SheetExportConfigService.Save(new List<SheetSetData>
            {
                new SheetSetData
                {
                    Name = "АР", ExportPdf = true, ExportDwg = true, PdfMerge = false, PdfColorMode = (int)PdfColorMode.Grayscale,
                    SelectedPrinter = "PDF24", PdfOutputPath = Out, DwgOutputPath = Out,
                    Items = sheets.Select(s => new SavedSheetData { UniqueId = s.UniqueId, Name = s.Name, Number = s.SheetNumber, Format = s.SheetNumber == "А-10" ? "A3" : "A4" }).ToList()
                }
            });
            // Load returns what Save wrote, and only the one set saved here.
            var saved = SheetExportConfigService.Load().Sets.Single();
            Assert.Equal(("АР", true, true, false, (int)PdfColorMode.Grayscale, "PDF24", Out),
                (saved.Name, saved.ExportPdf, saved.ExportDwg, saved.PdfMerge, saved.PdfColorMode, saved.SelectedPrinter, saved.PdfOutputPath));
            // sheets[2] is А-10 in natural order, the one sheet saved as A3.
            Assert.Equal("A3", saved.Items.Single(i => i.UniqueId == sheets[2].UniqueId).Format);
        }

        [Fact]
        public void RevitPdf_Merged_OneFileNamedAfterSetInSetPdfFolder()
        {
            var ui = Model();
            var warnings = new List<string>();
            // With merging, the count is still 3, one per sheet, while only one file is written.
            Assert.Equal(3, ExportPdf(ui, "АР", PdfExportService.RevitPdfPrinter, true, warnings));

            string folder = Path.Combine(Out, "АР", "PDF");
            Assert.Equal(new[] { "АР.pdf" }, Files(folder));
            string text = File.ReadAllText(Path.Combine(folder, "АР.pdf"));
            foreach (var sheet in new[] { "А-1 - План 1 этажа", "А-2 - План 2/3 этажа", "А-10 - Фасады" }) Assert.Contains("View: " + sheet, text);
            Assert.Empty(warnings);
        }

        [Fact]
        public void Printer_OneFilePerSheet_SanitisedName_IsoPaperSize()
        {
            var ui = Model();
            var pm = ui.Document.PrintManager;
            // The paper list is replaced, so sheet formats must map to the "ISO" names, with A3
            // becoming "ISO A3".
            pm.PaperSizes.Clear();
            pm.AddPaperSize("ISO A4");
            pm.AddPaperSize("ISO A3");

            var warnings = new List<string>();
            Assert.Equal(3, ExportPdf(ui, "АР", "Microsoft Print to PDF", false, warnings, a3Sheet: "А-10"));

            string folder = Path.Combine(Out, "АР", "PDF");
            // One file per sheet, named number_name, with the "/" in "План 2/3 этажа" replaced by
            // "_".
            Assert.Equal(new[] { "А-10_Фасады.pdf", "А-1_План 1 этажа.pdf", "А-2_План 2_3 этажа.pdf" }, Files(folder));
            string a10 = File.ReadAllText(Path.Combine(folder, "А-10_Фасады.pdf"));
            Assert.Contains("Printer: Microsoft Print to PDF", a10);
            Assert.Contains("Paper: ISO A3;", a10);
            Assert.Contains("Paper: ISO A4;", File.ReadAllText(Path.Combine(folder, "А-1_План 1 этажа.pdf")));
            Assert.Empty(warnings);
            // The active view is still the plan that was open before the export.
            Assert.Equal("План 1", ui.ActiveView.Name);
        }

        [Fact]
        public void Dwg_NamedSetup_OneFilePerSheetWithSetupOptions()
        {
            var ui = Model();
            // A named setup with shared coordinates turned on, which is the only setup the
            // document then has.
            ExportDWGSettings.Create(ui.Document, "Для подрядчика").SetDWGExportOptions(new DWGExportOptions { SharedCoords = true });
            Assert.Equal(new[] { "Для подрядчика" }, new DwgExportService(ui.Document).GetExportSetups());

            var summary = new SheetExportSummary();
            Assert.Equal(3, ExportDwg(ui, "АР", "Для подрядчика", summary));

            string folder = Path.Combine(Out, "АР", "DWG");
            Assert.Equal(new[] { "А-1 - План 1 этажа.dwg", "А-10 - Фасады.dwg", "А-2 - План 2_3 этажа.dwg" }, Files(folder));
            // Every DWG records SharedCoords from the setup along with MergedViews: True.
            Assert.All(Files(folder), f => Assert.Contains("MergedViews: True; SharedCoords: True", File.ReadAllText(Path.Combine(folder, f))));
            Assert.Empty(summary.Warnings);
        }

        [Fact]
        public void ErrorPaths_NoDocToolKeepsSingles_FailedExportCountsNothing_MissingDwgSetupWarns_UnknownPrinter()
        {
            var ui = Model();
            var warnings = new List<string>();

            // PDF24 with merging, pdf24-DocTool.exe not installed: nothing merged, so the single PDFs stay.
            bool hadPdf24Key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PDF24") != null;
            try { Assert.Equal(3, ExportPdf(ui, "АР", "PDF24", true, warnings)); }
            finally { if (!hadPdf24Key) Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PDF24", false); }
            // With nothing merged, the three single PDFs remain under their per-sheet names.
            Assert.Equal(new[] { "А-10_Фасады.pdf", "А-1_План 1 этажа.pdf", "А-2_План 2_3 этажа.pdf" }, Files(Folder("АР", "PDF")));
            Assert.Empty(warnings);

            // The merged file is open in a viewer: the export fails, ExportSheetSet returns 0 (what the view model counts).
            Directory.CreateDirectory(Folder("КЖ", "PDF"));
            // An exclusive lock on КЖ.pdf makes the merged write fail, so 0 is returned and a
            // warning is added.
            using (new FileStream(Path.Combine(Folder("КЖ", "PDF"), "КЖ.pdf"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal(0, ExportPdf(ui, "КЖ", PdfExportService.RevitPdfPrinter, true, warnings));
            Assert.Contains(warnings, w => w.StartsWith("Критическая ошибка Revit PDF"));

            // A DWG setup the document lacks: default options, and the summary says so.
            var summary = new SheetExportSummary();
            // With the named setup missing, the one КЖ sheet is still exported with default
            // options and SharedCoords False, and a warning is added.
            Assert.Equal(1, ExportDwg(ui, "КЖ", "Удалённая настройка", summary));
            Assert.Contains("SharedCoords: False", File.ReadAllText(Path.Combine(Folder("КЖ", "DWG"), "КЖ-1 - Фундаменты.dwg")));
            Assert.Contains(summary.Warnings, w => w.Contains("«Удалённая настройка» не найдена"));

            var service = new PdfExportService(ui);
            // The built-in PDF printer reports available. An unknown name reports unavailable with
            // a non-empty error message.
            Assert.True(service.TestPrinter(PdfExportService.RevitPdfPrinter).IsAvailable);
            var unknown = service.TestPrinter("Нет такого принтера");
            Assert.False(unknown.IsAvailable);
            Assert.False(string.IsNullOrEmpty(unknown.ErrorMessage));
        }
    }
}
