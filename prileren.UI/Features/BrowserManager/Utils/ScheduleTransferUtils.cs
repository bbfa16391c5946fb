using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace prileren.UI.Features.BrowserManager.Utils
{
    /// <summary>
    /// Перенос спецификации в другую категорию: Revit не меняет категорию у существующей спецификации,
    /// поэтому создаётся новая спецификация и в неё переносятся поля, фильтры и сортировка.
    /// Вызывается внутри открытой транзакции.
    /// </summary>
    public static class ScheduleTransferUtils
    {
        /// <summary>
        /// Fields the target category cannot show are dropped silently. Filters and sort/group
        /// entries on those fields are dropped too. Must run inside an open transaction.
        /// </summary>
        public static ViewSchedule DuplicateToNewCategory(Document doc, ViewSchedule schedule, ElementId targetCategoryId, string newName)
        {
            var newSchedule = ViewSchedule.CreateSchedule(doc, targetCategoryId);
            newSchedule.Name = newName;

            var srcDef = schedule.Definition;
            var newDef = newSchedule.Definition;

            // Новая спецификация может прийти с полями по умолчанию — убираем их
            while (newDef.GetFieldCount() > 0)
                newDef.RemoveField(newDef.GetField(0).FieldId);

            var schedulable = newDef.GetSchedulableFields().ToList();
            var fieldMap = new Dictionary<int, ScheduleFieldId>();

            // 1. Поля, которые новая категория может вывести (тот же параметр, тот же вид поля)
            for (int i = 0; i < srcDef.GetFieldCount(); i++)
            {
                var srcField = srcDef.GetField(i);
                var srcName = srcField.GetName();
                // A field is carried over only when its field type, parameter id and displayed
                // name all match a schedulable field of the new category.
                var match = schedulable.FirstOrDefault(sf => sf.FieldType == srcField.FieldType
                                                             && sf.ParameterId == srcField.ParameterId
                                                             && sf.GetName(doc) == srcName);
                if (match == null) continue;
                // Each schedulable field is used once, so two source fields can never map to the
                // same new field.
                schedulable.Remove(match);

                var newField = newDef.AddField(match);
                newField.ColumnHeading = srcField.ColumnHeading;
                newField.IsHidden = srcField.IsHidden;
                // Keyed by the source field id's integer value. The loops below use it to move
                // filters and sorting onto the new field ids.
                fieldMap[srcField.FieldId.IntegerValue] = newField.FieldId;
            }

            // 2. Фильтры по перенесённым полям
            for (int i = 0; i < srcDef.GetFilterCount(); i++)
            {
                var filter = srcDef.GetFilter(i);
                if (!fieldMap.TryGetValue(filter.FieldId.IntegerValue, out var newFieldId)) continue;
                // Field ids differ between the two schedules, so the copied filter must point at
                // the new field before it is added.
                filter.FieldId = newFieldId;
                newDef.AddFilter(filter);
            }

            // 3. Сортировка и группировка по перенесённым полям
            for (int i = 0; i < srcDef.GetSortGroupFieldCount(); i++)
            {
                var sortField = srcDef.GetSortGroupField(i);
                if (!fieldMap.TryGetValue(sortField.FieldId.IntegerValue, out var newFieldId)) continue;
                sortField.FieldId = newFieldId;
                newDef.AddSortGroupField(sortField);
            }

            return newSchedule;
        }
    }
}
