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
    public class RenumberSheetsViewModel : INotifyPropertyChanged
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

        private string _numberPrefix = "";
        public string NumberPrefix { get => _numberPrefix; set { _numberPrefix = value; OnPropertyChanged(nameof(NumberPrefix)); } }

        private int _startNumber = 1;
        public int StartNumber { get => _startNumber; set { _startNumber = value; OnPropertyChanged(nameof(StartNumber)); } }

        private int _step = 1;
        public int Step { get => _step; set { _step = value; OnPropertyChanged(nameof(Step)); } }

        private string _numberSuffix = "";
        public string NumberSuffix { get => _numberSuffix; set { _numberSuffix = value; OnPropertyChanged(nameof(NumberSuffix)); } }

        public ICommand SelectAllCommand { get; }
        public ICommand DeselectAllCommand { get; }
        public ICommand ExecuteCommand { get; }

        public RenumberSheetsViewModel(UIApplication uiapp)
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

        private void ExecuteAction()
        {
            // Порядок — как в списке окна
            var selected = Items.Where(i => i.IsSelected).ToList();
            if (selected.Count == 0) return;

            var selIds = selected.Select(x => x.ElementId).ToList();
            StartLog("RenumberSheets");
            LogInfo($"Запуск перенумерации листов. Выбрано листов: {selected.Count}");
            LogInfo($"Настройки -> Префикс: '{NumberPrefix}', Начало: {StartNumber}, Шаг: {Step}, Суффикс: '{NumberSuffix}'");

            IsProcessing = true;
            UIUpdater?.Invoke();

            try
            {
                var sheets = selected.Select(i => _doc.GetElement(i.ElementId) as ViewSheet).Where(s => s != null).ToList();
                var newNumbers = new Dictionary<ElementId, string>();
                for (int i = 0; i < sheets.Count; i++)
                    newNumbers[sheets[i].Id] = NumberPrefix + (StartNumber + i * Step) + NumberSuffix;

                // Номера, занятые листами вне выбора
                var selectedSet = new HashSet<ElementId>(sheets.Select(s => s.Id));
                var taken = new HashSet<string>(new FilteredElementCollector(_doc)
                    .OfClass(typeof(ViewSheet))
                    .Cast<ViewSheet>()
                    .Where(s => !selectedSet.Contains(s.Id))
                    .Select(s => s.SheetNumber));

                // Пропущенный лист сохраняет свой номер, который тоже становится занятым
                var skipped = new List<string>();
                bool changed = true;
                while (changed)
                {
                    changed = false;
                    foreach (var s in sheets.Where(s => newNumbers.ContainsKey(s.Id)).ToList())
                    {
                        if (!taken.Contains(newNumbers[s.Id])) continue;
                        skipped.Add($"{s.SheetNumber} - {s.Name}: номер {newNumbers[s.Id]} занят");
                        LogInfo($"ПРОПУСК: Лист '{s.SheetNumber} - {s.Name}': номер {newNumbers[s.Id]} занят другим листом.");
                        newNumbers.Remove(s.Id);
                        taken.Add(s.SheetNumber);
                        changed = true;
                    }
                }

                var toRenumber = sheets.Where(s => newNumbers.ContainsKey(s.Id)).ToList();
                using (var t = new Transaction(_doc, "Перенумерация листов"))
                {
                    t.Start();

                    // 1. Временные номера, чтобы листы могли обменяться номерами
                    foreach (var s in toRenumber)
                        s.SheetNumber = "tmp_" + Guid.NewGuid().ToString("N");

                    // 2. Итоговые номера
                    foreach (var s in toRenumber)
                    {
                        var oldNumber = selected.First(i => i.ElementId == s.Id).Number;
                        s.SheetNumber = newNumbers[s.Id];
                        LogInfo($"Лист перенумерован: {oldNumber} -> {s.SheetNumber}");
                    }

                    t.Commit();
                    LogInfo("Перенумерация листов успешно завершена.");
                }

                LoadData();
                foreach (var itm in _allItems) if (selIds.Contains(itm.ElementId)) itm.IsSelected = true;

                if (skipped.Count > 0)
                    TaskDialog.Show("Перенумерация листов",
                        $"Перенумеровано листов: {toRenumber.Count}\nПропущено (номер занят листом вне выбора): {skipped.Count}\n\n" + string.Join("\n", skipped));
            }
            catch (Exception ex)
            {
                LogError("Ошибка при перенумерации листов", ex);
                TaskDialog.Show("Ошибка", "Произошла ошибка:\n" + ex.Message);
            }
            finally
            {
                IsProcessing = false;
            }
        }

        private class Config
        {
            public string NumberPrefix { get; set; } = "";
            public int StartNumber { get; set; } = 1;
            public int Step { get; set; } = 1;
            public string NumberSuffix { get; set; } = "";
        }

        public void SaveConfig()
        {
            try
            {
                string file = prileren.Core.AppPaths.RenumberSheetsConfig;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var config = new Config
                {
                    NumberPrefix = NumberPrefix,
                    StartNumber = StartNumber,
                    Step = Step,
                    NumberSuffix = NumberSuffix,
                };
                File.WriteAllText(file, JsonConvert.SerializeObject(config));
            }
            catch { }
        }

        private void LoadConfig()
        {
            try
            {
                string file = prileren.Core.AppPaths.RenumberSheetsConfig;
                if (File.Exists(file))
                {
                    var config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(file));
                    if (config != null)
                    {
                        NumberPrefix = config.NumberPrefix ?? "";
                        StartNumber = config.StartNumber;
                        Step = config.Step;
                        NumberSuffix = config.NumberSuffix ?? "";
                    }
                }
            }
            catch { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
