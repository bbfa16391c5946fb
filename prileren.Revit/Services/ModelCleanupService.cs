/*
 * Reads cleanup candidates from the Revit document held in _doc and deletes the ones the user
 * picks. Each Get method collects one kind of element into CleanupItemViewModel rows, giving each
 * a group label and storing its element id as a 64-bit number. Rows whose element another user has
 * checked out are marked as locked. DeleteElements takes such rows back and turns the stored
 * numbers into ElementIds again. It deletes them in one transaction, logs each outcome to a file
 * and returns a CleanupReport with counts, errors, duration and log path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using prileren.UI.Features.ModelCleanup.ViewModels;
using System.Diagnostics;
using System.IO;
using System.Text;
using prileren.Core;
using prileren.Core.Helpers;

namespace prileren.Revit.Services
{
    public class ModelCleanupService
    {
        private readonly Document _doc;

        public ModelCleanupService(Document doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Only flags the row; the element stays in the list, and DeleteElements does not look at
        /// IsLocked. In a non-workshared document nothing is checked, and elements checked out by
        /// the current user or by nobody stay unlocked.
        /// </summary>
        private void CheckWorksharingStatus(Element elem, CleanupItemViewModel item)
        {
            if (_doc.IsWorkshared)
            {
                if (WorksharingUtils.GetCheckoutStatus(_doc, elem.Id) == CheckoutStatus.OwnedByOtherUser)
                {
                    item.IsLocked = true;
                    item.LockedBy = WorksharingUtils.GetWorksharingTooltipInfo(_doc, elem.Id).Owner;
                }
            }
        }

        public List<CleanupItemViewModel> GetLoadableFamilies()
        {
            var families = new List<CleanupItemViewModel>();
            // Only editable families are listed; the null-category fallback below puts such
            // families under a fixed group name so they still sort.
            var famList = new FilteredElementCollector(_doc)
                                .OfClass(typeof(Family))
                                .Cast<Family>()
                                .Where(f => f.IsEditable)
                                .ToList();

            foreach (var f in famList)
            {
                var vm = new CleanupItemViewModel
                {
                    Name = f.Name,
                    GroupName = f.FamilyCategory != null ? f.FamilyCategory.Name : "Без категории",
                    Count = GetFamilyInstancesCount(f),
                    ElementIdValue = ElementIdCompat.ToInt64(f.Id),
                    IsSelected = false
                };
                CheckWorksharingStatus(f, vm);
                families.Add(vm);
            }
            // This is the only getter that sorts, by group label and then by name.
            return families.OrderBy(i => i.GroupName).ThenBy(i => i.Name).ToList();
        }

        /// <summary>
        /// Sums instances over every type of the family with one collector per type; a family with
        /// three types placed 2, 0 and 5 times gives 7, and one with no types gives 0.
        /// </summary>
        private int GetFamilyInstancesCount(Family family)
        {
            int count = 0;
            ISet<ElementId> symbols = family.GetFamilySymbolIds();
            foreach (ElementId symId in symbols)
            {
                var filter = new FamilyInstanceFilter(_doc, symId);
                count += new FilteredElementCollector(_doc).WherePasses(filter).GetElementCount();
            }
            return count;
        }

        public List<CleanupItemViewModel> GetTemplatesAndFilters()
        {
            var result = new List<CleanupItemViewModel>();
            // Only view templates are collected, all under one group label; Count is not set here
            // or in the style and link getters.
            var views = new FilteredElementCollector(_doc)
                                .OfClass(typeof(View))
                                .Cast<View>()
                                .Where(v => v.IsTemplate)
                                .ToList();

            foreach (var v in views)
            {
                var vm = new CleanupItemViewModel
                {
                    Name = v.Name,
                    GroupName = "Шаблоны видов",
                    ElementIdValue = ElementIdCompat.ToInt64(v.Id)
                };
                CheckWorksharingStatus(v, vm);
                result.Add(vm);
            }
            return result;
        }

        public List<CleanupItemViewModel> GetStylesAndMaterials()
        {
            var result = new List<CleanupItemViewModel>();
            var materials = new FilteredElementCollector(_doc).OfClass(typeof(Material)).ToList();
            foreach (var mat in materials)
            {
                var vm = new CleanupItemViewModel { Name = mat.Name, GroupName = "Материалы", ElementIdValue = ElementIdCompat.ToInt64(mat.Id) };
                CheckWorksharingStatus(mat, vm);
                result.Add(vm);
            }

            // Fill patterns are appended after all materials, so the result keeps that order.
            var patterns = new FilteredElementCollector(_doc).OfClass(typeof(FillPatternElement)).ToList();
            foreach (var p in patterns)
            {
                var vm = new CleanupItemViewModel { Name = p.Name, GroupName = "Штриховки", ElementIdValue = ElementIdCompat.ToInt64(p.Id) };
                CheckWorksharingStatus(p, vm);
                result.Add(vm);
            }
            return result;
        }

        public List<CleanupItemViewModel> GetLinksAndImports()
        {
            var result = new List<CleanupItemViewModel>();
            var cadLinks = new FilteredElementCollector(_doc).OfClass(typeof(CADLinkType)).ToList();
            foreach (var link in cadLinks)
            {
                var vm = new CleanupItemViewModel { Name = link.Name, GroupName = "CAD Связи и Импорт", ElementIdValue = ElementIdCompat.ToInt64(link.Id) };
                CheckWorksharingStatus(link, vm);
                result.Add(vm);
            }
            return result;
        }

        public CleanupReport DeleteElements(List<CleanupItemViewModel> itemsToDelete)
        {
            var report = new CleanupReport { TotalSelected = itemsToDelete.Count };
            var sw = Stopwatch.StartNew();

            AppPaths.EnsureToolDir("Очистка модели");
            string logPath = AppPaths.ModelCleanupLog;

            // Passing false overwrites the log, so it holds only the latest cleanup run.
            using (var logWriter = new StreamWriter(logPath, false, Encoding.UTF8))
            {
                logWriter.WriteLine($"--- ОТЧЕТ ОБ ОЧИСТКЕ МОДЕЛИ ---");
                logWriter.WriteLine($"Модель: {_doc.Title}");
                logWriter.WriteLine($"Пользователь: {Environment.UserName}");
                logWriter.WriteLine($"Дата: {DateTime.Now}");
                logWriter.WriteLine($"-------------------------------\n");

                using (Transaction trans = new Transaction(_doc, "prileren: Очистка модели"))
                {
                    // All deletions share this one transaction and a single commit after the loop,
                    // so per-item failures caught below do not undo the items already deleted.
                    trans.Start();
                    foreach (var item in itemsToDelete)
                    {
                        try
                        {
                            ElementId id = ElementIdCompat.FromInt64(item.ElementIdValue);
                            
                            Element elem = _doc.GetElement(id);
                            // An id that no longer resolves, for example because deleting an
                            // earlier item already removed it, is skipped without a log line. With
                            // 5 selected, 3 deleted, 1 failing and 1 gone, the report shows 5
                            // selected, 3 deleted and one error.
                            if (elem != null)
                            {
                                _doc.Delete(id);
                                report.DeletedCount++;
                                logWriter.WriteLine($"[УДАЛЕНО] {item.GroupName}: {item.Name} (ID: {item.ElementIdValue})");
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception from resolving or deleting the item produces this same
                            // fixed text, whatever the actual cause.
                            string errTxt = $"[ОШИБКА] {item.GroupName}: {item.Name} (Невозможно удалить - последний системный тип или зависимость)";
                            report.Errors.Add(errTxt);
                            logWriter.WriteLine(errTxt);
                        }
                    }
                    trans.Commit();
                }
            }

            sw.Stop();
            // The measured time also covers writing the log and committing the transaction.
            report.Duration = sw.Elapsed;
            report.LogFilePath = logPath;

            return report;
        }
    }
}
