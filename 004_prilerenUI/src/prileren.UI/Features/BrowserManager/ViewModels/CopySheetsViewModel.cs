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
using Newtonsoft.Json;

namespace prileren.UI.Features.BrowserManager.ViewModels
{
    public class CopySheetsViewModel : INotifyPropertyChanged
    {
        private void StartLog(string fileName)
        {
            try
            {
                var toolDir = prileren.Core.AppPaths.EnsureToolDir("Менеджер Браузера");
                _logPath = Path.Combine(toolDir, fileName + ".log");
                File.WriteAllText(_logPath, $"=== Запуск инструмента: {fileName} | Время: {DateTime.Now} ===\n", Encoding.UTF8);
            }
            catch { }
        }

        private void LogInfo(string message)
        {
            try
            {
                if (!string.IsNullOrEmpty(_logPath))
                    File.AppendAllText(_logPath, $"[INFO] {DateTime.Now:HH:mm:ss} - {message}\n", Encoding.UTF8);
            }
            catch { }
        }

        private void LogError(string message, Exception ex = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(_logPath))
                {
                    var log = $"[ERROR] {DateTime.Now:HH:mm:ss} - {message}\n";
                    if (ex != null) log += $"Детали: {ex.Message}\nТрассировка:\n{ex.StackTrace}\n";
                    File.AppendAllText(_logPath, log, Encoding.UTF8);
                }
            }
            catch { }
        }

        private readonly UIApplication _uiapp;
        private readonly Document _doc;
        private string _logPath;

        /// <summary>Листы после поиска, в порядке CustomSheetSorter; группируются в окне по GroupName.</summary>
        public ObservableCollection<SheetItem> Items { get; set; } = new ObservableCollection<SheetItem>();
        private readonly List<SheetItem> _allItems = new List<SheetItem>();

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

        public int SelectedCount => Items.Count(i => i.IsSelected);

        private bool _dupEmpty = false;
        public bool DupEmpty
        {
            get => _dupEmpty;
            set { _dupEmpty = value; if (value) { DupViews = false; DupDetails = false; } OnPropertyChanged(nameof(DupEmpty)); }
        }

        private bool _dupViews = true;
        public bool DupViews
        {
            get => _dupViews;
            set { _dupViews = value; if (value) { DupEmpty = false; DupDetails = false; } OnPropertyChanged(nameof(DupViews)); }
        }

        private bool _dupDetails = false;
        public bool DupDetails
        {
            get => _dupDetails;
            set { _dupDetails = value; if (value) { DupEmpty = false; DupViews = false; } OnPropertyChanged(nameof(DupDetails)); }
        }

        private string _sheetNumberPrefix = "";
        public string SheetNumberPrefix { get => _sheetNumberPrefix; set { _sheetNumberPrefix = value; OnPropertyChanged(nameof(SheetNumberPrefix)); } }

        private string _sheetNumberSuffix = "";
        public string SheetNumberSuffix { get => _sheetNumberSuffix; set { _sheetNumberSuffix = value; OnPropertyChanged(nameof(SheetNumberSuffix)); } }

        public ICommand SelectAllCommand { get; }
        public ICommand DeselectAllCommand { get; }
        public ICommand ExecuteCommand { get; }

        public CopySheetsViewModel(UIApplication uiapp)
        {
            _uiapp = uiapp;
            _doc = _uiapp.ActiveUIDocument.Document;

            LoadConfig();

            SelectAllCommand = new RelayCommand(_ => SetSelection(true));
            DeselectAllCommand = new RelayCommand(_ => SetSelection(false));
            ExecuteCommand = new RelayCommand(_ => ExecuteAction());

            LoadData();
        }

        private void LoadData()
        {
            _allItems.Clear();
            var sheets = new FilteredElementCollector(_doc)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .Where(s => !s.IsPlaceholder)
                .ToList();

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
                item.PropertyChanged += (o, e) =>
                {
                    if (e.PropertyName == nameof(SheetItem.IsSelected))
                        OnPropertyChanged(nameof(SelectedCount));
                };
                _allItems.Add(item);
            }

            var sorter = new CustomSheetSorter("Number", true);
            _allItems.Sort((a, b) => sorter.Compare(a, b));
            FilterItems();
        }

        private static string GetSheetGroupName(BrowserOrganization bo, ViewSheet sheet)
        {
            try
            {
                if (bo != null)
                {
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
            var filtered = _allItems.Where(i => string.IsNullOrEmpty(SearchText)
                || (i.Name ?? "").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                || (i.Number ?? "").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
            foreach (var item in filtered) Items.Add(item);
            OnPropertyChanged(nameof(SelectedCount));
        }

        private void SetSelection(bool isSelected)
        {
            foreach (var item in Items) item.IsSelected = isSelected;
        }

        private static string GetUniqueNumber(string baseNumber, HashSet<string> taken)
        {
            string newNumber = baseNumber;
            int counter = 1;
            while (taken.Contains(newNumber))
            {
                newNumber = $"{baseNumber} ({counter++})";
            }
            return newNumber;
        }

        private void ExecuteAction()
        {
            var selected = Items.Where(i => i.IsSelected).ToList();
            if (selected.Count == 0) return;

            var selIds = selected.Select(x => x.ElementId).ToList();
            StartLog("CopySheets");
            LogInfo($"Запуск копирования листов. Выбрано листов: {selected.Count}");

            var dupOption = DupEmpty ? SheetDuplicateOption.DuplicateEmptySheet :
                            DupDetails ? SheetDuplicateOption.DuplicateSheetWithViewsAndDetailing : SheetDuplicateOption.DuplicateSheetWithViewsOnly;
            LogInfo($"Настройки -> Тип дублирования: {dupOption}");

            IsProcessing = true;
            UIUpdater?.Invoke();

            var skipped = new List<string>();
            try
            {
                using (var t = new Transaction(_doc, "Копирование листов"))
                {
                    t.Start();

                    foreach (var item in selected)
                    {
                        var sheet = _doc.GetElement(item.ElementId) as ViewSheet;
                        if (sheet == null) continue;

                        ElementId newId;
                        try
                        {
                            newId = sheet.Duplicate(dupOption);
                        }
                        catch (Exception ex)
                        {
                            skipped.Add($"{sheet.SheetNumber} - {sheet.Name}");
                            LogInfo($"ПРОПУСК: Лист '{sheet.SheetNumber} - {sheet.Name}' не поддерживает выбранный тип дублирования ({ex.Message}).");
                            continue;
                        }

                        var newSheet = _doc.GetElement(newId) as ViewSheet;
                        if (newSheet == null) continue;

                        var taken = new HashSet<string>(new FilteredElementCollector(_doc)
                            .OfClass(typeof(ViewSheet))
                            .Cast<ViewSheet>()
                            .Where(s => s.Id != newSheet.Id)
                            .Select(s => s.SheetNumber));

                        var uniqueNumber = GetUniqueNumber(SheetNumberPrefix + sheet.SheetNumber + SheetNumberSuffix, taken);
                        newSheet.SheetNumber = uniqueNumber;
                        LogInfo($"Лист скопирован: {sheet.SheetNumber} -> {uniqueNumber}");
                    }
                    t.Commit();
                    LogInfo("Копирование листов успешно завершено.");
                }

                LoadData();
                foreach (var itm in _allItems) if (selIds.Contains(itm.ElementId)) itm.IsSelected = true;

                if (skipped.Count > 0)
                    TaskDialog.Show("Копирование листов", "Не удалось скопировать листы:\n" + string.Join("\n", skipped));
            }
            catch (Exception ex)
            {
                LogError("Ошибка при копировании листов", ex);
                TaskDialog.Show("Ошибка", "Произошла ошибка:\n" + ex.Message);
            }
            finally
            {
                IsProcessing = false;
            }
        }

        private class Config
        {
            public bool DupEmpty { get; set; }
            public bool DupViews { get; set; } = true;
            public bool DupDetails { get; set; }
            public string SheetNumberPrefix { get; set; } = "";
            public string SheetNumberSuffix { get; set; } = "";
        }

        public void SaveConfig()
        {
            try
            {
                string file = prileren.Core.AppPaths.CopySheetsConfig;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var config = new Config
                {
                    DupEmpty = DupEmpty,
                    DupViews = DupViews,
                    DupDetails = DupDetails,
                    SheetNumberPrefix = SheetNumberPrefix,
                    SheetNumberSuffix = SheetNumberSuffix,
                };
                File.WriteAllText(file, JsonConvert.SerializeObject(config));
            }
            catch { }
        }

        private void LoadConfig()
        {
            try
            {
                string file = prileren.Core.AppPaths.CopySheetsConfig;
                if (File.Exists(file))
                {
                    var config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(file));
                    if (config != null)
                    {
                        DupViews = config.DupViews;
                        DupEmpty = config.DupEmpty;
                        DupDetails = config.DupDetails;
                        SheetNumberPrefix = config.SheetNumberPrefix ?? "";
                        SheetNumberSuffix = config.SheetNumberSuffix ?? "";
                    }
                }
            }
            catch { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
