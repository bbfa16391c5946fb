/*
 * Drives a Revit sheet-export window: it builds a tree of sheet sets from the document's browser
 * organization, restores saved per-set settings, and exports PDF and DWG files for each enabled
 * set. The constructor loads printers once, builds the tree, then applies the saved state. Export
 * walks the flattened tree, resolves each enabled sheet to a ViewSheet, and passes the lists to
 * PdfExportService and DwgExportService, with ReportProgress as the progress callback. Afterwards
 * it restores the active view, closes views opened during export, saves state and queues a report
 * window. Settings are persisted through SheetExportConfigService after export, after printer
 * settings are confirmed, and when the window closes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Core;
using prileren.Core.Features.SheetExport.Models;
using prileren.Core.Features.SheetExport.Services;
using prileren.Core.Helpers;
using prileren.Core.Services;
using prileren.UI.Features.SheetExport.Windows;
using prileren.UI.ViewModels;
using prileren.UI.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VistaFolderBrowserDialog = Ookii.Dialogs.WinForms.VistaFolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace prileren.UI.Features.SheetExport.ViewModels
{
    public class SheetExportViewModel : ViewModelBase
    {
        private readonly UIDocument _uiDoc;
        private readonly IBatchExportLogger _logger;
        private SheetSetViewModel _selectedSet;
        /// <summary>
        /// Setting SelectedSet also notifies DisplayedSheets, because that property is derived from
        /// it and has no setter of its own.
        /// </summary>
        public SheetSetViewModel SelectedSet { get => _selectedSet; set { _selectedSet = value; Raise(nameof(SelectedSet)); Raise(nameof(DisplayedSheets)); } }
        /// <summary>
        /// Null while no set is selected, which is the state LoadTree leaves behind.
        /// </summary>
        public IEnumerable<SheetItemViewModel> DisplayedSheets => SelectedSet?.AllNestedSheets;
        /// <summary>
        /// Filled once in the constructor; each set built afterwards receives its own copy of this
        /// list.
        /// </summary>
        private readonly List<string> _installedPrinters;
        private bool _isExporting;
        private string _progressMessage;
        private int _progressValue;
        private int _progressMax = 100;
        /// <summary>
        /// Captured from the constructing thread; every later Invoke and BeginInvoke runs work back
        /// on that thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        public bool IsExporting { get => _isExporting; set { _isExporting = value; Raise(nameof(IsExporting)); } }
        public string ProgressMessage { get => _progressMessage; set { _progressMessage = value; Raise(nameof(ProgressMessage)); } }
        public int ProgressValue { get => _progressValue; set { _progressValue = value; Raise(nameof(ProgressValue)); } }
        public int ProgressMax { get => _progressMax; set { _progressMax = value; Raise(nameof(ProgressMax)); } }

        public ObservableCollection<SheetSetViewModel> Sets { get; } = new ObservableCollection<SheetSetViewModel>();
        public ICommand ExportCommand { get; }
        public ICommand SelectPdfFolderCommand { get; }

        public SheetExportViewModel(UIDocument uiDoc, IBatchExportLogger logger = null)
        {
            _uiDoc = uiDoc;
            _logger = logger;
            _dispatcher = Dispatcher.CurrentDispatcher;

            // Загружаем принтеры один раз
            var pdfService = new PdfExportService(_uiDoc, _logger);
            // Printers are queried here only once; OpenPrinterSettings is the one place that
            // queries them again, and only for a single set.
            _installedPrinters = pdfService.GetInstalledPrinters();

            // The command can run only while no export is in progress; IsExporting is cleared in
            // ExecuteExportAsync's finally block.
            ExportCommand = new RelayCommand(
                async () => await ExecuteExportAsync(),
                () => !IsExporting
            );

            // The command parameter is ignored. Because of the short-circuit, the dialog is not
            // shown at all when no set is selected, and the chosen folder goes only to the
            // selected set.
            SelectPdfFolderCommand = new RelayCommand<object>(p =>
            {
                using (var dialog = new VistaFolderBrowserDialog())
                {
                    if (SelectedSet != null && dialog.ShowDialog() == DialogResult.OK)
                    {
                        SelectedSet.PdfOutputPath = dialog.SelectedPath;
                    }
                }
            }, null);

            // LoadTree must run before LoadState, because LoadState matches saved sets by name
            // against the tree that LoadTree has just built.
            LoadTree();
            LoadState();
        }
        /// <summary>
        /// Appends a timestamped line tagged [UI] to the export log and swallows any failure, so
        /// logging can never interrupt an export.
        /// </summary>
        private void WriteLog(string message)
        {
            try
            {
                AppPaths.EnsureDirectories();
                System.IO.File.AppendAllText(
                    AppPaths.SheetExportLog,
                    $"{DateTime.Now:HH:mm:ss} | [UI] {message}{Environment.NewLine}");
            }
            catch { }
        }

        /// <summary>
        /// After the three properties change, the synchronous Invoke of an empty action at
        /// Background priority returns only after the dispatcher has drained its higher-priority
        /// queued work. That lets bindings and rendering catch up while export keeps the thread
        /// busy.
        /// </summary>
        private void ReportProgress(int current, int total, string message)
        {
            ProgressValue = current;
            ProgressMax = total;
            ProgressMessage = message;
            _dispatcher.Invoke(() => { }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Depth-first pre-order: each set is listed before its subfolders. For roots A (with child
        /// A1) and B, the result is A, A1, B. A new list is built on every call.
        /// </summary>
        private IEnumerable<SheetSetViewModel> GetFlatSets()
        {
            var list = new List<SheetSetViewModel>();
            void Traverse(IEnumerable<SheetSetViewModel> nodes)
            {
                foreach (var node in nodes) { list.Add(node); Traverse(node.SubFolders); }
            }
            Traverse(Sets);
            return list;
        }

        /// <summary>
        /// Only the root's subfolders become top-level sets, and WireEvents is called only on those
        /// top-level sets, not on their nested children.
        /// </summary>
        private void LoadTree()
        {
            var service = new BrowserOrganizationService();
            var root = service.GetSheetsTree(_uiDoc.Document);
            var dwgConfigs = new DwgExportService(_uiDoc.Document).GetExportSetups();
            // The same comparer orders folder keys at every level and sheet numbers inside each
            // folder.
            var comparer = new NaturalStringComparer();
            Sets.Clear();

            foreach (var kvp in root.SubFolders.OrderBy(k => k.Key, comparer))
            {
                var set = BuildSetViewModel(kvp.Value, null, dwgConfigs, comparer);
                set.WireEvents(); // Подключаем трекер НАСТРОЕК
                Sets.Add(set);
            }
            // Clearing the selection leaves DisplayedSheets null until the user picks a set.
            SelectedSet = null;
        }

        /// <summary>
        /// Recursively converts one folder node into a set view model, sharing the DWG
        /// configuration list contents and the comparer across all levels.
        /// </summary>
        private SheetSetViewModel BuildSetViewModel(BrowserOrganizationService.FolderNode node, SheetSetViewModel parent, List<string> dwgConfigs, NaturalStringComparer comparer)
        {
            // These defaults apply only until LoadState overwrites them with saved values for a
            // set of the same name.
            var setModel = new SheetExportSet { Name = node.Name, ExportPdf = true, PdfMerge = true };
            var vm = new SheetSetViewModel(setModel, parent);

            vm.PdfOutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            vm.DwgOutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            vm.AvailablePrinters = new List<string>(_installedPrinters);
            // With no installed printers, the list is empty and the set falls back to the
            // service's RevitPdfPrinter name.
            vm.SelectedPrinter = vm.AvailablePrinters.FirstOrDefault() ?? PdfExportService.RevitPdfPrinter;

            string fileName = node.Name;
            // Nested sets take the top-level ancestor's name as a prefix, not the immediate
            // parent's. For Project > Stage > Part, Part's file name is "Project - Part", while
            // Project itself keeps "Project".
            if (parent != null) { var root = parent; while (root.Parent != null) root = root.Parent; fileName = root.Name + " - " + node.Name; }
            vm.PdfFileName = SanitizeFileName(fileName);

            vm.DwgConfigurations = new List<string>(dwgConfigs);
            vm.SelectedDwgConfiguration = vm.DwgConfigurations.FirstOrDefault();

            foreach (var sheet in node.Sheets.OrderBy(s => s.SheetNumber, comparer))
            {
                // Every sheet starts as "A4". Its real format comes later from background
                // detection or from the saved state.
                var itemModel = new SheetExportItem { Id = sheet.Id, UniqueId = sheet.UniqueId, Name = sheet.Name, SheetNumber = sheet.SheetNumber, Format = "A4", IsSelected = false };
                var itemVm = new SheetItemViewModel(itemModel);
                // Export only picks up sheets with IsEnabled set, so nothing is exported until the
                // user enables sheets.
                itemVm.IsEnabled = false;
                vm.Sheets.Add(itemVm);
            }

            foreach (var subKvp in node.SubFolders.OrderBy(k => k.Key, comparer)) vm.SubFolders.Add(BuildSetViewModel(subKvp.Value, vm, dwgConfigs, comparer));
            return vm;
        }

        /// <summary>
        /// The map is keyed by element id as a long and is built on the calling thread. Each sheet
        /// id may appear in only one set, because ToDictionary throws on a repeated key.
        /// </summary>
        public void StartBackgroundFormatDetection()
        {
            var flatSets = GetFlatSets();
            var sheetMap = flatSets.SelectMany(s => s.Sheets).ToDictionary(i => i.Model.Id.ToInt64(), i => i);

            // На потоке Revit (API доступен только ему), когда окно уже отрисовано
            _dispatcher.BeginInvoke(new Action(() => {
                try
                {
                    // Only sheets present in the tree are passed to the detector, so sheets
                    // outside the browser folders are not measured.
                    var sheetsFromDoc = new FilteredElementCollector(_uiDoc.Document)
                        .OfClass(typeof(ViewSheet))
                        .WhereElementIsNotElementType()
                        .Cast<ViewSheet>()
                        .Where(s => sheetMap.ContainsKey(s.Id.ToInt64()))
                        .ToList();

                    var formats = SheetFormatDetector.GetSheetFormats(_uiDoc.Document, sheetsFromDoc);

                    // Results are applied in a second queued action, so the item updates happen
                    // after the whole detection pass has finished.
                    _dispatcher.BeginInvoke(new Action(() => {
                        foreach (var kvp in formats)
                        {
                            if (sheetMap.TryGetValue(kvp.Key.ToInt64(), out var itemVm))
                            {
                                // An unlisted format is inserted at the front, so the selected
                                // value is always one of the item's available formats.
                                if (!itemVm.AvailableFormats.Contains(kvp.Value))
                                {
                                    itemVm.AvailableFormats.Insert(0, kvp.Value);
                                }
                                itemVm.SelectedFormat = kvp.Value;
                            }
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // Any failure is only logged; sheets keep whatever formats they had before
                    // detection.
                    WriteLog("Ошибка форматов: " + ex.Message);
                }
            }), DispatcherPriority.Background);
        }
        /// <summary>
        /// All of the work runs on the calling thread; only ReportProgress lets the window repaint
        /// during the export.
        /// </summary>
        private async Task ExecuteExportAsync()
        {
            IsExporting = true;
            WriteLog("Нажата кнопка ЭКСПОРТ.");
            // The active view and the ids of the views already open are recorded so the finally
            // block can restore the user's workspace.
            var originalView = _uiDoc.ActiveView;
            var initialOpenViews = _uiDoc.GetOpenUIViews().Select(v => v.ViewId.ToInt64()).ToList();
            var summary = new SheetExportSummary();
            var stopwatch = Stopwatch.StartNew();

            try
            {
                var pdfService = new PdfExportService(_uiDoc, _logger);
                // A set is processed only if it is export-enabled and has at least one of PDF or
                // DWG switched on.
                var setsToProcess = GetFlatSets().Where(s => s.IsExportEnabled && (s.ExportPdf || s.ExportDwg)).ToList();

                foreach (var set in setsToProcess)
                {
                    var viewSheets = new List<ViewSheet>();
                    var printItems = new List<Tuple<ViewSheet, string>>();

                    // Only enabled sheets are used. Ids that no longer resolve to a ViewSheet are
                    // skipped without a warning.
                    foreach (var sheetVm in set.Sheets.Where(sh => sh.IsEnabled))
                    {
                        var viewSheet = _uiDoc.Document.GetElement(sheetVm.Model.Id) as ViewSheet;
                        if (viewSheet != null)
                        {
                            viewSheets.Add(viewSheet);
                            printItems.Add(new Tuple<ViewSheet, string>(viewSheet, sheetVm.SelectedFormat));
                        }
                    }

                    // A set with no resolvable sheets adds nothing to the totals and creates no
                    // folders.
                    if (viewSheets.Any())
                    {
                        summary.TotalSheets += viewSheets.Count;
                        // For a PdfOutputPath of the desktop and a PdfFileName of "Project -
                        // Part", the folder is Desktop\Project - Part. Both the PDF and DWG
                        // subfolders are placed under this folder, which is built from
                        // PdfOutputPath.
                        string setFolderPath = Path.Combine(set.PdfOutputPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop), SanitizeFileName(set.PdfFileName ?? set.Name));

                        if (set.ExportPdf)
                        {
                            string pdfFolder = Path.Combine(setFolderPath, "PDF");
                            if (!Directory.Exists(pdfFolder)) Directory.CreateDirectory(pdfFolder);
                            // "PDF24" is used when no printer is selected. The warnings list and
                            // the initially open view ids are handed to the service together with
                            // the progress callback.
                            int pdfCount = pdfService.ExportSheetSet(printItems, set.SelectedPrinter ?? "PDF24", pdfFolder, set.PdfFileName ?? set.Name, set.PdfMerge, (PdfColorMode)set.PdfColorMode, summary.Warnings, initialOpenViews, ReportProgress);
                            summary.PdfExported += pdfCount;
                        }

                        if (set.ExportDwg)
                        {
                            string dwgFolder = Path.Combine(setFolderPath, "DWG");
                            if (!Directory.Exists(dwgFolder)) Directory.CreateDirectory(dwgFolder);
                            var dwgService = new DwgExportService(_uiDoc.Document);
                            int exportedCount = dwgService.ExportDwg(viewSheets, set.SelectedDwgConfiguration, dwgFolder, true, ReportProgress, summary.Warnings);
                            summary.DwgExported += exportedCount;
                            // A shortfall is reported per set; for example, 8 sheets exported out
                            // of 10 produces "DWG exported for 8 of 10 sheets".
                            if (exportedCount < viewSheets.Count)
                                summary.Warnings.Add($"«{set.Name}»: DWG экспортирован для {exportedCount} из {viewSheets.Count} листов.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops all remaining sets, but counts already added to the summary
                // are kept and the report is still shown.
                WriteLog("[ОШИБКА] " + ex.Message);
                summary.Warnings.Add("Критическая ошибка: " + ex.Message);
            }
            finally
            {
                try
                {
                    // Views are compared by id value, and the active view is switched back only
                    // when it actually changed.
                    if (originalView != null && originalView.Id.ToInt64() != _uiDoc.ActiveView.Id.ToInt64()) _uiDoc.ActiveView = originalView;
                    foreach (var uiView in _uiDoc.GetOpenUIViews())
                    {
                        // Closes each view opened during export, except the original view (-1
                        // stands in when there was none). Close failures are ignored, so one
                        // stubborn view does not stop the others from closing.
                        if (!initialOpenViews.Contains(uiView.ViewId.ToInt64()) && uiView.ViewId.ToInt64() != (originalView?.Id.ToInt64() ?? -1))
                        { try { uiView.Close(); } catch { } }
                    }
                }
                catch { }

                // Re-enables the export command before the report appears.
                IsExporting = false;
                // State is saved even when the export failed.
                SaveState();

                stopwatch.Stop();
                summary.Duration = stopwatch.Elapsed;

                // The report is queued rather than shown inline, so it opens after this method has
                // finished. It is owned by the active WPF window when one can be found.
                _dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        var reportWindow = new SheetExportReportWindow(summary);
                        try
                        {
                            if (Application.Current != null)
                            {
                                var activeWindow = Application.Current.Windows
                                    .OfType<Window>()
                                    .FirstOrDefault(w => w.IsActive);

                                if (activeWindow != null)
                                {
                                    reportWindow.Owner = activeWindow;
                                    reportWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                }
                            }
                            else
                            {
                                // Without a WPF Application object, there is no owner to attach
                                // to, so the report is centered on screen and kept on top.
                                reportWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                reportWindow.Topmost = true;
                            }
                        }
                        catch
                        {
                            reportWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            reportWindow.Topmost = true;
                        }

                        reportWindow.ShowDialog();
                    }),
                    DispatcherPriority.Normal);
            }
        }

        // Открытие настроек печати для выбранного набора (или первого доступного).
        // После подтверждения окна применяет галочки PDF/DWG, принтер, цветность и объединение ко ВСЕМ наборам,
        // чтобы пользователь мог настроить всё разом, а не отдельно для каждой папки.
        public void OpenPrinterSettings(Window owner)
        {
            var targetSet = SelectedSet ?? GetFlatSets().FirstOrDefault();
            if (targetSet == null)
                return;

            var pdfService = new PdfExportService(_uiDoc, _logger);
            // Only the target set's printer list is refreshed; the other sets keep the list taken
            // in the constructor.
            targetSet.AvailablePrinters = pdfService.GetInstalledPrinters();

            var win = new PrinterSettingsWindow(pdfService)
            {
                Owner = owner,
                DataContext = targetSet
            };

            if (win.ShowDialog() == true)
            {
                // Output paths, file names and DWG configuration are not copied, so each set keeps
                // its own destination.
                foreach (var s in GetFlatSets().Where(s => s != targetSet))
                {
                    s.ExportPdf = targetSet.ExportPdf;
                    s.ExportDwg = targetSet.ExportDwg;
                    s.SelectedPrinter = targetSet.SelectedPrinter;
                    s.PdfColorMode = targetSet.PdfColorMode;
                    s.PdfMerge = targetSet.PdfMerge;
                }
                SaveState();
            }
        }

        // Вызывается при закрытии главного окна — сохраняем состояние на случай,
        // если пользователь не запускал экспорт, а просто закрыл окно в Revit.
        public void OnWindowClosing()
        {
            SaveState();
        }

        /// <summary>
        /// Saved sets are matched to tree sets by name, ignoring case. Saved sets with no matching
        /// tree set are ignored, and when names repeat, only the first tree set with that name
        /// receives the values. Saved values, including the output paths, replace the defaults set
        /// in BuildSetViewModel.
        /// </summary>
        private void LoadState()
        {
            var config = SheetExportConfigService.Load();
            if (config?.Sets == null || config.Sets.Count == 0)
                return;

            var flatSets = GetFlatSets().ToList();

            foreach (var savedSet in config.Sets)
            {
                var setVm = flatSets.FirstOrDefault(s => string.Equals(s.Name, savedSet.Name, StringComparison.OrdinalIgnoreCase));
                if (setVm == null)
                    continue;

                setVm.ExportPdf = savedSet.ExportPdf;
                setVm.ExportDwg = savedSet.ExportDwg;
                setVm.PdfMerge = savedSet.PdfMerge;
                setVm.PdfColorMode = savedSet.PdfColorMode;
                setVm.SelectedPrinter = savedSet.SelectedPrinter;
                setVm.PdfOutputPath = savedSet.PdfOutputPath;
                setVm.DwgOutputPath = savedSet.DwgOutputPath;

                foreach (var savedItem in savedSet.Items ?? new List<SavedSheetData>())
                {
                    // Sheets are matched by UniqueId, ignoring case, and only within the same set.
                    var sheetVm = setVm.Sheets.FirstOrDefault(si =>
                        string.Equals(si.Model.UniqueId, savedItem.UniqueId, StringComparison.OrdinalIgnoreCase));

                    // Blank saved formats are skipped, so those sheets keep their current format.
                    if (sheetVm != null && !string.IsNullOrWhiteSpace(savedItem.Format))
                        sheetVm.SelectedFormat = savedItem.Format;
                }
            }
        }

        /// <summary>
        /// Writes every set in flattened order, together with each sheet's current format. Sheet
        /// enabled flags, file names and DWG configuration are not part of the saved data.
        /// </summary>
        private void SaveState()
        {
            var sets = GetFlatSets()
                .Select(set => new SheetSetData
                {
                    Name = set.Name,
                    ExportPdf = set.ExportPdf,
                    ExportDwg = set.ExportDwg,
                    PdfMerge = set.PdfMerge,
                    PdfColorMode = set.PdfColorMode,
                    SelectedPrinter = set.SelectedPrinter,
                    PdfOutputPath = set.PdfOutputPath,
                    DwgOutputPath = set.DwgOutputPath,
                    Items = set.Sheets
                        .Select(sheet => new SavedSheetData
                        {
                            UniqueId = sheet.Model.UniqueId,
                            Name = sheet.Model.Name,
                            Number = sheet.Model.SheetNumber,
                            Format = sheet.SelectedFormat
                        })
                        .ToList()
                })
                .ToList();

            SheetExportConfigService.Save(sets);
        }

        /// <summary>
        /// Null or whitespace input returns "SheetExport". Otherwise, each character that is
        /// invalid in a file name becomes '_' and the result is trimmed; for example, "A/B: plan "
        /// becomes "A_B_ plan".
        /// </summary>
        private static string SanitizeFileName(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "SheetExport";
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            var sanitized = value;
            foreach (var invalidChar in invalidChars) sanitized = sanitized.Replace(invalidChar, '_');
            return sanitized.Trim();
        }
    }
}
