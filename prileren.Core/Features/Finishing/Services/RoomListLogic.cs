/*
 * Groups rooms whose finishing elements match and writes each group's room list back into the
 * model. It reads the room numbers listed in a source parameter on each finishing element of the
 * chosen categories. For each room it gathers a finish identity per element: category and type,
 * plus two custom parameter values in Custom mode. Rooms with the same sorted identities form one
 * group, split per level in Level mode. The comma-joined numbers of each group are then written to
 * a target parameter on the elements (or their types) and on the rooms with those numbers, all
 * inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using prileren.Core.Features.Finishing.Settings;
using prileren.Core.Helpers;

namespace prileren.Core.Features.Finishing.Services
{
    public class RoomListLogic
    {
        /// <summary>
        /// Tool name passed to every log call, so entries from this feature can be told apart.
        /// </summary>
        private readonly string _logTool = "Список помещений";

        /// <summary>
        /// Главный двигатель: сбор, сравнение профилей и запись номеров помещений.
        /// </summary>
        public string ExecuteListAggregation(Document doc, RoomListSettings settings)
        {
            FinishingLogger.Log(_logTool, "=== НАЧАЛО ОБРАБОТКИ (ГРУППИРОВКА ПОМЕЩЕНИЙ) ===");

            try
            {
                // 1. СБОР ДАННЫХ
                var elements = GetTargetElements(doc, settings);
                FinishingLogger.Log(_logTool, $"[АНАЛИЗ] Найдено {elements.Count} элементов (игнорируем снятые галочки).");

                // Returns before any dictionary is built or a transaction is opened.
                if (elements.Count == 0) return "Не найдено ни одного элемента для обработки.";

                // Keyed by trimmed room number; holds the level and the collected finish
                // identities of each room.
                var roomsData = new Dictionary<string, RoomProfile>();
                // Same keys as roomsData; an element that names several rooms appears in the list
                // of each of them.
                var roomElementsMap = new Dictionary<string, List<Element>>();

                foreach (var elem in elements)
                {
                    var param = elem.LookupParameter(settings.SourceParamName);
                    // Elements without the source parameter are skipped silently, as are blank
                    // values just below.
                    if (param == null) continue;

                    string sourceValue = param.SafeAsValueString(); // Возможно через запятую несколько комнат
                    if (string.IsNullOrWhiteSpace(sourceValue)) continue;

                    // Парсим номера помещений (разделяются запятой или точкой с запятой)
                    var roomNumbers = sourceValue.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    
                    // Example: "101; 102,,103" splits into "101", " 102" and "103"; the empty
                    // piece is dropped by RemoveEmptyEntries and the space is removed by Trim.
                    foreach (var rNumRaw in roomNumbers)
                    {
                        var rNum = rNumRaw.Trim();
                        if (string.IsNullOrEmpty(rNum)) continue;

                        if (!roomsData.ContainsKey(rNum))
                        {
                            // The level comes from the first element that names the room; later
                            // elements on other levels do not change it.
                            roomsData[rNum] = new RoomProfile { RoomNumber = rNum, LevelId = elem.LevelId };
                            roomElementsMap[rNum] = new List<Element>();
                        }

                        // Добавляем элемент в этот профиль
                        roomElementsMap[rNum].Add(elem);

                        // Уточняем идентичность отделки
                        string finishId = GenerateFinishIdentity(elem, doc, settings);
                        // One identity is added per element and room pair, so the profile reflects
                        // all finish elements that reference the room.
                        roomsData[rNum].FinishIdentities.Add(finishId);
                    }
                }

                // 2. ГРУППИРОВКА ПО ПРОФИЛЯМ
                var groups = new Dictionary<string, List<string>>(); // Хеш профиля -> Список номеров помещений
                
                foreach (var kvp in roomsData)
                {
                    var sortedFinishes = kvp.Value.FinishIdentities.ToList();
                    // Without sorting, the same finishes met in a different element order would
                    // give different keys; for example, "B" and "A" both become "A|B".
                    sortedFinishes.Sort(); // Сортируем для получения идентичного хеша независимо от порядка гидов
                    
                    // In Level mode the level id is appended, so rooms with identical finishes on
                    // different levels still fall into separate groups.
                    string profileHash = string.Join("|", sortedFinishes) + (settings.GroupMode == GroupingMode.Level ? $"_Lvl_{kvp.Value.LevelId}" : "");
                    
                    if (!groups.ContainsKey(profileHash))
                    {
                        groups[profileHash] = new List<string>();
                    }
                    groups[profileHash].Add(kvp.Value.RoomNumber);
                }

                // 3. ФОРМИРАВАНИЕ СТРОК СПИСКА
                var roomListStrings = new Dictionary<string, string>(); // RoomNumber -> Строка списка (e.g. "101, 102, 105")
                
                foreach (var groupNumbers in groups.Values)
                {
                    // This is a string sort, not a numeric one, so rooms "2" and "10" give the
                    // list "10, 2".
                    groupNumbers.Sort();
                    string listStr = string.Join(", ", groupNumbers);
                    foreach (var num in groupNumbers)
                    {
                        // Every room in a group receives the same list string, including its own
                        // number.
                        roomListStrings[num] = listStr;
                    }
                }

                FinishingLogger.Log(_logTool, $"[ГРУППИРОВКА] Найдено {groups.Count} уникальных комбинаций отделки.");

                // 4. ЗАПИСЬ В РЕВИТ
                int writtenElements = 0;
                int writtenTypes = 0;
                int writtenRooms = 0;

                using (var t = new Transaction(doc, "bim-helper: Сбор списков помещений"))
                {
                    t.Start();

                    var processedTypeIds = new HashSet<ElementId>();

                    // Запись на отделку
                    foreach (var kvp in roomElementsMap)
                    {
                        // Every key here also exists in roomsData, so it ended up in some group
                        // and the lookup always finds a string.
                        string listStr = roomListStrings[kvp.Key];

                        foreach (var elem in kvp.Value)
                        {
                            // In type mode a type shared by elements of different groups is set
                            // once per element, so it keeps the list of the last element
                            // processed.
                            if (settings.WriteToType)
                            {
                                var type = doc.GetElement(elem.GetTypeId()) as ElementType;
                                if (type != null)
                                {
                                    var tParam = type.LookupParameter(settings.TargetParamName);
                                    if (tParam != null && !tParam.IsReadOnly)
                                    {
                                        tParam.Set(listStr);
                                        // The HashSet makes writtenTypes count distinct types, not
                                        // writes.
                                        if (processedTypeIds.Add(type.Id))
                                            writtenTypes++;
                                    }
                                }
                            }
                            else
                            {
                                var eParam = elem.LookupParameter(settings.TargetParamName);
                                if (eParam != null && !eParam.IsReadOnly)
                                {
                                    eParam.Set(listStr);
                                    // An element that names several rooms is written and counted
                                    // once per room, and it keeps the last room's list.
                                    writtenElements++;
                                }
                            }
                        }
                    }

                    // Запись в Помещения
                    var allRooms = new FilteredElementCollector(doc)
                                     .OfCategory(BuiltInCategory.OST_Rooms)
                                     .OfType<Room>()
                                     .ToList();

                    foreach (var room in allRooms)
                    {
                        string rNum = room.Number;
                        // Rooms are matched on the exact Number text, so every room with that
                        // number, on any level, gets the list; rooms that were not referenced are
                        // left untouched.
                        if (roomListStrings.ContainsKey(rNum))
                        {
                            var rParam = room.LookupParameter(settings.TargetParamName);
                            if (rParam != null && !rParam.IsReadOnly)
                            {
                                rParam.Set(roomListStrings[rNum]);
                                writtenRooms++;
                            }
                        }
                    }

                    // Commit happens only after all writes, so the element and room updates are
                    // saved together.
                    t.Commit();
                }

                // The count shown depends on the mode: distinct types when writing to types,
                // instance writes otherwise.
                string result = $"Успешно!\n" +
                                $"Обновлено отделки: {(settings.WriteToType ? writtenTypes + " типов" : writtenElements + " экз.")}\n" +
                                $"Записано в Помещения: {writtenRooms}";

                FinishingLogger.Log(_logTool, "[УСПЕХ] " + result);
                return result;
            }
            catch (Exception ex)
            {
                // An exception skips Commit, and leaving the using block then rolls back the whole
                // transaction; the caller only gets a short message and the details go to the log.
                FinishingLogger.Log(_logTool, $"[ФАТАЛЬНАЯ ОШИБКА] {ex.Message}\n{ex.StackTrace}");
                return "Произошла ошибка при агрегации. См. логи.";
            }
        }

        /// <summary>
        /// Returns an empty list when no categories are set. Otherwise it returns either every
        /// instance of those categories in the model or only the selected ids that still resolve to
        /// elements of those categories.
        /// </summary>
        private List<Element> GetTargetElements(Document doc, RoomListSettings settings)
        {
            if (settings.Categories == null || settings.Categories.Count == 0)
                return new List<Element>();

            var filter = new ElementMulticategoryFilter(settings.Categories);

            if (settings.UseAllElements)
            {
                return new FilteredElementCollector(doc)
                       .WherePasses(filter)
                       .WhereElementIsNotElementType()
                       .ToList();
            }
            else
            {
                var list = new List<Element>();
                foreach (var id in settings.SelectedElementIds)
                {
                    var el = doc.GetElement(id);
                    // Compares the element's category id, cast to BuiltInCategory, with the
                    // allowed categories; deleted ids resolve to null and are skipped.
                    if (el != null && settings.Categories.Contains((BuiltInCategory)el.Category.Id.IntegerValue))
                        list.Add(el);
                }
                return list;
            }
        }

        /// <summary>
        /// Builds a key such as "&lt;categoryId&gt;_&lt;typeId&gt;". In Custom mode it appends the
        /// two custom values, giving for example "&lt;categoryId&gt;_&lt;typeId&gt;_Oak_None" when
        /// the second parameter is missing.
        /// </summary>
        private string GenerateFinishIdentity(Element elem, Document doc, RoomListSettings settings)
        {
            // Базовая идентичность = Категория + Тип (в РВМ это Тип Пола/Стены/Потолка)
            string baseId = $"{elem.Category.Id.IntegerValue}_{elem.GetTypeId()}";

            if (settings.GroupMode == GroupingMode.Custom)
            {
                string customValue1 = GetParamValue(elem, doc, settings.CustomParam1);
                string customValue2 = GetParamValue(elem, doc, settings.CustomParam2);
                baseId += $"_{customValue1}_{customValue2}";
            }

            return baseId;
        }

        /// <summary>
        /// Looks on the instance first, then on its type. Returns "None" for an unset name, a name
        /// starting with "--", a missing parameter or a null value, so a real value "None" cannot
        /// be told apart from these cases.
        /// </summary>
        private string GetParamValue(Element elem, Document doc, string paramName)
        {
            if (string.IsNullOrEmpty(paramName) || paramName.StartsWith("--")) return "None";
            
            var p = elem.LookupParameter(paramName);
            if (p != null) return p.SafeAsValueString() ?? "None";

            // Если нет на экземпляре, ищем на типе
            var type = doc.GetElement(elem.GetTypeId()) as ElementType;
            if (type != null)
            {
                p = type.LookupParameter(paramName);
                if (p != null) return p.SafeAsValueString() ?? "None";
            }

            return "None";
        }
    }
}
