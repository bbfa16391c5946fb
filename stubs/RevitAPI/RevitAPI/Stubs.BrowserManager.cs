// Stand-in for Autodesk Revit's API (RevitAPI.dll): what the browser manager (copy sheets, copy views to another
// schedule category) uses beyond revit-api.md: ViewSheet.Duplicate(SheetDuplicateOption), SheetDuplicateOption,
// schedule filters (ScheduleFilter, ScheduleFilterType, ScheduleDefinition.GetFilterCount/GetFilter/AddFilter).
// This is not Revit: a plain in-memory stand-in with the real Revit 2024/2025 signatures.
// Stand-in behaviour: a duplicated sheet keeps its name and parameters and gets the next free number (the trailing
// digits of the source's number counted up, or " 1", " 2", ... appended); its title block is copied; all options but
// DuplicateEmptySheet copy the sheet's own detail elements; the "with views" options duplicate each placed view
// (Duplicate / WithDetailing / AsDependent) onto the new sheet, place legends again and place the same schedules again.
// Schedule filters are stored with the definition (the stand-in's table does not apply them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public enum SheetDuplicateOption
    {
        DuplicateEmptySheet = 0,
        DuplicateSheetWithViewsOnly = 2,
        DuplicateSheetWithViewsAndDetailing = 3,
        DuplicateSheetWithViewsAsDependent = 4,
    }

    public partial class ViewSheet
    {
        /// <summary>Duplicates this sheet; returns the id of the new sheet.</summary>
        public ElementId Duplicate(SheetDuplicateOption duplicateOption)
        {
            if (!Enum.IsDefined(typeof(SheetDuplicateOption), duplicateOption))
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(duplicateOption));
            if (IsPlaceholder)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Sheet cannot be duplicated");

            var copy = new ViewSheet(Document)
            {
                Name = Name,
                Category = Category,
                TypeId = TypeId,
                Scale = Scale,
                Outline = Outline,
            };
            CopyParameters(this, copy);
            copy.SheetNumber = NextFreeNumber(Document, SheetNumber);

            var owned = Document.ElementsInOrder.Where(e => e.OwnerViewId == Id).ToList();
            bool withViews = duplicateOption == SheetDuplicateOption.DuplicateSheetWithViewsOnly
                             || duplicateOption == SheetDuplicateOption.DuplicateSheetWithViewsAndDetailing
                             || duplicateOption == SheetDuplicateOption.DuplicateSheetWithViewsAsDependent;
            var titleBlockId = new ElementId(BuiltInCategory.OST_TitleBlocks);

            foreach (var element in owned)
            {
                if (element is Viewport viewport)
                {
                    if (!withViews || !(Document.GetElement(viewport.ViewId) is View view)) continue;
                    ElementId placedId = view.Id;
                    if (view.ViewType != ViewType.Legend)
                    {
                        var viewOption = duplicateOption == SheetDuplicateOption.DuplicateSheetWithViewsAndDetailing ? ViewDuplicateOption.WithDetailing
                                       : duplicateOption == SheetDuplicateOption.DuplicateSheetWithViewsAsDependent ? ViewDuplicateOption.AsDependent
                                       : ViewDuplicateOption.Duplicate;
                        if (!view.CanViewBeDuplicated(viewOption)) continue;
                        placedId = view.Duplicate(viewOption);
                    }
                    if (Viewport.CanAddViewToSheet(Document, copy.Id, placedId))
                        Viewport.Create(Document, copy.Id, placedId, viewport.GetBoxCenter());
                }
                else if (element is ScheduleSheetInstance scheduleInstance)
                {
                    if (withViews) ScheduleSheetInstance.Create(Document, copy.Id, scheduleInstance.ScheduleId, scheduleInstance.Point);
                }
                else
                {
                    bool isTitleBlock = element.Category != null && element.Category.Id == titleBlockId;
                    if (isTitleBlock || duplicateOption != SheetDuplicateOption.DuplicateEmptySheet)
                        CopyOwnedElement(element, copy.Id);
                }
            }

            return copy.Id;
        }

        private static string NextFreeNumber(Document document, string number)
        {
            var used = new HashSet<string>(document.ElementsInOrder.OfType<ViewSheet>().Select(s => s.SheetNumber));
            var match = Regex.Match(number ?? "", @"^(.*?)(\d+)$");
            for (long n = 1; ; n++)
            {
                string candidate = match.Success
                    ? match.Groups[1].Value + (long.Parse(match.Groups[2].Value) + n).ToString().PadLeft(match.Groups[2].Value.Length, '0')
                    : number + " " + n;
                if (!used.Contains(candidate)) return candidate;
            }
        }

        private static void CopyParameters(Element source, Element target)
        {
            foreach (var p in source.ParameterList)
            {
                var copy = new Parameter(target, p.Definition, p.StorageType, p.IsReadOnly) { ParameterElementId = p.ParameterElementId };
                if (p.HasValue) copy.Assign(p.RawValue);
                target.ParameterList.Add(copy);
            }
        }

        private void CopyOwnedElement(Element element, ElementId newOwnerId)
        {
            var copy = (Element)Activator.CreateInstance(element.GetType(), Document);
            copy.Name = element.Name;
            copy.Category = element.Category;
            copy.TypeId = element.TypeId;
            copy.LevelId = element.LevelId;
            copy.Location = element.Location;
            copy.OwnerViewId = newOwnerId;
            CopyParameters(element, copy);
        }
    }

    public enum ScheduleFilterType
    {
        GreaterThan = 2,
    }

    /// <summary>A filter of a schedule on one of its fields.</summary>
    public partial class ScheduleFilter
    {
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType)
        {
            FieldId = fieldId;
            FilterType = filterType;
        }

        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, double value) : this(fieldId, filterType) { }

        public ScheduleFieldId FieldId { get; set; }
        public ScheduleFilterType FilterType { get; set; }

        internal ScheduleFilter Copy() => (ScheduleFilter)MemberwiseClone();
    }

    public partial class ScheduleDefinition
    {
        private readonly List<ScheduleFilter> _filters = new List<ScheduleFilter>();

        public int GetFilterCount() => _filters.Count;

        /// <summary>A copy of the filter at the index (as in Revit, changing it does not change the schedule).</summary>
        public ScheduleFilter GetFilter(int index)
        {
            if (index < 0 || index >= _filters.Count) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(index));
            return _filters[index].Copy();
        }

        public void AddFilter(ScheduleFilter filter)
        {
            if (filter == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(filter));
            if (GetFieldOrder().All(id => id != filter.FieldId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The filter's field is not a field of this schedule.");
            _filters.Add(filter.Copy());
        }
    }
}
