/*
 * Lets the user pick another open document or a loaded link as a source, list its parameter
 * filters, view templates, parameter elements or sheets, and copy the checked ones into the active
 * Revit document. Changing the source, the category or the duplicate-number option reloads the
 * item list from scratch, which clears every selection. ExecuteCopy does all copying inside one
 * transaction and commits it only if at least one item was added or updated. Existing filters with
 * the same name are overwritten in place, and sheets whose numbers are taken can still be copied
 * by appending zero-width spaces to the number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using prileren.UI.Features.FilterCopy.Utils;

namespace prileren.UI.Features.FilterCopy.ViewModels
{
    /// <summary>
    /// Holds the window state for the copy dialog and the Revit queries behind it; every list it
    /// fills comes from live collectors on the source and active documents.
    /// </summary>
    public class FilterCopyViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The target of every copy; sources are always other documents.
        /// </summary>
        private readonly Document _activeDoc;
        private CopyCategory _selectedCategory;
        private string _selectedTitleBlock;
        private bool _allowDuplicateNumbers;
        /// <summary>
        /// When true, zero-width spaces are added until the sheet number is free; when false,
        /// exactly InvisibleCharsCount of them are added.
        /// </summary>
        private bool _isAutoInvisibleChars = true;
        /// <summary>
        /// Used only in manual mode, as the count for new string(char, count) in ExecuteCopy.
        /// </summary>
        private int _invisibleCharsCount = 1;
        private bool _copyPlacedViews = true;
        private bool _copyPlacedSchedules = true;
        private SourceItemViewModel _selectedSource;

        /// <summary>
        /// U+200B, a single zero-width space; ExecuteCopy appends it to make a taken sheet number
        /// distinct while it looks the same.
        /// </summary>
        private static readonly string ZeroWidthSpace = char.ConvertFromUtf32(8203);

        public ObservableCollection<SourceItemViewModel> Sources { get; set; } = new ObservableCollection<SourceItemViewModel>();
        public ObservableCollection<CopyItemViewModel> Items { get; set; } = new ObservableCollection<CopyItemViewModel>();
        public ObservableCollection<string> TitleBlocks { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Default view over Items; grouping by GroupName is added only in sheets mode, so sheets
        /// appear under section headings.
        /// </summary>
        public System.ComponentModel.ICollectionView ItemsView { get; private set; }

        #region Привязка RadioButton
        /// <summary>
        /// Each mode setter acts only on true, so the false a radio button sends when it is
        /// unchecked is ignored; switching to a mode reloads the item list.
        /// </summary>
        public bool IsFiltersMode
        {
            get => _selectedCategory == CopyCategory.Filters;
            set { if (value) { _selectedCategory = CopyCategory.Filters; OnPropertyChanged(nameof(IsFiltersMode)); OnPropertyChanged(nameof(IsSheetsMode)); LoadItemsFromSelectedSource(); } }
        }
        public bool IsTemplatesMode
        {
            get => _selectedCategory == CopyCategory.ViewTemplates;
            set { if (value) { _selectedCategory = CopyCategory.ViewTemplates; OnPropertyChanged(nameof(IsTemplatesMode)); OnPropertyChanged(nameof(IsSheetsMode)); LoadItemsFromSelectedSource(); } }
        }
        public bool IsParametersMode
        {
            get => _selectedCategory == CopyCategory.Parameters;
            set { if (value) { _selectedCategory = CopyCategory.Parameters; OnPropertyChanged(nameof(IsParametersMode)); OnPropertyChanged(nameof(IsSheetsMode)); LoadItemsFromSelectedSource(); } }
        }
        public bool IsSheetsMode
        {
            get => _selectedCategory == CopyCategory.Sheets;
            set { if (value) { _selectedCategory = CopyCategory.Sheets; OnPropertyChanged(nameof(IsSheetsMode)); OnPropertyChanged(nameof(IsSheetsMode)); LoadItemsFromSelectedSource(); } }
        }

        /// <summary>
        /// Holds a title block type name, or the first entry of TitleBlocks, which ExecuteCopy
        /// treats as keeping the copied sheet's own title block.
        /// </summary>
        public string SelectedTitleBlock { get => _selectedTitleBlock; set { _selectedTitleBlock = value; OnPropertyChanged(nameof(SelectedTitleBlock)); } }
        /// <summary>
        /// Reloads items because both the enabled state and the status text of sheets with taken
        /// numbers depend on this flag.
        /// </summary>
        public bool AllowDuplicateNumbers { get => _allowDuplicateNumbers; set { _allowDuplicateNumbers = value; OnPropertyChanged(nameof(AllowDuplicateNumbers)); LoadItemsFromSelectedSource(); } }

        /// <summary>
        /// IsAutoInvisibleChars and IsManualInvisibleChars are two views of the same flag, so each
        /// setter notifies both.
        /// </summary>
        public bool IsAutoInvisibleChars { get => _isAutoInvisibleChars; set { _isAutoInvisibleChars = value; OnPropertyChanged(nameof(IsAutoInvisibleChars)); OnPropertyChanged(nameof(IsManualInvisibleChars)); } }
        public bool IsManualInvisibleChars { get => !_isAutoInvisibleChars; set { _isAutoInvisibleChars = !value; OnPropertyChanged(nameof(IsManualInvisibleChars)); OnPropertyChanged(nameof(IsAutoInvisibleChars)); } }
        public int InvisibleCharsCount { get => _invisibleCharsCount; set { _invisibleCharsCount = value; OnPropertyChanged(nameof(InvisibleCharsCount)); } }

        public bool CopyPlacedViews { get => _copyPlacedViews; set { _copyPlacedViews = value; OnPropertyChanged(nameof(CopyPlacedViews)); } }
        public bool CopyPlacedSchedules { get => _copyPlacedSchedules; set { _copyPlacedSchedules = value; OnPropertyChanged(nameof(CopyPlacedSchedules)); } }
        #endregion

        /// <summary>
        /// Setting a source, including the first one chosen in LoadSources, rebuilds Items for the
        /// current category.
        /// </summary>
        public SourceItemViewModel SelectedSource
        {
            get => _selectedSource;
            set
            {
                _selectedSource = value;
                OnPropertyChanged(nameof(SelectedSource));
                LoadItemsFromSelectedSource();
            }
        }

        /// <summary>
        /// CopyCommand is enabled only while at least one item is selected; items and
        /// SetAllSelection call UpdateCommandStatus so the button re-queries this.
        /// </summary>
        public ICommand CopyCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand DeselectAllCommand { get; }

        /// <summary>
        /// Raised only after a copy whose transaction was committed.
        /// </summary>
        public event Action RequestClose;

        /// <summary>
        /// Commands must exist before LoadSources, because selecting a source reloads items and
        /// calls UpdateCommandStatus, which reads CopyCommand.
        /// </summary>
        public FilterCopyViewModel(Document activeDoc)
        {
            _activeDoc = activeDoc;
            CopyCommand = new RelayCommand(ExecuteCopy, () => Items.Any(f => f.IsSelected));
            SelectAllCommand = new RelayCommand(() => SetAllSelection(true));
            DeselectAllCommand = new RelayCommand(() => SetAllSelection(false));

            // Created before LoadSources because loading items clears and sets
            // ItemsView.GroupDescriptions.
            ItemsView = System.Windows.Data.CollectionViewSource.GetDefaultView(Items);

            LoadTitleBlocks();
            LoadSources();
        }

        /// <summary>
        /// Fills the title block choices with distinct type names from the active document, sorted
        /// by name, after a fixed keep-original entry.
        /// </summary>
        private void LoadTitleBlocks()
        {
            TitleBlocks.Clear();
            TitleBlocks.Add("Оставить исходную");

            // Distinct merges types from different families that share a name; ExecuteCopy later
            // takes the first type with the chosen name.
            var titleblocks = new FilteredElementCollector(_activeDoc)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .WhereElementIsElementType()
                .Select(tb => tb.Name)
                .Distinct()
                .OrderBy(n => n);

            foreach (var tb in titleblocks) TitleBlocks.Add(tb);
            // Selects the keep-original entry, since it is always added first.
            SelectedTitleBlock = TitleBlocks.FirstOrDefault();
        }

        /// <summary>
        /// Lists source candidates in two passes: open project documents, then documents of link
        /// instances in the active document.
        /// </summary>
        private void LoadSources()
        {
            Sources.Clear();
            foreach (Document doc in _activeDoc.Application.Documents)
            {
                // Skips links, families and the active document itself, so only other open
                // projects are offered here.
                if (!doc.IsLinked && !doc.IsFamilyDocument && !doc.Equals(_activeDoc))
                {
                    Sources.Add(new SourceItemViewModel { Name = doc.Title, SourceDoc = doc, IsLink = false });
                }
            }

            var links = new FilteredElementCollector(_activeDoc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>().ToList();
            foreach (var link in links)
            {
                Document linkDoc = link.GetLinkDocument();
                // Link instances without a loaded document are left out.
                if (linkDoc != null)
                {
                    Sources.Add(new SourceItemViewModel { Name = link.Name, SourceDoc = linkDoc, IsLink = true });
                }
            }

            // Selecting the first source immediately loads its items; with no sources Items stays
            // empty.
            if (Sources.Any()) SelectedSource = Sources.First();
        }

        /// <summary>
        /// Returns a group label for a sheet, used only for grouping in the list.
        /// </summary>
        private string GetSheetGroupName(ViewSheet sheet)
        {
            // Names are tried in this order, and the first one with a non-blank text value wins.
            string[] paramsNames = { "ADSK_Штамп Раздел проекта", "Раздел проекта", "Комплект чертежей", "Марка раздела", "Марка" };
            foreach (var pName in paramsNames)
            {
                Parameter p = sheet.LookupParameter(pName);
                if (p != null && p.HasValue && !string.IsNullOrWhiteSpace(p.AsString()))
                    return "Раздел: " + p.AsString();
            }

            // Fallback on the leading Latin or Cyrillic letters of the sheet number: "AR-05" gives
            // "Раздел: AR", while "101" has no match and falls to "Без раздела".
            var match = System.Text.RegularExpressions.Regex.Match(sheet.SheetNumber, @"^[A-Za-zА-Яа-я]+");
            if (match.Success) return "Раздел: " + match.Value.ToUpper();

            return "Без раздела";
        }

        /// <summary>
        /// Rebuilds Items for the selected source and category, marking each entry by whether a
        /// sheet number or element name already exists in the active document.
        /// </summary>
        private void LoadItemsFromSelectedSource()
        {
            Items.Clear();
            // With no source document the list stays empty and grouping is left unchanged.
            if (SelectedSource?.SourceDoc == null) return;

            ItemsView.GroupDescriptions.Clear();

            if (_selectedCategory == CopyCategory.Sheets)
            {
                ItemsView.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("GroupName"));

                var docSheets = new FilteredElementCollector(SelectedSource.SourceDoc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
                // Numbers are compared exactly, so a number that already carries a zero-width
                // space counts as different.
                var existingNumbers = new FilteredElementCollector(_activeDoc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Select(x => x.SheetNumber).ToHashSet();

                foreach (var s in docSheets.OrderBy(s => s.SheetNumber))
                {
                    bool exists = existingNumbers.Contains(s.SheetNumber);
                    // A taken number leaves the sheet selectable only when duplicates are allowed;
                    // otherwise it is shown but disabled.
                    bool isEnabled = !exists || AllowDuplicateNumbers;
                    string status = exists ? (AllowDuplicateNumbers ? "⚠️ Будет U+200B" : "⚠️ Номер занят") : "✨ Новый";

                    Items.Add(new CopyItemViewModel(UpdateCommandStatus)
                    {
                        Id = s.Id,
                        Name = s.SheetNumber + " - " + s.Name,
                        GroupName = GetSheetGroupName(s),
                        ExistsInTarget = exists,
                        Status = status,
                        IsEnabled = isEnabled,
                        IsSelected = false
                    });
                }
                UpdateCommandStatus();
                return;
            }

            // Starts empty so an unmatched category yields an empty list instead of a null.
            IEnumerable<Element> docElements = new List<Element>();
            HashSet<string> existingNames = new HashSet<string>();

            if (_selectedCategory == CopyCategory.Filters)
            {
                docElements = new FilteredElementCollector(SelectedSource.SourceDoc).OfClass(typeof(ParameterFilterElement)).ToElements();
                existingNames = new FilteredElementCollector(_activeDoc).OfClass(typeof(ParameterFilterElement)).Select(x => x.Name).ToHashSet();
            }
            else if (_selectedCategory == CopyCategory.ViewTemplates)
            {
                docElements = new FilteredElementCollector(SelectedSource.SourceDoc).OfClass(typeof(View)).Cast<View>().Where(v => v.IsTemplate);
                existingNames = new FilteredElementCollector(_activeDoc).OfClass(typeof(View)).Cast<View>().Where(v => v.IsTemplate).Select(x => x.Name).ToHashSet();
            }
            else if (_selectedCategory == CopyCategory.Parameters)
            {
                docElements = new FilteredElementCollector(SelectedSource.SourceDoc).OfClass(typeof(ParameterElement)).ToElements();
                existingNames = new FilteredElementCollector(_activeDoc).OfClass(typeof(ParameterElement)).Select(x => x.Name).ToHashSet();
            }

            // For other categories, items are sorted by name and matched to the active document by
            // exact name.
            foreach (var el in docElements.OrderBy(e => e.Name))
            {
                bool exists = existingNames.Contains(el.Name);
                // Existing filters stay enabled because ExecuteCopy updates them; existing
                // templates and parameters are disabled and only shown as skipped.
                bool isEnabled = !exists || _selectedCategory == CopyCategory.Filters;
                string status = exists ? (_selectedCategory == CopyCategory.Filters ? "🔄 Обновить" : "⚠️ Пропуск") : "✨ Новый";

                Items.Add(new CopyItemViewModel(UpdateCommandStatus)
                {
                    Id = el.Id,
                    Name = el.Name,
                    GroupName = "Элементы",
                    ExistsInTarget = exists,
                    Status = status,
                    IsEnabled = isEnabled,
                    IsSelected = false
                });
            }
            // Items are all added unselected, so this normally disables the copy command.
            UpdateCommandStatus();
        }

        /// <summary>
        /// Only enabled items change, so disabled ones keep their unselected state from loading.
        /// </summary>
        private void SetAllSelection(bool isSelected)
        {
            var enabled = Items.Where(x => x.IsEnabled).ToList();
            foreach (var item in enabled)
            {
                item.IsSelected = isSelected;
            }
            UpdateCommandStatus();
        }

        private void UpdateCommandStatus()
        {
            (CopyCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Queries the active document each time, so sheets renumbered earlier in the same
        /// transaction are seen.
        /// </summary>
        private bool IsSheetNumberTaken(string number)
        {
            return new FilteredElementCollector(_activeDoc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Any(s => s.SheetNumber == number);
        }

        /// <summary>
        /// Copies the selected items one by one in a single transaction and counts added, updated,
        /// skipped and failed items for the report.
        /// </summary>
        private void ExecuteCopy()
        {
            var sel = Items.Where(f => f.IsSelected).ToList();
            if (!sel.Any()) return;

            int added = 0, updated = 0, errors = 0, skipped = 0;
            // Stays invalid unless a sheet copy asks for a specific title block that exists in the
            // active document.
            ElementId titleBlockTypeId = ElementId.InvalidElementId;

            if (_selectedCategory == CopyCategory.Sheets && SelectedTitleBlock != "Оставить исходную" && !string.IsNullOrEmpty(SelectedTitleBlock))
            {
                var tb = new FilteredElementCollector(_activeDoc).OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsElementType().FirstOrDefault(x => x.Name == SelectedTitleBlock);
                if (tb != null) titleBlockTypeId = tb.Id;
            }

            using (Transaction trans = new Transaction(_activeDoc, "bim-helper: Копирование стандартов"))
            {
                trans.Start();
                CopyPasteOptions opt = new CopyPasteOptions();
                // With this handler, types whose names already exist in the target are taken from
                // the target instead of duplicated.
                opt.SetDuplicateTypeNamesHandler(new DuplicateTypeNamesHandler());

                // Each item has its own try block, so one failure counts an error and the loop
                // goes on with the next item.
                foreach (var item in sel)
                {
                    try
                    {
                        // Repeats the load-time rules: taken sheet numbers need
                        // AllowDuplicateNumbers, and existing templates or parameters are never
                        // copied.
                        if (_selectedCategory == CopyCategory.Sheets && item.ExistsInTarget && !AllowDuplicateNumbers) { skipped++; continue; }
                        if (_selectedCategory != CopyCategory.Filters && _selectedCategory != CopyCategory.Sheets && item.ExistsInTarget) { skipped++; continue; }

                        var res = ElementTransformUtils.CopyElements(SelectedSource.SourceDoc, new List<ElementId> { item.Id }, _activeDoc, Transform.Identity, opt);

                        // Only the first returned id is used as the copied element.
                        if (res != null && res.Any())
                        {
                            ElementId newId = res.First();

                            // An existing filter is updated rather than added: the copy supplies
                            // categories and rules, then is deleted so one filter with that name
                            // remains.
                            if (_selectedCategory == CopyCategory.Filters && item.ExistsInTarget)
                            {
                                var copiedFilter = _activeDoc.GetElement(newId) as ParameterFilterElement;
                                // The name match ignores case, unlike the exact match used when
                                // loading items.
                                var existingFilter = new FilteredElementCollector(_activeDoc).OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>().FirstOrDefault(x => x.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
                                // If no distinct existing filter is found, the item counts as
                                // neither added nor updated.
                                if (existingFilter != null && copiedFilter != null && existingFilter.Id != newId)
                                {
                                    existingFilter.SetCategories(copiedFilter.GetCategories());
                                    existingFilter.SetElementFilter(copiedFilter.GetElementFilter());
                                    _activeDoc.Delete(newId);
                                    updated++;
                                }
                            }
                            else if (_selectedCategory == CopyCategory.Sheets)
                            {
                                var newSheet = _activeDoc.GetElement(newId) as ViewSheet;
                                var sourceSheet = SelectedSource.SourceDoc.GetElement(item.Id) as ViewSheet;
                                if (newSheet != null && sourceSheet != null)
                                {
                                    // Swaps the title block on the new sheet to the chosen type; a
                                    // failed swap counts an error but the sheet is still kept.
                                    if (titleBlockTypeId != ElementId.InvalidElementId)
                                    {
                                        // The collector is scoped to the new sheet, so only title
                                        // blocks on that sheet are found and only the first is
                                        // changed.
                                        var fi = new FilteredElementCollector(_activeDoc, newSheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().FirstOrDefault();
                                        if (fi != null) { try { fi.ChangeTypeId(titleBlockTypeId); } catch { errors++; } }
                                    }

                                    // Example in auto mode: if "A-101" and "A-101" plus one
                                    // zero-width space are both taken, the loop ends with two
                                    // zero-width spaces appended.
                                    string newNumber = sourceSheet.SheetNumber;
                                    if (item.ExistsInTarget && AllowDuplicateNumbers)
                                    {
                                        if (IsAutoInvisibleChars)
                                        {
                                            while (IsSheetNumberTaken(newNumber)) { newNumber += ZeroWidthSpace; }
                                        }
                                        else
                                        {
                                            // Manual mode appends InvisibleCharsCount spaces
                                            // without checking that the result is free, so the
                                            // assignment below may throw.
                                            newNumber += new string(ZeroWidthSpace[0], InvisibleCharsCount);
                                        }
                                    }
                                    // If the number cannot be set, an error is counted and the
                                    // item is not counted as added.
                                    try { newSheet.SheetNumber = newNumber; } catch { errors++; continue; }

                                    if (CopyPlacedViews)
                                    {
                                        // Viewports are read from the source sheet so each placed
                                        // view can be recreated on the copy.
                                        var viewports = new FilteredElementCollector(SelectedSource.SourceDoc, sourceSheet.Id).OfClass(typeof(Viewport)).Cast<Viewport>();
                                        foreach (var vp in viewports)
                                        {
                                            var v = SelectedSource.SourceDoc.GetElement(vp.ViewId) as View;
                                            if (v == null) continue;
                                            // Only drafting views and legends are copied;
                                            // viewports of other view types are passed over.
                                            if (v.ViewType != ViewType.DraftingView && v.ViewType != ViewType.Legend) continue;

                                            try
                                            {
                                                var copiedViewIds = ElementTransformUtils.CopyElements(SelectedSource.SourceDoc, new List<ElementId> { v.Id }, _activeDoc, Transform.Identity, opt);
                                                if (copiedViewIds != null && copiedViewIds.Any())
                                                {
                                                    var newViewId = copiedViewIds.First();
                                                    // The copied view is placed at the source viewport's
                                                    // box center, and only when Revit allows that view
                                                    // on this sheet.
                                                    if (Viewport.CanAddViewToSheet(_activeDoc, newSheet.Id, newViewId)) Viewport.Create(_activeDoc, newSheet.Id, newViewId, vp.GetBoxCenter());
                                                }
                                            }
                                            catch { errors++; }
                                        }
                                    }

                                    if (CopyPlacedSchedules)
                                    {
                                        // Each schedule on the source sheet is copied as a
                                        // schedule view, then placed on the new sheet at its
                                        // source point.
                                        var scheds = new FilteredElementCollector(SelectedSource.SourceDoc, sourceSheet.Id).OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>();
                                        foreach (var ss in scheds)
                                        {
                                            try
                                            {
                                                var copiedScheduleIds = ElementTransformUtils.CopyElements(SelectedSource.SourceDoc, new List<ElementId> { ss.ScheduleId }, _activeDoc, Transform.Identity, opt);
                                                if (copiedScheduleIds != null && copiedScheduleIds.Any())
                                                {
                                                    var newScheduleId = copiedScheduleIds.First();
                                                    ScheduleSheetInstance.Create(_activeDoc, newSheet.Id, newScheduleId, ss.Point);
                                                }
                                            }
                                            catch { errors++; }
                                        }
                                    }
                                }
                                // A sheet is counted as added even when some title block, view or
                                // schedule steps failed and were counted as errors.
                                added++;
                            }
                            else { added++; }
                        }
                    }
                    catch (Exception) { errors++; }
                }

                // Commits only when something changed; otherwise the rollback discards every copy
                // made in the loop.
                if (added > 0 || updated > 0)
                {
                    // The updated count appears in the report only in filters mode, and skipped
                    // and error counts only when nonzero.
                    trans.Commit();
                    string msg = $"Операция успешно завершена.\n\nДобавлено новых: {added}";
                    if (_selectedCategory == CopyCategory.Filters) msg += $"\nОбновлено: {updated}";
                    if (skipped > 0) msg += $"\nПропущено: {skipped}";
                    if (errors > 0) msg += $"\nОшибок: {errors}";

                    MessageBox.Show(msg, "Отчет", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Asks listeners to close the dialog once the copy is committed and reported.
                    RequestClose?.Invoke();
                }
                else
                {
                    // Reached when nothing was added or updated, for instance when every selected
                    // item was skipped or failed.
                    trans.RollBack();
                    MessageBox.Show("Не удалось скопировать элементы.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Notifies bindings; every setter above passes its property name explicitly instead of
        /// relying on CallerMemberName.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        #endregion
    }

    /// <summary>
    /// Passed to every CopyElements call through CopyPasteOptions; it always tells Revit to keep
    /// the target document's types when names clash.
    /// </summary>
    internal class DuplicateTypeNamesHandler : Autodesk.Revit.DB.IDuplicateTypeNamesHandler
    {
        public Autodesk.Revit.DB.DuplicateTypeAction OnDuplicateTypeNamesFound(Autodesk.Revit.DB.DuplicateTypeNamesHandlerArgs args)
        {
            return Autodesk.Revit.DB.DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
