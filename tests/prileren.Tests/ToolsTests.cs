/*
 * Tests that build a small model in a Document created in memory and drive a command, service or
 * view model much as its window would. Each then reads back the model, the TaskDialogs shown and
 * the log or config files written. The static TaskDialog.Shown list is cleared per test, and logs
 * and saved options land under the temporary config root set up by TempAppData. Shared helpers
 * build walls with a schedule, fill patterns, sheets and a UIApplication whose active document is
 * the test model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Core;
using prileren.Revit.Commands;
using prileren.Revit.Services;
using prileren.UI.Features.BrowserManager.Models;
using prileren.UI.Features.BrowserManager.Utils;
using prileren.UI.Features.BrowserManager.ViewModels;
using prileren.UI.Features.Lintels.ViewModels;
using prileren.UI.Features.ModelCleanup.ViewModels;
using Xunit;

namespace prileren.Tests
{
    /// <summary>Issue #10: row height, fill patterns, lintels, model clean-up, copy/renumber sheets, schedule transfer.</summary>
    public class ToolsTests : TempAppData
    {
        /// <summary>
        /// Millimetres per foot. Model lengths are in feet, so 8 / Mm is 8 mm (about 0.02625 ft),
        /// and a stored length times Mm gives millimetres back.
        /// </summary>
        private const double Mm = 304.8;

        public ToolsTests()
        {
            // TaskDialog.Shown is static and would keep dialogs from earlier tests. Clearing it
            // lets Single() and Last() see only this test's dialogs, which works because parallel
            // runs are turned off.
            TaskDialog.Shown.Clear();
        }

        // row height (RowHeightFixCommand)

        [Fact]
        public void RowHeight_ActiveSchedule_EveryBodyRowBecomes8mm()
        {
            var doc = new Document();
            // Two walls give a schedule whose body holds three rows, and all of them must change.
            var schedule = WallSchedule(doc, 2);
            doc.ActiveView = schedule;

            Assert.Equal(Result.Succeeded, RunRowHeight(Open(doc)));
            AssertBodyRows(schedule, 3, 8 / Mm);
            // The row-height log lives under AppPaths and so inside the temporary config root; it
            // must report all three rows.
            Assert.Contains("строк изменено: 3", File.ReadAllText(AppPaths.RowHeightLog));
        }

        [Fact]
        public void RowHeight_OnSheetOnlyScheduleInstanceIsPicked_OtherViewOrEscCancels()
        {
            var doc = new Document();
            var schedule = WallSchedule(doc, 1);
            var sheet = new ViewSheet(doc) { Name = "Лист", SheetNumber = "1" };
            var instance = ScheduleSheetInstance.Create(doc, sheet.Id, schedule.Id, XYZ.Zero);
            var app = Open(doc);
            var picks = app.ActiveUIDocument.Selection.PresetPicks;

            doc.ActiveView = sheet; // nothing picked: Esc
            Assert.Equal(Result.Cancelled, RunRowHeight(app));
            // A cancelled run leaves both body rows at their starting 0.25 / 12 ft (a quarter
            // inch).
            AssertBodyRows(schedule, 2, 0.25 / 12);

            // A view that is neither a schedule nor a sheet is refused with a dialog rather than a
            // pick prompt.
            doc.ActiveView = new View(doc) { Name = "План 1" };
            Assert.Equal(Result.Cancelled, RunRowHeight(app));
            Assert.StartsWith("Откройте саму спецификацию", TaskDialog.Shown.Last().MainInstruction);
            AssertBodyRows(schedule, 2, 0.25 / 12);

            doc.ActiveView = sheet; // a wall is not accepted by the filter, the schedule on the sheet is
            // Queued picks are served in order. The test passes only if the wall is passed over
            // and the schedule instance is taken, so its schedule ends at 8 mm.
            picks.Enqueue(new Reference(new FilteredElementCollector(doc).OfClass(typeof(Wall)).FirstElement()));
            picks.Enqueue(new Reference(instance));
            Assert.Equal(Result.Succeeded, RunRowHeight(app));
            AssertBodyRows(schedule, 2, 8 / Mm);
        }

        /// <summary>
        /// Runs the command as Revit would, with an empty message and element set. Only the Result
        /// is returned, and any message the command sets is dropped.
        /// </summary>
        private static Result RunRowHeight(UIApplication app)
        {
            string message = "";
            return new RowHeightFixCommand().Execute(new ExternalCommandData(app), ref message, new ElementSet());
        }

        /// <summary>
        /// Checks the row count, then every body row to 9 decimals. It then checks that the
        /// header's first row still has the quarter-inch height, so a command that touched the
        /// title row would fail here.
        /// </summary>
        private static void AssertBodyRows(ViewSchedule schedule, int rows, double height)
        {
            var body = schedule.GetTableData().GetSectionData(SectionType.Body);
            Assert.Equal(rows, body.NumberOfRows);
            for (int r = body.FirstRowNumber; r <= body.LastRowNumber; r++) Assert.Equal(height, body.GetRowHeight(r), 9);
            var header = schedule.GetTableData().GetSectionData(SectionType.Header);
            Assert.Equal(0.25 / 12, header.GetRowHeight(header.FirstRowNumber), 9); // the title row keeps its height
        }

        // fill patterns (FillPatternService)

        [Fact]
        public void FillPattern_ScaledAndRotatedCopy_IsNewPatternElement()
        {
            var doc = new Document();
            // A 45° grid with offset 0.01 whose origin is moved 0.01 along U, so that the copy's
            // origin transform can be checked.
            var shifted = Grid(45, 0.01);
            shifted.Origin = new UV(0.01, 0);
            var diagonal = Pattern(doc, "Diagonal", shifted);

            // Scale 2 and rotation 30° into a Model pattern with host orientation. The call
            // returns true when a new pattern element was made.
            Assert.True(new FillPatternService(doc).CreateModifiedPattern(diagonal, "Diagonal x2", 2, 30,
                FillPatternTarget.Model, FillPatternHostOrientation.ToHost));

            var created = FillPatternElement.GetFillPatternElementByName(doc, FillPatternTarget.Model, "Diagonal x2").GetFillPattern();
            Assert.Equal(FillPatternHostOrientation.ToHost, created.HostOrientation);
            Assert.Equal(1, created.GridCount);
            var grid = created.GetFillGrid(0);
            // The rotation adds to the grid angle: 45° + 30° = 75°.
            Assert.Equal(75.0, grid.Angle * 180 / Math.PI, 9);
            // The offset is scaled: 0.01 × 2 = 0.02. The segments 0.005 / -0.005 from Grid
            // likewise become 0.01 / -0.01.
            Assert.Equal(0.02, grid.Offset, 12);
            Assert.Equal(new[] { 0.01, -0.01 }, grid.GetSegments().Select(s => Math.Round(s, 12)));
            Assert.Equal(0.02 * Math.Cos(Math.PI / 6), grid.Origin.U, 12); // the origin scaled and turned with the lines
            // Scaling (0.01, 0) by 2 gives (0.02, 0), and turning it by 30° gives V = 0.02 × sin
            // 30° = 0.01.
            Assert.Equal(0.01, grid.Origin.V, 12);
            // The source keeps its 0.01 offset, so the change went into a separate element.
            Assert.Equal(0.01, diagonal.GetFillPattern().GetFillGrid(0).Offset, 12);
        }

        [Fact]
        public void FillPattern_ListLeavesOutSolidSortedByName_SameNameAgainRefused()
        {
            var doc = new Document();
            // A pattern named Solid fill, with no grids, must not appear in the list.
            Pattern(doc, "Solid fill");
            var diagonal = Pattern(doc, "Diagonal", Grid(45, 0.01));
            Pattern(doc, "Cross", Grid(0, 0.02), Grid(90, 0.02));
            var service = new FillPatternService(doc);

            // The list is ordered by name, so Cross comes before Diagonal even though Diagonal was
            // created first.
            Assert.Equal(new[] { "Cross", "Diagonal" }, service.GetAllPatterns().Select(p => p.Name));

            Assert.True(service.CreateModifiedPattern(diagonal, "Copy", 1, 0, FillPatternTarget.Drafting, FillPatternHostOrientation.ToView));
            // The element count is taken before the second call to prove that reusing the name
            // "Copy" adds nothing, even with a different scale and angle.
            int count = new FilteredElementCollector(doc).GetElementCount();
            Assert.False(service.CreateModifiedPattern(diagonal, "Copy", 3, 10, FillPatternTarget.Drafting, FillPatternHostOrientation.ToView));
            Assert.Equal(count, new FilteredElementCollector(doc).GetElementCount());
        }

        /// <summary>
        /// Takes the angle in degrees and stores it in radians. The one dash/space pair is half the
        /// offset each, e.g. offset 0.01 gives segments 0.005 and -0.005.
        /// </summary>
        private static FillGrid Grid(double angleDegrees, double offset)
        {
            var grid = new FillGrid { Angle = angleDegrees * Math.PI / 180, Offset = offset };
            grid.SetSegments(new[] { offset / 2, -offset / 2 });
            return grid;
        }

        /// <summary>
        /// Every source pattern here is Drafting with ToView orientation, whatever target and
        /// orientation a copy later asks for.
        /// </summary>
        private static FillPatternElement Pattern(Document doc, string name, params FillGrid[] grids)
        {
            var pattern = new FillPattern(name, FillPatternTarget.Drafting, FillPatternHostOrientation.ToView);
            pattern.SetFillGrids(grids);
            return FillPatternElement.Create(doc, pattern);
        }

        // lintels (LintelsViewModel -> ExternalEvent -> LintelPlacementHandler)

        [Fact]
        public void Lintels_DoorInWall_LintelHostedByWallWithOpeningWidthAndBearing()
        {
            var m = new LintelModel();
            // The lintel type is left inactive, so placement must work with a type that has not
            // been activated yet.
            m.Lintel.IsActive = false;
            var door = m.AddDoor(new XYZ(3, 0, 0), m.Wall);
            // A rough width of 1000 mm is given in feet; the test expects it to become the lintel
            // length.
            door.AddParameter(BuiltInParameter.ROUGH_WIDTH, StorageType.Double, 1000 / Mm);

            var vm = m.Place(door);

            var lintel = Assert.Single(m.Lintels());
            Assert.Equal(m.Wall.Id, lintel.HostId);
            Assert.Equal(m.Level.Id, lintel.LevelId);
            // The lintel is expected at the door's point, hosted by the door's wall and on the
            // door's level.
            Assert.True(((LocationPoint)lintel.Location).Point.IsAlmostEqualTo(new XYZ(3, 0, 0)));
            Assert.Equal(1000.0, lintel.LookupParameter("Длина").AsDouble() * Mm, 6);
            // The test sets no bearing value, so the 250 mm must come from the placement code.
            Assert.Equal(250.0, lintel.LookupParameter("Опирание").AsDouble() * Mm, 6);
            Assert.Equal("Перемычки расставляются над дверями: 1 шт.", vm.StatusText);
        }

        [Fact]
        public void Lintels_NoWidthParams900mm_DoorNotInWallSkipped_NoDoorsSelectedSaysSo()
        {
            var m = new LintelModel();
            // Only the wall is selected, so no lintel is made and the status reports that no doors
            // were chosen.
            var vm = m.Place(m.Wall);
            Assert.Equal("В модели не выбрано ни одной двери. Выберите двери на плане или в 3D.", vm.StatusText);
            Assert.Empty(m.Lintels());

            var plain = m.AddDoor(new XYZ(8, 0, 0), m.Wall);
            // This door is hosted by a floor element, not a wall. Only the wall-hosted door at X =
            // 8 may get a lintel.
            var inFloor = m.AddDoor(new XYZ(12, 0, 0), new HostObject(m.Doc).SetCategory(BuiltInCategory.OST_Floors));
            m.Place(plain, inFloor);

            var lintel = Assert.Single(m.Lintels());
            Assert.True(((LocationPoint)lintel.Location).Point.IsAlmostEqualTo(new XYZ(8, 0, 0)));
            // The door has no width parameter, so the length falls back to 900 mm.
            Assert.Equal(900.0, lintel.LookupParameter("Длина").AsDouble() * Mm, 6);
        }

        /// <summary>
        /// One model per test: a level, a wall on it, a door type and a lintel family. The lintel
        /// family carries the two instance parameters that Place names.
        /// </summary>
        private sealed class LintelModel
        {
            public readonly Document Doc = new Document();
            public readonly UIApplication App;
            public readonly Level Level;
            public readonly Wall Wall;
            public readonly FamilySymbol DoorType;
            public readonly FamilySymbol Lintel;

            public LintelModel()
            {
                App = Open(Doc);
                Level = new Level(Doc) { Name = "Этаж 1" };
                Wall = new Wall(Doc) { LevelId = Level.Id };
                var doors = new Family(Doc) { Name = "Дверь", FamilyCategory = Cat(Doc, BuiltInCategory.OST_Doors) };
                DoorType = new FamilySymbol(Doc, doors, "ДГ 21-10");
                var lintels = new Family(Doc) { Name = "Перемычка", FamilyCategory = Cat(Doc, BuiltInCategory.OST_GenericModel) };
                // Both parameters start at 0, so any asserted length or bearing can only have been
                // written by placement.
                lintels.AddInstanceParameter("Длина", StorageType.Double, 0.0);
                lintels.AddInstanceParameter("Опирание", StorageType.Double, 0.0);
                Lintel = new FamilySymbol(Doc, lintels, "ПБ");
            }

            public FamilyInstance AddDoor(XYZ point, Element host) =>
                new FamilyInstance(Doc, DoorType) { Host = host, LevelId = Level.Id, Location = new LocationPoint(point) };

            /// <summary>
            /// Matches instances of the lintel type only, which leaves the doors out.
            /// </summary>
            public FamilyInstance[] Lintels() =>
                new FilteredElementCollector(Doc).WherePasses(new FamilyInstanceFilter(Doc, Lintel.Id)).Cast<FamilyInstance>().ToArray();

            /// <summary>As the window: elements selected in the model, type picked, names typed, «Расставить».</summary>
            public LintelsViewModel Place(params Element[] selected)
            {
                // The UI document's selection stands in for what the user picked in plan or 3D.
                App.ActiveUIDocument.Selection.SetElementIds(selected.Select(e => e.Id).ToList());
                var handler = new LintelPlacementHandler();
                // The assertions follow PlaceCommand.Execute directly, so the test relies on the
                // handler having run through the external event by the time Execute returns.
                var vm = new LintelsViewModel(App, handler, ExternalEvent.Create(handler));
                vm.SelectedLintelType = vm.LintelTypes.Single(t => t.Id == Lintel.Id);
                vm.LintelLengthParam = "Длина";
                vm.BearingParam = "Опирание";
                vm.PlaceCommand.Execute(null);
                return vm;
            }
        }

        // model clean-up (ModelCleanupService + ModelCleanupViewModel)

        [Fact]
        public void ModelCleanup_FourListsWithCountsAndGroups_DeletesSelectedAndWritesLog()
        {
            var doc = new Document("Очищаемая модель");
            var doors = new Family(doc) { Name = "Дверь", FamilyCategory = Cat(doc, BuiltInCategory.OST_Doors) };
            var doorType = new FamilySymbol(doc, doors, "ДГ");
            // Two placed doors give the door family a count of 2, which later keeps it from being
            // selected.
            new FamilyInstance(doc, doorType);
            new FamilyInstance(doc, doorType);
            var windows = new Family(doc) { Name = "Окно", FamilyCategory = Cat(doc, BuiltInCategory.OST_Windows) };
            new FamilySymbol(doc, windows, "ОК");
            // A non-editable family and the solid-free pattern list show which items never reach
            // the view model: this family is absent from the expected list.
            new Family(doc) { Name = "Системное", IsEditable = false };
            new View(doc) { Name = "Шаблон планов", IsTemplate = true };
            var concrete = new Material(doc) { Name = "Бетон" };
            Pattern(doc, "Diagonal", Grid(45, 0.01));
            var dwg = new CADLinkType(doc) { Name = "подоснова.dwg" };

            var service = new ModelCleanupService(doc);
            var vm = new ModelCleanupViewModel();
            vm.InitializeAllData(service.GetLoadableFamilies(), service.GetTemplatesAndFilters(),
                service.GetStylesAndMaterials(), service.GetLinksAndImports());

            // Each item is read as Group|Name|Count: families under their category name, then view
            // templates, materials, fill patterns and CAD links.
            Assert.Equal(new[]
            {
                "Doors|Дверь|2", "Windows|Окно|0", "Шаблоны видов|Шаблон планов|0", "Материалы|Бетон|0",
                "Штриховки|Diagonal|0", "CAD Связи и Импорт|подоснова.dwg|0"
            }, vm.Items.Select(i => $"{i.GroupName}|{i.Name}|{i.Count}"));

            // the families' group check boxes and the link, as the window ticks them: only what can be selected
            foreach (var item in vm.Items.Where(i => i.GroupName is "Doors" or "Windows" || i.Name == "подоснова.dwg"))
                if (item.CanSelect) item.IsSelected = true;
            // Ticking skips items with CanSelect false, so only the window family and the dwg link
            // end up selected.
            Assert.False(vm.Items.Single(i => i.Name == "Дверь").CanSelect); // placed twice
            // Two items are selected, and both must be reported as deleted with no errors.
            var report = service.DeleteElements(vm.Items.Where(i => i.IsSelected).ToList());

            Assert.Equal(2, report.TotalSelected);
            Assert.Equal(2, report.DeletedCount);
            Assert.Empty(report.Errors);
            Assert.Equal(AppPaths.ModelCleanupLog, report.LogFilePath);
            Assert.Null(doc.GetElement(windows.Id));
            Assert.Null(doc.GetElement(dwg.Id));
            // The door family, its two instances and the unticked material all survive the
            // deletion.
            Assert.NotNull(doc.GetElement(doors.Id));
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).GetElementCount());
            Assert.NotNull(doc.GetElement(concrete.Id));
            var log = File.ReadAllText(report.LogFilePath);
            Assert.Contains("Модель: Очищаемая модель", log);
            Assert.Contains($"[УДАЛЕНО] Windows: Окно (ID: {windows.Id.Value})", log);
        }

        [Fact]
        public void ModelCleanup_ElementOwnedByAnotherUser_IsLockedAndCannotBeSelected()
        {
            // A workshared model in which the current user owns one material and a different user
            // owns the other.
            var doc = new Document { IsWorkshared = true };
            doc.Application.Username = "petrov";
            var brick = new Material(doc) { Name = "Кирпич" };
            var concrete = new Material(doc) { Name = "Бетон" };
            WorksharingUtils.SetElementOwner(doc, brick.Id, "ivanov");
            WorksharingUtils.SetElementOwner(doc, concrete.Id, "petrov");

            var items = new ModelCleanupService(doc).GetStylesAndMaterials();

            var locked = items.Single(i => i.Name == "Кирпич");
            // An element owned by another user comes back locked, carries that owner's name and
            // cannot be selected. The user's own element stays selectable.
            Assert.True(locked.IsLocked);
            Assert.False(locked.CanSelect);
            Assert.Equal("ivanov", locked.LockedBy);
            Assert.True(items.Single(i => i.Name == "Бетон").CanSelect);
        }

        // copy sheets, renumber sheets (browser manager view models)

        [Fact]
        public void CopySheets_SelectedDuplicatedWithUniqueNumbers_OptionsComeBack()
        {
            var doc = new Document();
            var a101 = Sheet(doc, "A101", "План");
            Sheet(doc, "A102", "Разрез");
            Sheet(doc, "A103", "Фасад");
            var plan = new View(doc) { Name = "План 1" };
            Viewport.Create(doc, a101.Id, plan.Id, XYZ.Zero);
            var app = Open(doc);

            var vm = new CopySheetsViewModel(app) { SheetNumberPrefix = "К-" };
            // A101 and A102 are selected and A103 is not.
            foreach (var item in vm.Items.Where(i => i.Number != "A103")) item.IsSelected = true;
            vm.ExecuteCommand.Execute(null);
            vm.ExecuteCommand.Execute(null); // the same sheets stay selected: the numbers are taken now

            // The first run makes К-A101 and К-A102. The second run finds those numbers taken and
            // appends " (1)"; ordinal sorting puts each suffixed number after its plain one.
            Assert.Equal(new[] { "A101", "A102", "A103", "К-A101", "К-A101 (1)", "К-A102", "К-A102 (1)" },
                Sheets(doc).Select(s => s.SheetNumber).OrderBy(n => n, StringComparer.Ordinal));
            var copy = Sheets(doc).Single(s => s.SheetNumber == "К-A101");
            var placed = Assert.Single(copy.GetAllPlacedViews());
            // The copy's only viewport shows a view other than the original plan, so views were
            // duplicated rather than shared.
            Assert.NotEqual(plan.Id, placed);

            vm.DupEmpty = true;
            // The options are saved to config under the temporary root, and a fresh view model
            // reads them back. DupViews was never set and returns false.
            vm.SaveConfig();
            var reopened = new CopySheetsViewModel(app);
            Assert.True(reopened.DupEmpty);
            Assert.False(reopened.DupViews);
            Assert.Equal("К-", reopened.SheetNumberPrefix);
        }

        [Fact]
        public void RenumberSheets_InOrder_NumberHeldOutsideSkipped_SwapWorks_OptionsComeBack()
        {
            var doc = new Document();
            var s1 = Sheet(doc, "1", "Первый");
            var s2 = Sheet(doc, "2", "Второй");
            var s4 = Sheet(doc, "4", "Чужой");
            var s5 = Sheet(doc, "5", "Пятый");
            var app = Open(doc);

            // Start 2, step 1 over sheets 1, 2 and 5 in order asks for 1→2, 2→3 and 5→4.
            var vm = new RenumberSheetsViewModel(app) { StartNumber = 2, Step = 1 };
            Select(vm.Items, s1, s2, s5);
            vm.ExecuteCommand.Execute(null);

            // Number 2 is held by a selected sheet that moves as well, so sheet 1 still gets it.
            // Number 4 belongs to an unselected sheet, so sheet 5 keeps 5 and is listed as
            // skipped.
            Assert.Equal(new[] { "2", "3", "4", "5" }, new[] { s1, s2, s4, s5 }.Select(s => s.SheetNumber));
            var dialog = TaskDialog.Shown.Single();
            Assert.Contains("Перенумеровано листов: 2", dialog.MainInstruction);
            Assert.Contains("5 - Пятый: номер 4 занят", dialog.MainInstruction);

            vm.StartNumber = 3;
            vm.Step = -1;
            Select(vm.Items, s1, s2); // now "2" and "3": they swap
            vm.ExecuteCommand.Execute(null);
            // Start 3, step -1: sheet 1 (now 2) gets 3 and sheet 2 (now 3) gets 2, a swap between
            // two selected sheets.
            Assert.Equal(new[] { "3", "2" }, new[] { s1, s2 }.Select(s => s.SheetNumber));
            // The swap shows no new dialog; the only entry is still the one from the first run.
            Assert.Single(TaskDialog.Shown);

            vm.NumberPrefix = "АР-";
            vm.SaveConfig();
            var reopened = new RenumberSheetsViewModel(app);
            // The prefix, start and step all come back from the saved config.
            Assert.Equal(new object[] { "АР-", 3, -1 }, new object[] { reopened.NumberPrefix, reopened.StartNumber, reopened.Step });
        }

        private static ViewSheet Sheet(Document doc, string number, string name) =>
            new ViewSheet(doc) { Name = name, SheetNumber = number };

        private static ViewSheet[] Sheets(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToArray();

        /// <summary>
        /// Sets IsSelected on every item and clears it where the sheet is not listed, so each call
        /// replaces the whole selection.
        /// </summary>
        private static void Select(IEnumerable<SheetItem> items, params ViewSheet[] sheets)
        {
            foreach (var item in items) item.IsSelected = sheets.Any(s => s.Id == item.ElementId);
        }

        // copy views: schedule to another category (ScheduleTransferUtils)

        [Fact]
        public void ScheduleTransfer_WallsToFloors_NewScheduleWithTheFieldsFloorsHave()
        {
            var doc = new Document();
            var walls = WallSchedule(doc, 2);
            var floor = new Element(doc).SetCategory(BuiltInCategory.OST_Floors); // floors have Type and Area, no Length
            floor.AddParameter(BuiltInParameter.ELEM_TYPE_PARAM, StorageType.String, "Пол 1", name: "Type");
            floor.AddParameter(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double, 20.0, true, "Area");
            var def = walls.Definition;
            // After Type, the walls schedule gains Length and Area. It also gets a sort on Length,
            // then a descending sort on the first field, and a filter on each of Area and Length.
            var length = def.AddField(def.GetSchedulableFields().Single(f => f.GetName(doc) == "Length"));
            var area = def.AddField(def.GetSchedulableFields().Single(f => f.GetName(doc) == "Area"));
            area.ColumnHeading = "Площадь";
            def.AddSortGroupField(new ScheduleSortGroupField(length.FieldId));
            def.AddSortGroupField(new ScheduleSortGroupField(def.GetFieldId(0), ScheduleSortOrder.Descending));
            def.AddFilter(new ScheduleFilter(area.FieldId, ScheduleFilterType.GreaterThan, 1.0));
            def.AddFilter(new ScheduleFilter(length.FieldId, ScheduleFilterType.GreaterThan, 1.0));

            ViewSchedule floors;
            using (var t = new Transaction(doc, "Копирование видов"))
            {
                t.Start();
                // The copy changes the document, so it is made inside a started transaction that
                // is then committed.
                floors = ScheduleTransferUtils.DuplicateToNewCategory(doc, walls, new ElementId(BuiltInCategory.OST_Floors), "Полы - Копия");
                t.Commit();
            }

            Assert.Equal("Полы - Копия", floors.Name);
            var nd = floors.Definition;
            Assert.Equal(new ElementId(BuiltInCategory.OST_Floors), nd.CategoryId);
            var fields = Enumerable.Range(0, nd.GetFieldCount()).Select(nd.GetField).ToList();
            // Length, which floors lack, is dropped. Type and Area keep their order and their
            // column headings.
            Assert.Equal(new[] { "Type|Тип", "Area|Площадь" }, fields.Select(f => f.GetName() + "|" + f.ColumnHeading));
            var sort = nd.GetSortGroupField(Assert.Single(Enumerable.Range(0, nd.GetSortGroupFieldCount())));
            // Only the descending sort on Type survives, because the Length sort went with its
            // field.
            Assert.Equal(new object[] { fields[0].FieldId, ScheduleSortOrder.Descending }, new object[] { sort.FieldId, sort.SortOrder });
            // Likewise only the Area filter is left.
            Assert.Equal(fields[1].FieldId, nd.GetFilter(Assert.Single(Enumerable.Range(0, nd.GetFilterCount()))).FieldId);
            // The walls schedule still has its three fields, so the source definition was not
            // changed by the transfer.
            Assert.Equal(3, def.GetFieldCount());
        }

        // model helpers

        private static Category Cat(Document doc, BuiltInCategory c) => doc.Settings.Categories.get_Item(c);

        /// <summary>
        /// Wraps the document in a UI application whose active UI document is this document;
        /// commands and view models read the model from there.
        /// </summary>
        private static UIApplication Open(Document doc) =>
            new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };

        /// <summary>Walls with Type, Area and Length, and a walls schedule showing Type.</summary>
        private static ViewSchedule WallSchedule(Document doc, int wallCount)
        {
            // Wall i gets area 10·i and length 5·i, so wall 2 has area 20 and length 10. This
            // gives each wall distinct values.
            for (int i = 1; i <= wallCount; i++)
            {
                var wall = new Wall(doc);
                wall.AddParameter(BuiltInParameter.ELEM_TYPE_PARAM, StorageType.String, "Стена " + i, name: "Type");
                wall.AddParameter(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double, 10.0 * i, true, "Area");
                wall.AddParameter(BuiltInParameter.CURVE_ELEM_LENGTH, StorageType.Double, 5.0 * i, true, "Length");
            }
            // The schedule starts with only the Type field, headed Тип. Tests add further fields,
            // sorts and filters themselves.
            var schedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_Walls));
            schedule.Name = "Стены";
            var type = schedule.Definition.AddField(schedule.Definition.GetSchedulableFields().Single(f => f.GetName(doc) == "Type"));
            type.ColumnHeading = "Тип";
            return schedule;
        }
    }
}
