/*
 * Fills room text parameters with a per-category list of finish materials and their summed
 * quantities, and can then build a room schedule that shows them. ExecuteScheduling gathers rooms
 * and finish elements and keys each element by the tokens of its link parameter. A first
 * transaction binds the needed text parameters to Rooms through EnsureParameterExists. A second
 * writes values through ProcessCategoryForRoomGroup, per room or per room list. A third, optional
 * one creates the schedule through CreateFinishSchedule and is rolled back when that returns
 * false. The _missingParamsLog set collects names of unwritable room parameters during writing and
 * is logged afterwards.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using prileren.Core.Features.Finishing.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace prileren.Core.Features.Finishing.Services
{
    /// <summary>
    /// Holds a room number, a set of finish identity strings and a level id, which stays
    /// InvalidElementId until it is set.
    /// </summary>
    public class RoomProfile
    {
        public string RoomNumber { get; set; }
        public HashSet<string> FinishIdentities { get; set; } = new HashSet<string>();
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
    }

    /// <summary>
    /// Runs the finish-schedule workflow. It keeps one piece of state, the missing-parameter log,
    /// which each call to ExecuteScheduling resets.
    /// </summary>
    public class RoomFinishScheduleLogic
    {
        private readonly string _logTool = "Ведомость отделки";
        /// <summary>
        /// Names of room parameters that were absent or read-only when a value had to be written.
        /// Being a set, each name is logged once per run however many rooms lack it.
        /// </summary>
        private readonly HashSet<string> _missingParamsLog = new HashSet<string>();

        /// <summary>
        /// Returns a message for the user rather than throwing. Exceptions inside the try are
        /// logged and turned into a generic error message. The empty-category check and the
        /// start-of-run log happen before the try.
        /// </summary>
        public string ExecuteScheduling(UIApplication uiapp, RoomFinishScheduleSettings settings)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;

            FinishingLogger.Log(_logTool, "=== НАЧАЛО СБОРА И РАСЧЕТА ВЕДОМОСТИ ===");

            // The field outlives a single call, so without this reset names found in an earlier
            // run would be reported again.
            _missingParamsLog.Clear();

            if (settings.Categories.Count == 0)
            {
                return "Не выбрано ни одной категории для обработки!";
            }

            try
            {
                // 1. Сбор помещений
                List<Room> rooms = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Rooms)
                    .OfType<Room>()
                    .ToList();

                if (rooms.Count == 0)
                {
                    return "В проекте нет помещений.";
                }

                Dictionary<string, List<Element>> elementsByRoom = new Dictionary<string, List<Element>>();

                // Several category settings may share one BuiltInCategory, so duplicates are
                // removed before building the multicategory filter. Every setting is still
                // processed later.
                List<BuiltInCategory> targetCategories = settings.Categories
                    .Select(c => c.Category)
                    .Distinct()
                    .ToList();

                FilteredElementCollector collector = new FilteredElementCollector(doc)
                    .WherePasses(new ElementMulticategoryFilter(targetCategories))
                    .WhereElementIsNotElementType();

                var elements = collector.ToList();

                // Builds the map from link key to finish elements. Elements without the link
                // parameter, or with a blank value, are left out of every room.
                foreach (Element el in elements)
                {
                    Parameter roomParam = el.LookupParameter(settings.FinishLinkParam);
                    if (roomParam != null)
                    {
                        string val = ParameterValueHelper.SafeAsValueString(roomParam);
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            // A value such as "101; 102" yields the keys "101" and "102", so the
                            // same element is listed under both rooms.
                            IEnumerable<string> keys = val.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim());
                            foreach (string key in keys)
                            {
                                if (!elementsByRoom.ContainsKey(key))
                                {
                                    elementsByRoom[key] = new List<Element>();
                                }
                                elementsByRoom[key].Add(el);
                            }
                        }
                    }
                }

                // 2. Подготовка параметров
                using (Transaction tr = new Transaction(doc, "bim-helper: Создание параметров отделки"))
                {
                    // Bindings are created and committed here, before the next transaction reads
                    // and writes the room parameters.
                    tr.Start();

                    // The room-list parameter is only bound when grouping is on and a name is
                    // given. The same condition selects the grouping branch below.
                    if (settings.GroupByRoomList && !string.IsNullOrEmpty(settings.RoomListParamName))
                    {
                        EnsureParameterExists(doc, app, settings.RoomListParamName);
                    }

                    foreach (CategoryScheduleSettings catSettings in settings.Categories)
                    {
                        // Both prefixes are used as complete parameter names, each bound to Rooms
                        // as a text parameter.
                        EnsureParameterExists(doc, app, catSettings.MatPrefix);
                        EnsureParameterExists(doc, app, catSettings.AreaPrefix);
                    }

                    tr.Commit();
                }

                // 3. Запись значений
                int updatedRoomsCount = 0;

                using (Transaction tr2 = new Transaction(doc, "bim-helper: Заполнение параметров ведомости"))
                {
                    tr2.Start();

                    // Grouping mode: rooms are collected under a list key, and every room of a
                    // group receives the same material and area text.
                    if (settings.GroupByRoomList && !string.IsNullOrEmpty(settings.RoomListParamName))
                    {
                        Dictionary<string, List<Room>> roomsByList = new Dictionary<string, List<Room>>();

                        foreach (Room room in rooms)
                        {
                            Parameter linkParam = room.LookupParameter(settings.RoomLinkParam);
                            if (linkParam != null)
                            {
                                string linkVal = ParameterValueHelper.SafeAsValueString(linkParam);
                                if (!string.IsNullOrWhiteSpace(linkVal))
                                {
                                    List<Element> linkedElements = elementsByRoom.ContainsKey(linkVal) ? elementsByRoom[linkVal] : new List<Element>();

                                    // The list key is the first non-blank list-parameter value
                                    // found on the room's linked elements, in collection order.
                                    // When there is none, the room's own link value is used.
                                    // Example: a room with link "101" whose elements carry "L1"
                                    // joins group "L1"; a room with no elements stays in group
                                    // "101".
                                    string userListNumber = linkedElements
                                        .Select(el => ParameterValueHelper.SafeAsValueString(el.LookupParameter(settings.RoomListParamName)))
                                        .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? linkVal;

                                    if (!roomsByList.ContainsKey(userListNumber))
                                    {
                                        roomsByList[userListNumber] = new List<Room>();
                                    }
                                    roomsByList[userListNumber].Add(room);
                                }
                            }
                        }

                        // For each group, the key is written into each room's list parameter and
                        // the linked elements of all rooms in the group are pooled.
                        foreach (var kvp in roomsByList)
                        {
                            string listVal = kvp.Key;
                            List<Room> groupedRooms = kvp.Value;

                            List<Element> aggregatedElements = new List<Element>();

                            foreach (Room r in groupedRooms)
                            {
                                Parameter listParam = r.LookupParameter(settings.RoomListParamName);
                                if (listParam != null && !listParam.IsReadOnly)
                                {
                                    listParam.Set(listVal);
                                }
                                else
                                {
                                    _missingParamsLog.Add(settings.RoomListParamName);
                                }

                                // Only rooms with a non-blank link value reach a group, so this
                                // lookup repeats the one done while grouping.
                                string linkVal = ParameterValueHelper.SafeAsValueString(r.LookupParameter(settings.RoomLinkParam));
                                if (elementsByRoom.ContainsKey(linkVal))
                                {
                                    aggregatedElements.AddRange(elementsByRoom[linkVal]);
                                }
                            }

                            // Two rooms in a group may share a link key, or one element may list
                            // several of the group's keys. Without this step the element would be
                            // added more than once and its area counted twice. Example: two rooms
                            // keyed "101" add the same list twice, and one copy is kept.
                            List<Element> distinctElements = aggregatedElements.GroupBy(e => e.Id).Select(g => g.First()).ToList();

                            foreach (CategoryScheduleSettings catSettings in settings.Categories)
                            {
                                ProcessCategoryForRoomGroup(groupedRooms, distinctElements, catSettings, doc);
                            }

                            // The count is of rooms, not groups, so a group of three rooms adds 3.
                            updatedRoomsCount += groupedRooms.Count;
                        }
                    }
                    else
                    {
                        // Non-grouping mode: each room with a non-blank link value is processed on
                        // its own. A room with no matching elements gets an empty element list, so
                        // its material and area parameters are set to empty strings.
                        foreach (Room r in rooms)
                        {
                            Parameter linkParam = r.LookupParameter(settings.RoomLinkParam);
                            if (linkParam != null)
                            {
                                string linkVal = ParameterValueHelper.SafeAsValueString(linkParam);
                                if (!string.IsNullOrWhiteSpace(linkVal))
                                {
                                    List<Element> roomElements = elementsByRoom.ContainsKey(linkVal) ? elementsByRoom[linkVal] : new List<Element>();

                                    foreach (CategoryScheduleSettings catSettings in settings.Categories)
                                    {
                                        ProcessCategoryForRoomGroup(new List<Room> { r }, roomElements, catSettings, doc);
                                    }
                                    updatedRoomsCount++;
                                }
                            }
                        }
                    }

                    tr2.Commit();
                }

                if (_missingParamsLog.Count > 0)
                {
                    foreach (string p in _missingParamsLog)
                    {
                        FinishingLogger.Log(_logTool, $"---> Отсутствует/Заблокирован в комнатах: {p}");
                    }
                }

                bool scheduleCreated = false;
                if (settings.CreateSchedule)
                {
                    // Rolling back on a false result removes the partly built schedule view. The
                    // parameter values committed earlier stay.
                    using (Transaction tr3 = new Transaction(doc, "bim-helper: Создание вида спецификации"))
                    {
                        tr3.Start();
                        scheduleCreated = CreateFinishSchedule(doc, settings);
                        if (scheduleCreated) tr3.Commit(); else tr3.RollBack();
                    }
                }

                string msg = $"Готово!\nОбработано помещений: {updatedRoomsCount}";
                if (settings.CreateSchedule)
                {
                    msg += scheduleCreated ? "\nСпецификация успешно создана!" : "\nОшибка спецификации. См. логи.";
                }
                else
                {
                    msg += "\nДанные обновлены (Спецификация не создавалась).";
                }

                FinishingLogger.Log(_logTool, msg);
                return msg;
            }
            catch (Exception ex)
            {
                FinishingLogger.Log(_logTool, $"[ФАТАЛЬНАЯ ОШИБКА] {ex.Message}\n{ex.StackTrace}");
                return "Произошла ошибка. См. логи.";
            }
        }

        /// <summary>
        /// Makes sure a parameter with this name is bound to Rooms and must run inside an open
        /// transaction. An existing binding of that name is extended to Rooms and keeps its
        /// instance or type kind. Otherwise a text definition is found or created in group
        /// BH_Отделка of the shared parameter file and bound to Rooms as an instance parameter.
        /// Failures are only logged, so the parameter may then turn up in the missing-parameter
        /// log.
        /// </summary>
        private void EnsureParameterExists(Document doc, Autodesk.Revit.ApplicationServices.Application app, string paramName)
        {
            try
            {
                Category cat = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms);
                BindingMap bindingMap = doc.ParameterBindings;
                DefinitionBindingMapIterator iterator = bindingMap.ForwardIterator();

                while (iterator.MoveNext())
                {
                    // Bindings are matched by name only, and the first match ends the method
                    // whether or not it needed changing.
                    if (iterator.Key.Name == paramName)
                    {
                        if (iterator.Current is ElementBinding eb && !eb.Categories.Contains(cat))
                        {
                            CategorySet newCatSet = app.Create.NewCategorySet();
                            foreach (Category existingCat in eb.Categories)
                            {
                                newCatSet.Insert(existingCat);
                            }
                            newCatSet.Insert(cat);

                            Binding newBinding;
                            if (eb is InstanceBinding)
                            {
                                newBinding = app.Create.NewInstanceBinding(newCatSet);
                            }
                            else
                            {
                                newBinding = app.Create.NewTypeBinding(newCatSet);
                            }

                            // ReInsert replaces the old binding with one covering the old
                            // categories plus Rooms, placed under the Data group.
                            bindingMap.ReInsert(iterator.Key, newBinding, GroupTypeId.Data);
                        }
                        return;
                    }
                }

                // When the application has no usable shared parameter file, a file under
                // AppPaths.RootDir is used instead. If that file does not exist yet, it is created
                // with a header and one group.
                string original = app.SharedParametersFilename;
                string tempPath = Path.Combine(AppPaths.RootDir, "BH_SharedParams.txt");

                if (string.IsNullOrEmpty(original) || !File.Exists(original))
                {
                    if (!File.Exists(tempPath))
                    {
                        string directory = Path.GetDirectoryName(tempPath);
                        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                        File.WriteAllText(tempPath, "# Сгенерировано bim-helper\r\n*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n*GROUP\tID\tNAME\r\nGROUP\t1\tBH_Отделка\r\n*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\r\n");
                    }
                    app.SharedParametersFilename = tempPath;
                }

                DefinitionFile defFile = app.OpenSharedParameterFile();
                if (defFile == null) return;

                // The group is reused when the file already has it, so repeated runs keep adding
                // definitions to the same group.
                DefinitionGroup defGroup = defFile.Groups.get_Item("BH_Отделка") ?? defFile.Groups.Create("BH_Отделка");
                Definition def = defGroup.Definitions.get_Item(paramName);
                if (def == null)
                {
                    // Every definition created here is plain text, since both material lists and
                    // formatted area strings are written as strings.
                    ForgeTypeId paramType = SpecTypeId.String.Text;
                    ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(paramName, paramType);
                    def = defGroup.Definitions.Create(options);
                }

                CategorySet catSetNew = app.Create.NewCategorySet();
                catSetNew.Insert(cat);
                InstanceBinding binding = app.Create.NewInstanceBinding(catSetNew);
                doc.ParameterBindings.Insert(def, binding, GroupTypeId.Data);
                // The application's shared parameter file setting is set back to the value read at
                // the start.
                app.SharedParametersFilename = original;
            }
            catch (Exception ex)
            {
                FinishingLogger.Log(_logTool, $"[ОШИБКА ПАРАМЕТРА] {paramName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds two aligned multiline strings, materials and their rounded metric quantities,
        /// from the elements of one category, and writes them to every room in the list. Entries
        /// are ordered by quantity, largest first. A room whose target parameter is missing or
        /// read-only is recorded in _missingParamsLog.
        /// </summary>
        private void ProcessCategoryForRoomGroup(List<Room> rooms, List<Element> elements, CategoryScheduleSettings catSettings, Document doc)
        {
            string materialStr = "";
            string areaStr = "";

            // The category is matched by comparing the element's category id with the integer
            // value of the configured BuiltInCategory.
            List<Element> categoryElements = elements.Where(e => e.Category.Id.IntegerValue == (int)catSettings.Category).ToList();
            List<Element> filteredElements = new List<Element>();

            // Elements without an ElementType are dropped even when no filter is configured.
            foreach (Element el in categoryElements)
            {
                if (doc.GetElement(el.GetTypeId()) is ElementType type)
                {
                    bool pass = true;
                    // The filter is skipped when FilterParam is empty or starts with "--".
                    // Otherwise the type parameter must exist and equal FilterValue, ignoring
                    // case.
                    if (!string.IsNullOrEmpty(catSettings.FilterParam) && !catSettings.FilterParam.StartsWith("--"))
                    {
                        Parameter f = type.LookupParameter(catSettings.FilterParam);
                        if (f != null && string.Equals(ParameterValueHelper.SafeAsValueString(f), catSettings.FilterValue, StringComparison.OrdinalIgnoreCase))
                        {
                            pass = true;
                        }
                        else
                        {
                            pass = false;
                        }
                    }
                    if (pass) filteredElements.Add(el);
                }
            }

            Dictionary<string, double> areaByMaterial = new Dictionary<string, double>();

            foreach (Element el in filteredElements)
            {
                string mat = "Материал не задан";

                ElementType typeM = doc.GetElement(el.GetTypeId()) as ElementType;
                // The instance parameter is tried first, then the type parameter. A missing or
                // blank value groups the element under the default label.
                Parameter matP = el.LookupParameter(catSettings.DescParam) ?? typeM?.LookupParameter(catSettings.DescParam);

                if (matP != null)
                {
                    string mv = ParameterValueHelper.SafeAsValueString(matP);
                    if (!string.IsNullOrWhiteSpace(mv)) mat = mv;
                }

                // Computed host area is preferred and curve length is the fallback. These are
                // converted from square feet or feet to square metres or metres. Example: an area
                // of 100 sq ft becomes 9.290304 and is shown as "9.29". An element with neither
                // parameter adds 0, but its material still appears.
                Parameter areaP = el.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED) ?? el.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);

                double area = 0;
                if (areaP != null)
                {
                    area = areaP.AsDouble() * (areaP.Id == new ElementId(BuiltInParameter.CURVE_ELEM_LENGTH) ? 0.3048 : 0.09290304);
                }

                if (!areaByMaterial.ContainsKey(mat))
                {
                    areaByMaterial[mat] = 0;
                }

                areaByMaterial[mat] += area;
            }

            var sortedMats = areaByMaterial.OrderByDescending(x => x.Value).ToList();

            for (int i = 0; i < sortedMats.Count; i++)
            {
                string m = sortedMats[i].Key ?? "";
                // Formatting uses the current culture, so the decimal separator follows the system
                // settings.
                string strArea = Math.Round(sortedMats[i].Value, 2).ToString("0.00");

                materialStr += m;
                areaStr += strArea;

                // A material text spanning several lines gets the same number of extra line breaks
                // in the area string, keeping each area level with the first line of its material.
                // Example: "Plaster\nPaint" contains one break, so one "\r\n" is appended after
                // its area.
                int countMat = m.Replace("\r\n", "\n").Count(c => c == '\n');
                for (int j = 0; j < countMat; j++)
                {
                    areaStr += "\r\n";
                }

                // Entries are separated by a blank line in both strings, with no separator after
                // the last entry.
                if (i < sortedMats.Count - 1)
                {
                    materialStr += "\r\n\r\n";
                    areaStr += "\r\n\r\n";
                }
            }

            // All rooms in the list receive identical strings, which is how a grouped room list
            // shares one set of values.
            foreach (Room r in rooms)
            {
                Parameter matParam = r.LookupParameter(catSettings.MatPrefix);
                Parameter areaParam = r.LookupParameter(catSettings.AreaPrefix);

                if (matParam != null && !matParam.IsReadOnly)
                {
                    matParam.Set(materialStr);
                }
                else
                {
                    _missingParamsLog.Add(catSettings.MatPrefix);
                }

                if (areaParam != null && !areaParam.IsReadOnly)
                {
                    areaParam.Set(areaStr);
                }
                else
                {
                    _missingParamsLog.Add(catSettings.AreaPrefix);
                }
            }
        }

        /// <summary>
        /// Creates a room schedule and returns true once it is set up. It returns false when the
        /// key field cannot be found or an exception occurs; the caller then rolls back its
        /// transaction.
        /// </summary>
        private bool CreateFinishSchedule(Document doc, RoomFinishScheduleSettings settings)
        {
            try
            {
                FinishingLogger.Log(_logTool, "[СПЕЦИФИКАЦИЯ] Начинаем генерацию таблицы...");

                ElementId catId = new ElementId(BuiltInCategory.OST_Rooms);
                ViewSchedule schedule = ViewSchedule.CreateSchedule(doc, catId);
                // The time suffix gives each run a different schedule name.
                schedule.Name = "Ведомость отделки bim-helper - " + DateTime.Now.ToString("HH-mm-ss");

                // With itemizing off, rooms sharing the sort field value are shown as one row.
                schedule.Definition.IsItemized = false;

                IList<ScheduleField> existingFields = new List<ScheduleField>();
                // The fields are copied into a list first, so that removing them does not disturb
                // the index-based loop.
                for (int i = 0; i < schedule.Definition.GetFieldCount(); i++)
                {
                    existingFields.Add(schedule.Definition.GetField(i));
                }
                foreach (ScheduleField field in existingFields)
                {
                    schedule.Definition.RemoveField(field.FieldId);
                }

                doc.Regenerate();

                IList<SchedulableField> schedulableFields = schedule.Definition.GetSchedulableFields();

                ScheduleField roomField = null;
                // The key column is the room-list parameter in grouping mode and the link
                // parameter otherwise. It is matched by trimmed name, ignoring case.
                string lookupFieldName = settings.GroupByRoomList && !string.IsNullOrEmpty(settings.RoomListParamName)
                    ? settings.RoomListParamName
                    : settings.RoomLinkParam;

                foreach (SchedulableField sf in schedulableFields)
                {
                    if (sf.GetName(doc).Trim().Equals(lookupFieldName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        roomField = schedule.Definition.AddField(sf);
                        roomField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                        roomField.ColumnHeading = settings.GroupByRoomList ? "Список помещений" : "Номер помещения";
                        break;
                    }
                }

                // Without a key column the schedule cannot be sorted or grouped, so the method
                // stops and the caller rolls back.
                if (roomField == null) return false;

                foreach (CategoryScheduleSettings catSettings in settings.Categories)
                {
                    // Every schedulable field whose name matches is added, and a name with no
                    // match adds no column. For each category, the material column comes before
                    // the area column.
                    foreach (SchedulableField sf in schedulableFields)
                    {
                        if (sf.GetName(doc).Trim().Equals(catSettings.MatPrefix.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            schedule.Definition.AddField(sf);
                        }
                    }

                    foreach (SchedulableField sf in schedulableFields)
                    {
                        if (sf.GetName(doc).Trim().Equals(catSettings.AreaPrefix.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            ScheduleField f = schedule.Definition.AddField(sf);
                            f.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                        }
                    }
                }

                // Sorting and grouping by the key column, without blank lines, is what makes rooms
                // with the same list key merge into one row in the non-itemized schedule.
                ScheduleSortGroupField sortField = new ScheduleSortGroupField(roomField.FieldId);
                sortField.ShowBlankLine = false;
                schedule.Definition.AddSortGroupField(sortField);

                return true;
            }
            catch (Exception ex)
            {
                FinishingLogger.Log(_logTool, $"[ФАТАЛЬНАЯ ОШИБКА СПЕЦИФИКАЦИИ] {ex.Message}");
                return false;
            }
        }
    }
}
