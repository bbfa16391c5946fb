/*
 * Runs the finishing jobs against one in-memory Document: room numbers written onto finish
 * elements, room lists shared by rooms with the same finishes, and the finish schedule. Helpers
 * build rooms as boxes, element types with a group parameter, finishes that carry the room-number
 * and list parameters, and walls with a location line, exterior side and bounding box. Each job
 * runs through Run, as the commands do: a handler's Action is set and an ExternalEvent is raised.
 * Each test then checks the returned message and the parameter values written.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using prileren.Core.Features.Finishing.Services;
using prileren.Core.Features.Finishing.Settings;
using prileren.Revit.Infrastructure;
using Xunit;

namespace prileren.Tests
{
    /// <summary>Jobs 6-8 (issue #7): room number onto finishes, room lists, finish schedule. Each starts with the
    /// settings its window builds, run through the command's GenericEventHandler + ExternalEvent.</summary>
    public class FinishingTests : TempAppData
    {
        /// <summary>
        /// These are parameter names: the room number on finishes, the room list, and the type
        /// parameter that finish filters test against "Отделка".
        /// </summary>
        private const string RoomNo = "Номер помещения", List = "Список помещений", Group = "Группа модели";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with its own empty
        /// document.
        /// </summary>
        private readonly Document _doc = new Document();

        [Fact]
        public void RoomNumber_FinishWallsFloorAndCeilingGetTheirOwnRoomsNumber()
        {
            NewRoom("101");
            // Room 102 starts at x 20.5, leaving a 0.5 ft gap past room 101's x 20.
            NewRoom("102", new XYZ(20.5, 0, 0), new XYZ(40.5, 10, 10)); // beside, behind a 0.5 ft partition
            NewRoom("001", new XYZ(0, 0, -10), new XYZ(20, 10, -1));    // below, under a 1 ft slab
            var finishType = NewType(BuiltInCategory.OST_Walls, "Отделка");
            // The centre line at y 0.05 with 0.1 ft width spans y 0 to 0.1, inside room 101, with
            // its exterior facing +Y into the room.
            var finish = FinishWall(finishType, new XYZ(0, 0.05, 0), new XYZ(20, 0.05, 0), XYZ.BasisY);
            var other = FinishWall(NewType(BuiltInCategory.OST_Walls, "Несущие"), new XYZ(0, 0.05, 0), new XYZ(20, 0.05, 0), XYZ.BasisY);
            // linings on both faces of the partition, drawn clockwise: their exterior faces the partition
            var lining101 = FinishWall(finishType, new XYZ(19.95, 10, 0), new XYZ(19.95, 0, 0), XYZ.BasisX);
            // x 20.55 lies in the 20.5 to 20.6 band inside room 102, and its exterior faces -X
            // toward the partition, so it must get "102" and not "101".
            var lining102 = FinishWall(finishType, new XYZ(20.55, 0, 0), new XYZ(20.55, 10, 0), -XYZ.BasisX);
            var floor = FinishBox(NewType(BuiltInCategory.OST_Floors, "Отделка"), XYZ.Zero, new XYZ(20, 10, 0.1));
            // The ceiling starts at z 10, exactly where room 101 ends, yet it is still expected to
            // get "101".
            var ceiling = FinishBox(NewType(BuiltInCategory.OST_Ceilings, "Отделка"), new XYZ(0, 0, 10), new XYZ(20, 10, 10.1)); // room 101 ends at it

            var settings = TransferSettings(BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Ceilings);
            // Five finishes are updated; "other" has the same geometry as "finish", but its type's
            // group is "Несущие", so the filter skips it.
            Assert.Equal("Готово! Обновлено элементов: 5",
                Run(app => new FinishTransferLogic().ExecuteTransfer(app.ActiveUIDocument.Document, settings)));
            Assert.Equal(new[] { "101", "101", "102", "101", "101" },
                new[] { finish, lining101, lining102, floor, ceiling }.Select(e => e.LookupParameter(RoomNo).AsString()));
            Assert.Null(other.LookupParameter(RoomNo).AsString());
        }

        [Fact]
        public void RoomNumber_DynamicGroupElement_FindsRoomAtItsCentre()
        {
            NewRoom("101");
            // The column lies within room 101. "outside" at x 30 is past every room in this test,
            // so it gets no number and the count stays 1.
            var column = FinishBox(NewType(BuiltInCategory.OST_Columns, "Отделка"), new XYZ(4, 4, 0), new XYZ(5, 5, 10));
            var outside = FinishBox(NewType(BuiltInCategory.OST_GenericModel, "Отделка"), new XYZ(30, 4, 0), new XYZ(31, 5, 3));

            var settings = TransferSettings(BuiltInCategory.OST_Columns, BuiltInCategory.OST_GenericModel);
            Assert.Equal("Готово! Обновлено элементов: 1",
                Run(app => new FinishTransferLogic().ExecuteTransfer(app.ActiveUIDocument.Document, settings)));
            Assert.Equal("101", column.LookupParameter(RoomNo).AsString());
            Assert.Null(outside.LookupParameter(RoomNo).AsString());
        }

        [Fact]
        public void RoomList_RoomsWithSameFinishesShareList_ByProjectAndByLevel()
        {
            var level2 = new Level(_doc) { Elevation = 10 };
            var rooms = new[] { "101", "102", "103" }.Select(NewRoom).ToArray();
            foreach (var r in rooms) r.AddParameter(List, StorageType.String);
            ElementType wt1 = NewType(BuiltInCategory.OST_Walls), wt2 = NewType(BuiltInCategory.OST_Walls),
                        ft = NewType(BuiltInCategory.OST_Floors);
            // Finishes for 101 and 102 use wall type wt1, and 103 uses wt2; all three rooms share
            // the floor type ft.
            var w = new[] { Finish(wt1, "101"), Finish(wt1, "102"), Finish(wt2, "103") };
            var f = new[] { Finish(ft, "101"), Finish(ft, "102"), Finish(ft, "103") };
            // Only 102's wall and floor move to level2, which separates 102 from 101 when grouping
            // by level.
            w[1].LevelId = f[1].LevelId = level2.Id;

            var settings = new RoomListSettings
            {
                UseAllElements = true,
                Categories = { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors },
                GroupMode = GroupingMode.Project,
                SourceParamName = RoomNo,
                TargetParamName = List
            };
            Func<UIApplication, string> execute = app => new RoomListLogic().ExecuteListAggregation(app.ActiveUIDocument.Document, settings);

            // By project, rooms 101 and 102 have the same type set {wt1, ft} and share "101, 102",
            // while 103 has {wt2, ft}. That gives 6 finishes and 3 rooms written.
            Assert.Equal("Успешно!\nОбновлено отделки: 6 экз.\nЗаписано в Помещения: 3", Run(execute));
            foreach (var e in new Element[] { w[0], f[0], w[1], f[1], rooms[0], rooms[1] })
                Assert.Equal("101, 102", e.LookupParameter(List).AsString());
            foreach (var e in new Element[] { w[2], f[2], rooms[2] })
                Assert.Equal("103", e.LookupParameter(List).AsString());

            // Grouping by level splits 101 from 102 because 102's finishes are on level2, so each
            // room's list becomes its own number.
            settings.GroupMode = GroupingMode.Level;
            Run(execute);
            Assert.Equal(new[] { "101", "102", "103" }, rooms.Select(r => r.LookupParameter(List).AsString()));
            Assert.Equal("102", f[1].LookupParameter(List).AsString());
        }

        [Fact]
        public void FinishSchedule_RoomsGetFinishTextsAndSchedule()
        {
            Room r101 = NewRoom("101"), r102 = NewRoom("102");
            ElementType wt = NewType(BuiltInCategory.OST_Walls), ft = NewType(BuiltInCategory.OST_Floors);
            // Areas are in square feet; the floor entry names both rooms, so it counts toward
            // each.
            Finish(wt, "101", "Штукатурка", 100);
            Finish(wt, "101", "Покраска", 50);
            Finish(ft, "101, 102", "Керамогранит", 200);

            var settings = ScheduleSettings(true);
            settings.Categories.Add(Columns(BuiltInCategory.OST_Walls, "Отделка стен", "Площадь стен"));
            settings.Categories.Add(Columns(BuiltInCategory.OST_Floors, "Отделка пола", "Площадь пола"));

            Assert.Equal("Готово!\nОбработано помещений: 2\nСпецификация успешно создана!",
                Run(app => new RoomFinishScheduleLogic().ExecuteScheduling(app, settings)));
            Assert.True(r101.LookupParameter("Отделка стен").IsShared);
            // Entries of one category are joined by a blank line. Areas are converted to square
            // metres with two decimals: 100 ft² = 9.290 m² gives 9.29, 50 gives 4.645, rounded to
            // 4.65, and 200 gives 18.58.
            Assert.Equal(new[] { "Штукатурка\r\n\r\nПокраска", "9.29\r\n\r\n4.65", "Керамогранит", "18.58" }, Values(r101));
            // Room 102 has no walls, so its wall columns are empty; the shared floor gives it the
            // full 18.58.
            Assert.Equal(new[] { "", "", "Керамогранит", "18.58" }, Values(r102));

            var schedule = new FilteredElementCollector(_doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single();
            Assert.Equal(new ElementId(BuiltInCategory.OST_Rooms), schedule.Definition.CategoryId);
            // The schedule fields are the room number, then each category's material and area
            // column, in the order the categories were added.
            Assert.Equal(new[] { "Номер помещения", "Отделка стен", "Площадь стен", "Отделка пола", "Площадь пола" },
                Enumerable.Range(0, schedule.Definition.GetFieldCount()).Select(i => schedule.Definition.GetField(i).ColumnHeading));
        }

        [Fact]
        public void FinishSchedule_FinishWithLengthOnly_GivesMetres()
        {
            var room = NewRoom("101");
            // With only a length (10 ft) and no area, the value is read as length: 10 × 0.3048 =
            // 3.048 m, which gives "3.05".
            Finish(NewType(BuiltInCategory.OST_GenericModel), "101", "Плинтус", 10, BuiltInParameter.CURVE_ELEM_LENGTH);

            var settings = ScheduleSettings(false);
            settings.Categories.Add(Columns(BuiltInCategory.OST_GenericModel, "Плинтус", "Длина плинтуса"));
            Assert.Equal("Готово!\nОбработано помещений: 1\nДанные обновлены (Спецификация не создавалась).",
                Run(app => new RoomFinishScheduleLogic().ExecuteScheduling(app, settings)));
            Assert.Equal("3.05", room.LookupParameter("Длина плинтуса").AsString());
        }

        // ---------------- the command's event path and the model ----------------

        /// <summary>As RoomFinishCmd/RoomListCmd/RoomFinishScheduleCmd join the window: handler.Action set, event raised.</summary>
        private string Run(Func<UIApplication, string> execute)
        {
            // Constructing a UIApplication sets ExternalEvent.Application to it, so Raise hands
            // the handler an application whose active document is _doc.
            new UIApplication(_doc.Application) { ActiveUIDocument = new UIDocument(_doc) };
            string result = null;
            var handler = new GenericEventHandler { Action = app => result = execute(app) };
            // Raise calls the handler's Execute before returning, so result is set by the time it
            // is returned.
            ExternalEvent.Create(handler).Raise();
            return result;
        }

        private static FinishTransferSettings TransferSettings(params BuiltInCategory[] categories)
        {
            // "Номер" matches the name NewRoom gives the room-number parameter, and each category
            // filter keeps only elements whose type has Group equal to "Отделка".
            var s = new FinishTransferSettings { UseAllRooms = true, RoomParamName = "Номер", FinishParamName = RoomNo };
            foreach (var c in categories)
                s.Filters.Add(new CategoryFilter { Category = c, TypeParamName = Group, TargetValue = "Отделка" });
            return s;
        }

        private static RoomFinishScheduleSettings ScheduleSettings(bool createSchedule) => new RoomFinishScheduleSettings
        {
            GroupByRoomList = false, RoomListParamName = List, RoomLinkParam = "Номер", FinishLinkParam = RoomNo,
            CreateSchedule = createSchedule
        };

        private static CategoryScheduleSettings Columns(BuiltInCategory c, string mat, string area) => new CategoryScheduleSettings
        {
            Category = c, FilterParam = "-- не фильтровать --", FilterValue = "", DescParam = "Описание", MatPrefix = mat, AreaPrefix = area
        };

        private static string[] Values(Room r) =>
            new[] { "Отделка стен", "Площадь стен", "Отделка пола", "Площадь пола" }.Select(n => r.LookupParameter(n).AsString()).ToArray();

        /// <summary>Room as a 20 × 10 × 10 ft box with its number also as the parameter "Номер".</summary>
        private Room NewRoom(string number) => NewRoom(number, XYZ.Zero, new XYZ(20, 10, 10));

        private Room NewRoom(string number, XYZ min, XYZ max)
        {
            var r = new Room(_doc, number, "Помещение", min, max);
            // The built-in room number also gets the name "Номер", so name lookups such as
            // RoomParamName and RoomLinkParam find it.
            r.AddParameter(BuiltInParameter.ROOM_NUMBER, StorageType.String, number, false, "Номер");
            return r;
        }

        private ElementType NewType(BuiltInCategory category, string group = null)
        {
            // Wall types get width 0.1, which matches the 0.05 padding on each side of the
            // FinishWall bounding box.
            var t = category == BuiltInCategory.OST_Walls ? new WallType(_doc) { Width = 0.1 } : new ElementType(_doc);
            t.SetCategory(category);
            if (group != null) t.AddParameter(Group, StorageType.String, group);
            return t;
        }

        private Element Finish(ElementType type, string rooms, string desc = null, double size = 0,
            BuiltInParameter sizeParam = BuiltInParameter.HOST_AREA_COMPUTED)
        {
            // Walls must be Wall instances for FinishWall's cast; other finishes are plain
            // Elements with their type's category.
            var e = type is WallType ? new Wall(_doc) : new Element(_doc) { Category = type.Category };
            e.TypeId = type.Id;
            e.AddParameter(RoomNo, StorageType.String, rooms);
            e.AddParameter(List, StorageType.String);
            // Transfer and room-list tests stop here, with only the room-number and list
            // parameters; schedule tests also add a description and a size value.
            if (desc == null) return e;
            e.AddParameter("Описание", StorageType.String, desc);
            e.AddParameter(sizeParam, StorageType.Double, size, true);
            return e;
        }

        /// <summary>Wall 0.1 ft thick and 10 ft high on the centre line start-end, its exterior side toward <paramref name="exterior"/>.</summary>
        private Element FinishWall(ElementType type, XYZ start, XYZ end, XYZ exterior)
        {
            var w = (Wall)Finish(type, null);
            w.Location = new LocationCurve(Line.CreateBound(start, end));
            w.Orientation = exterior;
            // The box is padded by half the wall width on every side of the centre line and runs
            // from z 0 to 10.
            w.BoundingBox = new BoundingBoxXYZ(
                new XYZ(Math.Min(start.X, end.X) - 0.05, Math.Min(start.Y, end.Y) - 0.05, 0),
                new XYZ(Math.Max(start.X, end.X) + 0.05, Math.Max(start.Y, end.Y) + 0.05, 10));
            return w;
        }

        private Element FinishBox(ElementType type, XYZ min, XYZ max)
        {
            var e = Finish(type, null);
            e.BoundingBox = new BoundingBoxXYZ(min, max);
            return e;
        }
    }
}
