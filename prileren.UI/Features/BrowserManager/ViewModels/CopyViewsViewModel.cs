/*
 * Lists the non-template views and schedules of the active Revit document in a grouped, searchable
 * list, and duplicates the selected ones under new unique names. Each run writes a log file.
 * LoadData builds the full item list, sorted by browser folder and then by name. FilterItems
 * copies the items that match the search text into the bound Items collection, and ExecuteAction
 * copies what is selected there inside one transaction. The duplicate mode, schedule category
 * option and name prefix and suffix are stored as JSON and read back when the view model is built.
 * After a run the list is rebuilt and the copied sources are selected again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.UI.Features.BrowserManager.Models;
using prileren.UI.Features.BrowserManager.Utils;
using Newtonsoft.Json;

namespace prileren.UI.Features.BrowserManager.ViewModels
{
    /// <summary>
    /// View model for the copy-views window. _allItems holds every listed view, and Items or
    /// ItemsView hold only the ones that pass the search filter. The command handlers,
    /// UpdateSelectionState and ExecuteAction all work on the filtered set.
    /// </summary>
    public class CopyViewsViewModel : INotifyPropertyChanged
    {
		     /// <summary>
		     /// Overwrites any earlier log of the same name, so each run starts a fresh file. If
		     /// this fails, _logPath keeps its previous value, which may be null, and logging then
		     /// does nothing.
		     /// </summary>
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

        /// <summary>
        /// Does nothing until StartLog has set _logPath. Write errors are swallowed so that logging
        /// can never stop the copy operation.
        /// </summary>
        private void LogInfo(string message)
        {
            try
            {
                if (!string.IsNullOrEmpty(_logPath))
                    File.AppendAllText(_logPath, $"[INFO] {DateTime.Now:HH:mm:ss} - {message}\n", Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// Adds the exception message and stack trace after the line when an exception is given,
        /// and still writes only the message when it is not.
        /// </summary>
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
        /// <summary>
        /// Built fresh inside each ExecuteAction transaction. GetUniqueViewName adds every name it
        /// hands out, so two copies in one run cannot get the same name.
        /// </summary>
        private HashSet<string> _existingViewNames;
        /// <summary>
        /// Maps each listed view id to whether that view is a schedule. UpdateSelectionState uses
        /// it so it does not have to look up elements again.
        /// </summary>
        private readonly Dictionary<ElementId, bool> _scheduleCheckMap = new Dictionary<ElementId, bool>();

        public ObservableCollection<SheetItem> Items { get; set; } = new ObservableCollection<SheetItem>();
        private ObservableCollection<SheetItem> _allItems = new ObservableCollection<SheetItem>();

        /// <summary>
        /// Set by the window that hosts this view model; nothing in this class invokes it.
        /// </summary>
        public Action RequestClose;
        /// <summary>
        /// Invoked after IsProcessing becomes true, so the window can redraw before the transaction
        /// starts.
        /// </summary>
        public Action UIUpdater;

        private bool _isProcessing;
        public bool IsProcessing { get => _isProcessing; set { _isProcessing = value; OnPropertyChanged(nameof(IsProcessing)); } }

        public ICollectionView ItemsView { get; private set; }

        private string _searchText = "";
        public string SearchText
        {
            get => _searchText;
            set { _searchText = value; OnPropertyChanged(nameof(SearchText)); FilterItems(); }
        }

        public int SelectedCount => Items.Count(i => i.IsSelected);

        private bool _dupViews = true;
        public bool DupViews
        {
            get => _dupViews;
            // Setting one of the three duplicate modes to true clears the other two, so at most
            // one is on. Setting a mode to false does not switch another one on.
            set { _dupViews = value; if (value) { DupDetails = false; DupDependent = false; } OnPropertyChanged(nameof(DupViews)); }
        }

        private bool _dupDetails = false;
        public bool DupDetails
        {
            get => _dupDetails;
            set { _dupDetails = value; if (value) { DupViews = false; DupDependent = false; } OnPropertyChanged(nameof(DupDetails)); }
        }

        private bool _dupDependent = false;
        public bool DupDependent
        {
            get => _dupDependent;
            set { _dupDependent = value; if (value) { DupViews = false; DupDetails = false; } OnPropertyChanged(nameof(DupDependent)); }
        }

        private bool _isScheduleSelected = false;
        public bool IsScheduleSelected { get => _isScheduleSelected; set { _isScheduleSelected = value; OnPropertyChanged(nameof(IsScheduleSelected)); } }

        private bool _isNormalViewSelected = true;
        public bool IsNormalViewSelected { get => _isNormalViewSelected; set { _isNormalViewSelected = value; OnPropertyChanged(nameof(IsNormalViewSelected)); } }

        private bool _changeScheduleCategory = false;
        public bool ChangeScheduleCategory
        {
            get => _changeScheduleCategory;
            set { _changeScheduleCategory = value; OnPropertyChanged(nameof(ChangeScheduleCategory)); }
        }

        public ObservableCollection<CategoryItem> AvailableCategories { get; set; } = new ObservableCollection<CategoryItem>();

        private CategoryItem _selectedTargetCategory = null;
        public CategoryItem SelectedTargetCategory
        {
            get => _selectedTargetCategory;
            set { _selectedTargetCategory = value; OnPropertyChanged(nameof(SelectedTargetCategory)); }
        }

        private string _viewNamePrefix = "";
        public string ViewNamePrefix { get => _viewNamePrefix; set { _viewNamePrefix = value; OnPropertyChanged(nameof(ViewNamePrefix)); } }

        private string _viewNameSuffix = "";
        public string ViewNameSuffix { get => _viewNameSuffix; set { _viewNameSuffix = value; OnPropertyChanged(nameof(ViewNameSuffix)); } }

        public ICommand SelectAllCommand { get; }
        public ICommand DeselectAllCommand { get; }
        public ICommand ExecuteCommand { get; }

        /// <summary>
        /// The order matters: LoadConfig sets the saved options, then LoadCategories picks a
        /// default target category, then ItemsView is created before LoadData fills Items, so
        /// grouping by GroupName is already in place.
        /// </summary>
        public CopyViewsViewModel(UIApplication uiapp)
        {
            _uiapp = uiapp;
            _doc = _uiapp.ActiveUIDocument.Document;

            LoadConfig();

            LoadCategories();

            ItemsView = CollectionViewSource.GetDefaultView(Items);
            ItemsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(SheetItem.GroupName)));

            SelectAllCommand = new RelayCommand(_ => SetSelection(true));
            DeselectAllCommand = new RelayCommand(_ => SetSelection(false));
            ExecuteCommand = new RelayCommand(_ => ExecuteAction());

            LoadData();
        }

        /// <summary>
        /// Offers only model categories that allow bound parameters, sorted by name. Each is stored
        /// with its id converted to a 64-bit number.
        /// </summary>
        private void LoadCategories()
        {
            AvailableCategories.Clear();
            var cats = _doc.Settings.Categories.Cast<Category>()
                .Where(c => c.CategoryType == CategoryType.Model && c.AllowsBoundParameters)
                .OrderBy(c => c.Name);

            foreach (var c in cats)
            {
                AvailableCategories.Add(new CategoryItem { Id = prileren.Core.Helpers.ElementIdCompat.ToInt64(c.Id), Name = c.Name });
            }

            // Default selection to first category if available
            if (AvailableCategories.Any() && SelectedTargetCategory == null)
                SelectedTargetCategory = AvailableCategories.First();
        }

        /// <summary>
        /// Left-pads every run of digits to 10 characters so that text sorting follows numeric
        /// order. For example, "Level 2" becomes "Level 0000000002" and "Level 10" becomes "Level
        /// 0000000010", so level 2 now sorts first.
        /// </summary>
        private static string PadNumbers(string input)
        {
            if (string.IsNullOrEmpty(input)) return "";
            return Regex.Replace(input, @"[0-9]+", m => m.Value.PadLeft(10, '0'));
        }

        /// <summary>
        /// Rebuilds _allItems from scratch, so any earlier selection is lost; ExecuteAction
        /// restores it afterwards. Each new item is hooked so that a selection change refreshes
        /// SelectedCount and the schedule and normal-view flags.
        /// </summary>
        private void LoadData()
        {
            _allItems.Clear();
            _scheduleCheckMap.Clear();
            var views = new FilteredElementCollector(_doc)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(v => !v.IsTemplate &&
                            v.ViewType != ViewType.ProjectBrowser &&
                            (int)v.ViewType != 214 &&                // Internal
                            v.ViewType != ViewType.SystemBrowser &&
                            v.ViewType != ViewType.DrawingSheet)     // Исключаем только Листы (Специфкации оставляем)
                .Select(v => new { View = v, Group = GetViewGroupName(v) })
                .OrderBy(x => PadNumbers(x.Group))
                .ThenBy(x => PadNumbers(x.View.Name))
                .ToList();

            foreach (var x in views)
            {
                var dupItem = new SheetItem
                {
                    ElementId = x.View.Id,
                    Name = x.View.Name,
                    IsSheet = false, // Запрет изменения номера вида вручную при копировании
                    GroupName = x.Group
                };
                // The schedule flag is recorded here per id; UpdateSelectionState relies on this
                // map being rebuilt together with _allItems.
                _scheduleCheckMap[dupItem.ElementId] = x.View is ViewSchedule;
                dupItem.PropertyChanged += (s, e) => 
                { 
                    if (e.PropertyName == nameof(SheetItem.IsSelected)) 
                    {
                        OnPropertyChanged(nameof(SelectedCount)); 
                        UpdateSelectionState();
                    }
                };
                _allItems.Add(dupItem);
            }
            FilterItems();
        }

        /// <summary>
        /// Only selected items that pass the current filter count. Ids missing from the map are
        /// treated as normal views. With nothing selected, IsNormalViewSelected is true and
        /// IsScheduleSelected is false.
        /// </summary>
        private void UpdateSelectionState()
        {
            bool hasSchedules = false;
            bool hasOthers = false;

            foreach (var item in Items.Where(x => x.IsSelected))
            {
                if (_scheduleCheckMap.TryGetValue(item.ElementId, out bool isSchedule) && isSchedule)
                    hasSchedules = true;
                else
                    hasOthers = true;
            }

            IsScheduleSelected = hasSchedules;
            IsNormalViewSelected = hasOthers || (!hasSchedules && !hasOthers);
        }

        /// <summary>
        /// Reads the document's current browser organization for each view and joins its folder
        /// names with " / ". If there is no organization, no folder, or an exception, the view
        /// falls into the fixed "Прочие виды" group.
        /// </summary>
        private string GetViewGroupName(View v)
        {
            try
            {
                var bo = BrowserOrganization.GetCurrentBrowserOrganizationForViews(_doc);
                if (bo != null)
                {
                    var folderInfos = bo.GetFolderItems(v.Id);
                    if (folderInfos != null && folderInfos.Count > 0)
                    {
                        return string.Join(" / ", folderInfos.Select(f => f.Name));
                    }
                }
            }
            catch { }
            
            return "Прочие виды";
        }

        /// <summary>
        /// Matches on a case-insensitive substring of the view name, and an empty search shows
        /// everything. Because Items is cleared and refilled rather than replaced, ItemsView stays
        /// bound to the same collection.
        /// </summary>
        private void FilterItems()
        {
            Items.Clear();
            var filtered = _allItems.Where(i => string.IsNullOrEmpty(SearchText) || i.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
            foreach (var item in filtered) Items.Add(item);
            
            UpdateSelectionState();
        }

        /// <summary>
        /// Changes only items that pass the current filter; hidden items keep their selection.
        /// </summary>
        private void SetSelection(bool isSelected)
        {
            foreach (var item in Items) item.IsSelected = isSelected;
        }

        /// <summary>
        /// Adds a space after a prefix unless it already ends in a space, '-' or '_'. For example,
        /// "A" becomes "A " while "A-" stays as is. FormatSuffix does the same in front of a
        /// suffix.
        /// </summary>
        private string FormatPrefix(string p)
        {
            if (string.IsNullOrEmpty(p)) return "";
            if (p.Last() != ' ' && p.Last() != '-' && p.Last() != '_') return p + " ";
            return p;
        }

        private string FormatSuffix(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            if (s.First() != ' ' && s.First() != '-' && s.First() != '_') return " " + s;
            return s;
        }

        /// <summary>
        /// Adds " (n)" with n counting up from 1 until the name is free. For example, if "Plan" and
        /// "Plan (1)" both exist, the result is "Plan (2)".
        /// </summary>
        private string GetUniqueViewName(string baseName)
        {
            string newName = baseName;
            int counter = 1;
            while (_existingViewNames.Contains(newName))
            {
                newName = $"{baseName} ({counter++})";
            }
            _existingViewNames.Add(newName);
            return newName;
        }

        private string SanitizeRevitName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;

            // Заменяем фигурные и квадратные скобки на круглые
            name = name.Replace('{', '(').Replace('}', ')')
                       .Replace('[', '(').Replace(']', ')');

            // Удаляем запрещённые символы (пустая строка = удалить)
            // Revit запрещает: \ : | ; < > ? ` ~, убираем и '  (НЕ трогаем (), -, ., _, пробелы, кириллицу)
            return Regex.Replace(name, @"[\\:|;<>?'`~]", "").Trim();
        }

        /// <summary>
        /// Copies only items that are selected and visible under the current filter.
        /// </summary>
        private void ExecuteAction()
        {
            var selected = ItemsView.Cast<SheetItem>().Where(i => i.IsSelected).ToList();
            if (selected.Count == 0) return;

            var selIds = selected.Select(x => x.ElementId).ToList();
            // Starts the log only once there is something to copy.
            StartLog("CopyViews");
            LogInfo($"Запуск копирования видов. Выбрано элементов: {selected.Count}");

            // The mode applies to non-schedule views. The schedule branch below always uses plain
            // Duplicate.
            var dupOption = DupDetails ? ViewDuplicateOption.WithDetailing : 
                            DupDependent ? ViewDuplicateOption.AsDependent : ViewDuplicateOption.Duplicate;
            LogInfo($"Настройки -> Тип дублирования: {dupOption}");
            if (ChangeScheduleCategory && SelectedTargetCategory != null)
                LogInfo($"Спецификации -> Назначение категории: {SelectedTargetCategory.Name}");

            IsProcessing = true;
            UIUpdater?.Invoke();

            try
            {
                using (var t = new Transaction(_doc, "Копирование видов"))
                {
                    t.Start();

                    // Taken from every View element, so the new names also avoid clashes with
                    // names that are not in the list.
                    _existingViewNames = new HashSet<string>(
                        new FilteredElementCollector(_doc).OfClass(typeof(View)).Select(v => v.Name));

                    foreach (var item in selected)
                    {
                        var elem = _doc.GetElement(item.ElementId) as View;
                        if (elem == null) continue;

                        var safeName = SanitizeRevitName(elem.Name);
                        // Sanitizes again after the prefix and suffix are added, because those may
                        // contain forbidden characters or brackets.
                        var newName = SanitizeRevitName(FormatPrefix(ViewNamePrefix) + safeName + FormatSuffix(ViewNameSuffix));
                        
                        // With an empty prefix and suffix and a name that sanitizing left
                        // unchanged, the copy would share the source's name, so " - Копия" is
                        // added before the uniqueness check.
                        if (newName == elem.Name)
                             newName += " - Копия";

                        var uniqueName = GetUniqueViewName(newName);

                        // Internal keynote and title block revision schedules skip this branch.
                        // They go through the CanViewBeDuplicated check with the chosen mode like
                        // other views.
                        if (elem is ViewSchedule sched && !sched.IsInternalKeynoteSchedule && !sched.IsTitleblockRevisionSchedule)
                        {
                            // Type conversion + rename
                            if (ChangeScheduleCategory && SelectedTargetCategory != null)
                            {
                                var targetCatId = prileren.Core.Helpers.ElementIdCompat.FromInt64(SelectedTargetCategory.Id);
                                // The new category is used only when the option is on and a target
                                // category is chosen; otherwise the schedule gets a plain
                                // duplicate.
                                prileren.UI.Features.BrowserManager.Utils.ScheduleTransferUtils.DuplicateToNewCategory(_doc, sched, targetCatId, uniqueName);
                                LogInfo($"Спецификация скопирована с новой категорией: {uniqueName}");
                            }
                            else
                            {
                                ElementId newId = sched.Duplicate(ViewDuplicateOption.Duplicate);
                                View newView = _doc.GetElement(newId) as View;
                                if (newView != null)
                                {
                                    newView.Name = uniqueName;
                                    LogInfo($"Спецификация дублирована: {uniqueName}");
                                }
                            }
                        }
                        else if (elem.CanViewBeDuplicated(dupOption))
                        {
                            ElementId newId = elem.Duplicate(dupOption);
                            View newView = _doc.GetElement(newId) as View;
                            if (newView != null)
                            {
                                newView.Name = uniqueName;
                                LogInfo($"Вид скопирован: {elem.Name} -> {uniqueName}");
                            }
                        }
                        else
                        {
                            LogInfo($"ПРОПУСК: Вид '{elem.Name}' не поддерживает выбранный тип дублирования.");
                        }
                    }
                    // Nothing is committed until every selected item has been handled. If an
                    // exception escapes, disposing the started transaction rolls back every copy
                    // made in this run.
                    t.Commit();
                    LogInfo("Копирование видов успешно завершено.");
                }

                // Reloads the list so the new copies appear, keeping the current search text, then
                // selects the source views again by id. Each selection raises the item's change
                // event, which refreshes the count and flags.
                LoadData();
                foreach (var itm in _allItems) if (selIds.Contains(itm.ElementId)) itm.IsSelected = true;
            }
            catch (Exception ex)
            {
                LogError("Ошибка при копировании видов", ex);
                TaskDialog.Show("Ошибка", "Произошла ошибка:\n" + ex.Message);
            }
            finally
            {
                // Runs on success and on error, so the busy state is always cleared.
                IsProcessing = false;
            }
        }

        private string _logPath;

        /// <summary>
        /// Saves the duplicate mode, the schedule category switch and the name prefix and suffix.
        /// The chosen target category is not saved, so LoadCategories picks the first category
        /// again on the next start.
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                string file = prileren.Core.AppPaths.CopyViewsConfig;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var config = new
                {
                    DupViews,
                    DupDetails,
                    DupDependent,
                    ChangeScheduleCategory,
                    ViewNamePrefix,
                    ViewNameSuffix,
                };
                File.WriteAllText(file, JsonConvert.SerializeObject(config));
            }
            catch { }
        }

        /// <summary>
        /// The properties are set in order through their setters, so a saved DupDetails or
        /// DupDependent value of true clears DupViews again. Fields missing from the JSON fall back
        /// to the same defaults as the field initializers. Errors are swallowed and the defaults
        /// remain.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                string file = prileren.Core.AppPaths.CopyViewsConfig;
                if (File.Exists(file))
                {
                    var json = File.ReadAllText(file);
                    var config = JsonConvert.DeserializeObject<dynamic>(json);
                    if (config != null)
                    {
                        DupViews = config.DupViews ?? true;
                        DupDetails = config.DupDetails ?? false;
                        DupDependent = config.DupDependent ?? false;
                        ChangeScheduleCategory = config.ChangeScheduleCategory ?? false;
                        ViewNamePrefix = config.ViewNamePrefix ?? "";
                        ViewNameSuffix = config.ViewNameSuffix ?? "";
                    }
                }
            }
            catch { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
