/*
 * Provides the shared base for sheet-list windows. The constructor takes the active document, lets
 * the subclass load its saved settings, builds the three commands and fills the list. LoadData
 * reads every non-placeholder sheet, tags it with its browser folder path, sorts the list once and
 * feeds Items through FilterItems; every change of the search text re-runs FilterItems. Subclasses
 * implement ExecuteAction, SaveConfig and LoadConfig. They write a per-run log with StartLog,
 * LogInfo and LogError, and use LoadData and _allItems to refresh and reselect after a change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.UI.Features.BrowserManager.Models;
using prileren.UI.Features.BrowserManager.Utils;

namespace prileren.UI.Features.BrowserManager.ViewModels
{
    /// <summary>
    /// Общая часть окон со списком листов активного документа (копирование, перенумерация):
    /// листы по папкам браузера в порядке CustomSheetSorter, поиск, выбор, журнал и настройки.
    /// </summary>
    public abstract class SheetListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The file is overwritten, so each run keeps only its own log. Errors are swallowed; if
        /// _logPath was never set, LogInfo and LogError write nothing.
        /// </summary>
        protected void StartLog(string fileName)
        {
            try
            {
                var toolDir = prileren.Core.AppPaths.EnsureToolDir("Менеджер Браузера");
                _logPath = Path.Combine(toolDir, fileName + ".log");
                File.WriteAllText(_logPath, $"=== Запуск инструмента: {fileName} | Время: {DateTime.Now} ===\n", Encoding.UTF8);
            }
            catch { }
        }

        protected void LogInfo(string message)
        {
            try
            {
                if (!string.IsNullOrEmpty(_logPath))
                    File.AppendAllText(_logPath, $"[INFO] {DateTime.Now:HH:mm:ss} - {message}\n", Encoding.UTF8);
            }
            catch { }
        }

        protected void LogError(string message, Exception ex = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(_logPath))
                {
                    var log = $"[ERROR] {DateTime.Now:HH:mm:ss} - {message}\n";
                    // The exception details add the message and stack trace under the error line.
                    if (ex != null) log += $"Детали: {ex.Message}\nТрассировка:\n{ex.StackTrace}\n";
                    File.AppendAllText(_logPath, log, Encoding.UTF8);
                }
            }
            catch { }
        }

        protected readonly Document _doc;
        private string _logPath;

        /// <summary>Листы после поиска, в порядке CustomSheetSorter; группируются в окне по GroupName.</summary>
        public ObservableCollection<SheetItem> Items { get; set; } = new ObservableCollection<SheetItem>();
        /// <summary>
        /// _allItems holds every sheet, and Items is the filtered subset. Both share the same
        /// SheetItem objects, so a selection made in Items is seen through _allItems.
        /// </summary>
        protected readonly List<SheetItem> _allItems = new List<SheetItem>();

        public Action RequestClose;
        public Action UIUpdater;

        private bool _isProcessing;
        public bool IsProcessing { get => _isProcessing; set { _isProcessing = value; OnPropertyChanged(nameof(IsProcessing)); } }

        private string _searchText = "";
        public string SearchText
        {
            get => _searchText;
            set { _searchText = value; OnPropertyChanged(nameof(SearchText)); FilterItems(); }
        }

        /// <summary>
        /// Only visible items are counted. Subclasses also read Items, so sheets hidden by the
        /// search are neither counted nor processed, even if selected.
        /// </summary>
        public int SelectedCount => Items.Count(i => i.IsSelected);

        public ICommand SelectAllCommand { get; }
        public ICommand DeselectAllCommand { get; }
        public ICommand ExecuteCommand { get; }

        protected SheetListViewModel(UIApplication uiapp)
        {
            _doc = uiapp.ActiveUIDocument.Document;

            // LoadConfig runs inside the base constructor, before the subclass constructor body.
            // Subclass field initializers have already run, so their defaults are in place.
            LoadConfig();

            SelectAllCommand = new RelayCommand(_ => SetSelection(true));
            DeselectAllCommand = new RelayCommand(_ => SetSelection(false));
            ExecuteCommand = new RelayCommand(_ => ExecuteAction());

            LoadData();
        }

        protected void LoadData()
        {
            _allItems.Clear();
            var sheets = new FilteredElementCollector(_doc)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .Where(s => !s.IsPlaceholder)
                .ToList();

            // GetSheetGroupName accepts a null organization and falls back to the default group.
            var bo = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(_doc);
            foreach (var s in sheets)
            {
                var item = new SheetItem
                {
                    ElementId = s.Id,
                    Name = s.Name,
                    Number = s.SheetNumber,
                    IsSheet = true,
                    GroupName = GetSheetGroupName(bo, s)
                };
                // Each item's selection change re-raises SelectedCount, so the counter stays
                // current.
                item.PropertyChanged += (o, e) =>
                {
                    if (e.PropertyName == nameof(SheetItem.IsSelected))
                        OnPropertyChanged(nameof(SelectedCount));
                };
                _allItems.Add(item);
            }

            var sorter = new CustomSheetSorter("Number", true);
            // Sorting happens once on _allItems, and filtering keeps this order.
            _allItems.Sort((a, b) => sorter.Compare(a, b));
            FilterItems();
        }

        private static string GetSheetGroupName(BrowserOrganization bo, ViewSheet sheet)
        {
            try
            {
                if (bo != null)
                {
                    // Folder names are joined with " / ", so folders AR and Plans give "AR /
                    // Plans". No folders, or any exception, gives the fixed not-in-folder label.
                    var folderInfos = bo.GetFolderItems(sheet.Id);
                    if (folderInfos != null && folderInfos.Count > 0)
                        return string.Join(" / ", folderInfos.Select(f => f.Name));
                }
            }
            catch { }

            return "Не в папке";
        }

        private void FilterItems()
        {
            Items.Clear();
            // An empty search shows every sheet. Otherwise it matches substrings of the name or
            // number case-insensitively, so "a1" matches number A101.
            var filtered = _allItems.Where(i => string.IsNullOrEmpty(SearchText)
                || (i.Name ?? "").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                || (i.Number ?? "").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
            foreach (var item in filtered) Items.Add(item);
            OnPropertyChanged(nameof(SelectedCount));
        }

        private void SetSelection(bool isSelected)
        {
            // Only visible items change, so sheets hidden by the search keep their selection.
            foreach (var item in Items) item.IsSelected = isSelected;
        }

        protected abstract void ExecuteAction();

        public abstract void SaveConfig();

        protected abstract void LoadConfig();

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
