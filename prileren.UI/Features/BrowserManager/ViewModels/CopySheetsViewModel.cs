/*
 * Duplicates the selected sheets in one of three mutually exclusive modes and gives each copy a
 * unique number built from a prefix, the original number and a suffix. ExecuteAction runs every
 * duplication in one transaction and skips sheets whose duplication throws. It then reloads the
 * list through the base class and restores the selection. The mode and affixes are written to and
 * read from a JSON file through the base class's SaveConfig and LoadConfig hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.UI.Features.BrowserManager.Models;
using prileren.UI.Features.BrowserManager.Utils;
using Newtonsoft.Json;

namespace prileren.UI.Features.BrowserManager.ViewModels
{
    public class CopySheetsViewModel : SheetListViewModel
    {
        private bool _dupEmpty = false;
        public bool DupEmpty
        {
            get => _dupEmpty;
            // Setting any flag to true clears the other two, so the three act like radio buttons.
            // Setting one to false clears nothing, so all three can end up false; ExecuteAction
            // then falls back to views only.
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

        public CopySheetsViewModel(UIApplication uiapp) : base(uiapp)
        {
        }

        private static string GetUniqueNumber(string baseNumber, HashSet<string> taken)
        {
            // Adds an increasing counter in parentheses until the number is free. For example,
            // with A1 and A1 (1) taken, base A1 yields A1 (2). The counter restarts at 1 on every
            // call.
            string newNumber = baseNumber;
            int counter = 1;
            while (taken.Contains(newNumber))
            {
                newNumber = $"{baseNumber} ({counter++})";
            }
            return newNumber;
        }

        protected override void ExecuteAction()
        {
            var selected = Items.Where(i => i.IsSelected).ToList();
            // With nothing selected, no log is started and the document is untouched.
            if (selected.Count == 0) return;

            var selIds = selected.Select(x => x.ElementId).ToList();
            StartLog("CopySheets");
            LogInfo($"Запуск копирования листов. Выбрано листов: {selected.Count}");

            // DupEmpty is checked before DupDetails, and views-only is the fallback when neither
            // is set.
            var dupOption = DupEmpty ? SheetDuplicateOption.DuplicateEmptySheet :
                            DupDetails ? SheetDuplicateOption.DuplicateSheetWithViewsAndDetailing : SheetDuplicateOption.DuplicateSheetWithViewsOnly;
            LogInfo($"Настройки -> Тип дублирования: {dupOption}");

            IsProcessing = true;
            // UIUpdater is called only if the window has set it, so the window can reflect
            // IsProcessing before the work starts.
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
                            // A failed duplicate is listed and logged, and the loop moves on. The
                            // transaction still commits the copies that succeeded.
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

                        // The taken set is rebuilt for every copy, so numbers given to earlier
                        // copies in this run also count as taken. The new sheet is left out so its
                        // own current number does not block its target.
                        var taken = new HashSet<string>(new FilteredElementCollector(_doc)
                            .OfClass(typeof(ViewSheet))
                            .Cast<ViewSheet>()
                            .Where(s => s.Id != newSheet.Id)
                            .Select(s => s.SheetNumber));

                        // For example, prefix "K-", number 101 and an empty suffix give K-101, or
                        // K-101 (1) if K-101 already exists.
                        var uniqueNumber = GetUniqueNumber(SheetNumberPrefix + sheet.SheetNumber + SheetNumberSuffix, taken);
                        newSheet.SheetNumber = uniqueNumber;
                        LogInfo($"Лист скопирован: {sheet.SheetNumber} -> {uniqueNumber}");
                    }
                    t.Commit();
                    LogInfo("Копирование листов успешно завершено.");
                }

                // LoadData builds new SheetItem objects, so the selection is restored by element
                // id. Only the original sheets are reselected, not their copies.
                LoadData();
                foreach (var itm in _allItems) if (selIds.Contains(itm.ElementId)) itm.IsSelected = true;

                if (skipped.Count > 0)
                    TaskDialog.Show("Копирование листов", "Не удалось скопировать листы:\n" + string.Join("\n", skipped));
            }
            catch (Exception ex)
            {
                // Errors outside the per-sheet try, including Commit, end up here. The using block
                // has already rolled back the uncommitted transaction.
                LogError("Ошибка при копировании листов", ex);
                TaskDialog.Show("Ошибка", "Произошла ошибка:\n" + ex.Message);
            }
            finally
            {
                // IsProcessing is reset on every path after it was set. The early return above
                // happens before it is ever set.
                IsProcessing = false;
            }
        }

        private class Config
        {
            public bool DupEmpty { get; set; }
            /// <summary>
            /// DupViews defaults to true, so a file without that field loads as views-only.
            /// </summary>
            public bool DupViews { get; set; } = true;
            public bool DupDetails { get; set; }
            public string SheetNumberPrefix { get; set; } = "";
            public string SheetNumberSuffix { get; set; } = "";
        }

        public override void SaveConfig()
        {
            // Any file or serialization error is swallowed, so saving settings never throws to the
            // caller.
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

        protected override void LoadConfig()
        {
            try
            {
                string file = prileren.Core.AppPaths.CopySheetsConfig;
                if (File.Exists(file))
                {
                    var config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(file));
                    if (config != null)
                    {
                        // The order matters. DupViews is assigned first, and a later true DupEmpty
                        // or DupDetails clears it through the setters. A file with several true
                        // flags therefore ends on the last true one of DupEmpty and DupDetails.
                        DupViews = config.DupViews;
                        DupEmpty = config.DupEmpty;
                        DupDetails = config.DupDetails;
                        // A null affix from JSON becomes empty, so the copied number is just the
                        // original number.
                        SheetNumberPrefix = config.SheetNumberPrefix ?? "";
                        SheetNumberSuffix = config.SheetNumberSuffix ?? "";
                    }
                }
            }
            catch { }
        }
    }
}
