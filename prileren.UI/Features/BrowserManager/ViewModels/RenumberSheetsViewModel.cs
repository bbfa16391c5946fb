/*
 * Gives the selected sheets new numbers of the form prefix + (StartNumber + i × Step) + suffix, in
 * the order of the window list. Before anything changes, it detects target numbers held by
 * unselected sheets and skips the affected sheets. The rest are renumbered in one transaction with
 * two passes, so selected sheets can swap numbers with each other. Settings are kept in a JSON
 * file through the base class hooks.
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
    public class RenumberSheetsViewModel : SheetListViewModel
    {
        private string _numberPrefix = "";
        public string NumberPrefix { get => _numberPrefix; set { _numberPrefix = value; OnPropertyChanged(nameof(NumberPrefix)); } }

        private int _startNumber = 1;
        public int StartNumber { get => _startNumber; set { _startNumber = value; OnPropertyChanged(nameof(StartNumber)); } }

        private int _step = 1;
        public int Step { get => _step; set { _step = value; OnPropertyChanged(nameof(Step)); } }

        private string _numberSuffix = "";
        public string NumberSuffix { get => _numberSuffix; set { _numberSuffix = value; OnPropertyChanged(nameof(NumberSuffix)); } }

        public RenumberSheetsViewModel(UIApplication uiapp) : base(uiapp)
        {
        }

        protected override void ExecuteAction()
        {
            // Порядок — как в списке окна
            var selected = Items.Where(i => i.IsSelected).ToList();
            // With nothing selected, no log is started and the document is untouched.
            if (selected.Count == 0) return;

            var selIds = selected.Select(x => x.ElementId).ToList();
            StartLog("RenumberSheets");
            LogInfo($"Запуск перенумерации листов. Выбрано листов: {selected.Count}");
            LogInfo($"Настройки -> Префикс: '{NumberPrefix}', Начало: {StartNumber}, Шаг: {Step}, Суффикс: '{NumberSuffix}'");

            IsProcessing = true;
            UIUpdater?.Invoke();

            try
            {
                // Sheets that no longer resolve are dropped before numbering, so i counts only
                // existing sheets.
                var sheets = selected.Select(i => _doc.GetElement(i.ElementId) as ViewSheet).Where(s => s != null).ToList();
                var newNumbers = new Dictionary<ElementId, string>();
                // For example, prefix "A-", start 10, step 5 and three sheets give A-10, A-15 and
                // A-20.
                for (int i = 0; i < sheets.Count; i++)
                    newNumbers[sheets[i].Id] = NumberPrefix + (StartNumber + i * Step) + NumberSuffix;

                // Номера, занятые листами вне выбора
                var selectedSet = new HashSet<ElementId>(sheets.Select(s => s.Id));
                // Only unselected sheets count here, because selected sheets give up their numbers
                // during the two-pass rename.
                var taken = new HashSet<string>(new FilteredElementCollector(_doc)
                    .OfClass(typeof(ViewSheet))
                    .Cast<ViewSheet>()
                    .Where(s => !selectedSet.Contains(s.Id))
                    .Select(s => s.SheetNumber));

                // Пропущенный лист сохраняет свой номер, который тоже становится занятым
                var skipped = new List<string>();
                // The loop repeats until a pass skips nothing, because a skipped sheet keeps its
                // old number, and that number may now block another target. For example, if sheet
                // X keeps 5, a sheet targeting 5 is skipped on the next pass. The loop ends
                // because every pass that changes something removes an entry.
                bool changed = true;
                while (changed)
                {
                    changed = false;
                    // A snapshot is taken because entries are removed from newNumbers while
                    // looping.
                    foreach (var s in sheets.Where(s => newNumbers.ContainsKey(s.Id)).ToList())
                    {
                        if (!taken.Contains(newNumbers[s.Id])) continue;
                        skipped.Add($"{s.SheetNumber} - {s.Name}: номер {newNumbers[s.Id]} занят");
                        LogInfo($"ПРОПУСК: Лист '{s.SheetNumber} - {s.Name}': номер {newNumbers[s.Id]} занят другим листом.");
                        newNumbers.Remove(s.Id);
                        // s.SheetNumber is still the old number here, since nothing is written
                        // before the transaction.
                        taken.Add(s.SheetNumber);
                        changed = true;
                    }
                }

                var toRenumber = sheets.Where(s => newNumbers.ContainsKey(s.Id)).ToList();
                using (var t = new Transaction(_doc, "Перенумерация листов"))
                {
                    // Both passes share one transaction, so if any assignment throws, none of the
                    // new numbers are committed.
                    t.Start();

                    // 1. Временные номера, чтобы листы могли обменяться номерами
                    foreach (var s in toRenumber)
                        s.SheetNumber = "tmp_" + Guid.NewGuid().ToString("N");

                    // 2. Итоговые номера
                    foreach (var s in toRenumber)
                    {
                        // The old number comes from the SheetItem captured before the change,
                        // because the sheet itself now carries a temporary number.
                        var oldNumber = selected.First(i => i.ElementId == s.Id).Number;
                        s.SheetNumber = newNumbers[s.Id];
                        LogInfo($"Лист перенумерован: {oldNumber} -> {s.SheetNumber}");
                    }

                    t.Commit();
                    LogInfo("Перенумерация листов успешно завершена.");
                }

                // LoadData builds new items, so the selection is restored by element id.
                LoadData();
                foreach (var itm in _allItems) if (selIds.Contains(itm.ElementId)) itm.IsSelected = true;

                // The dialog appears only when some sheets were skipped; a full success is
                // recorded only in the log.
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
            /// <summary>
            /// StartNumber and Step default to 1 when the file lacks them.
            /// </summary>
            public int StartNumber { get; set; } = 1;
            public int Step { get; set; } = 1;
            public string NumberSuffix { get; set; } = "";
        }

        public override void SaveConfig()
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

        protected override void LoadConfig()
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
    }
}
