// Stand-in for Autodesk Revit's API (RevitAPI.dll): schedules (ViewSchedule, ScheduleDefinition, fields, sort/group
// fields) and their table data (TableData, TableSectionData). This is not Revit: a plain in-memory stand-in with the
// real Revit 2024/2025 signatures. The table is computed from the document: the Header section holds the title row;
// the Body section holds the column headings row (when ShowHeaders) and one row per element of the schedule's
// category (itemized) or per distinct value of the sort/group fields (not itemized). Schedulable fields are the
// parameters found on the category's elements and on their types.
// Stand-in additions (not in Revit): settable IsInternalKeynoteSchedule / IsTitleblockRevisionSchedule.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Models schedules in memory. A ViewSchedule owns a ScheduleDefinition whose fields,
    /// sort/group entries and flags drive ComputeRows, and TableData and TableSectionData call it
    /// afresh on every row count or row-height query, so the table follows the document's current
    /// elements. Row heights set on non-body sections live in the schedule's RowHeights map and are
    /// copied with the definition when the view is duplicated. In Revit,
    /// ScheduleHorizontalAlignment also has Right and SectionType also has Summary and Footer;
    /// these enums hold only the members shown.
    /// </summary>
    public enum ScheduleHorizontalAlignment { Left = 0, Center = 1 }

    public enum ScheduleFieldType { Instance = 0, ElementType = 1 }

    public enum ScheduleSortOrder { Ascending = 0, Descending = 1 }

    public enum SectionType { None = -1, Header = 0, Body = 1 }

    public enum RowHeightOverrideOptions { None = 0, All = 1, ImageRows = 2 }

    public partial class ViewSchedule : View
    {
        /// <summary>Row height a new schedule row has (1/4 inch, in feet).</summary>
        internal const double DefaultRowHeight = 0.25 / 12.0;

        internal readonly Dictionary<SectionType, Dictionary<int, double>> RowHeights = new Dictionary<SectionType, Dictionary<int, double>>();

        public ViewSchedule(Document document) : base(document)
        {
            ViewType = ViewType.Schedule;
            Definition = new ScheduleDefinition(this, ElementId.InvalidElementId);
        }

        public ScheduleDefinition Definition { get; private set; }
        public bool IsInternalKeynoteSchedule { get; set; }
        public bool IsTitleblockRevisionSchedule { get; set; }

        /// <summary>Override of the body rows' height; anything but None allows <see cref="RowHeight"/>.</summary>
        public RowHeightOverrideOptions RowHeightOverride { get; set; }

        private double _rowHeight = DefaultRowHeight;

        /// <summary>Height of the body rows (feet), readable and settable only while RowHeightOverride is not None.</summary>
        public double RowHeight
        {
            get
            {
                if (RowHeightOverride == RowHeightOverrideOptions.None)
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The RowHeightOverride property is set to RowHeightOverrideOptions.None.");
                return _rowHeight;
            }
            set
            {
                if (RowHeightOverride == RowHeightOverrideOptions.None)
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The RowHeightOverride property is set to RowHeightOverrideOptions.None.");
                if (!(value > 0 && value <= 30000))
                    throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(value));
                _rowHeight = value;
            }
        }

        /// <summary>A new schedule of the category (InvalidElementId: multi-category), named "&lt;category&gt; Schedule".</summary>
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            if (document == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(document));
            string categoryName = null;
            if (categoryId != null && categoryId != ElementId.InvalidElementId)
            {
                foreach (Category c in document.Settings.Categories)
                    if (c.Id == categoryId) { categoryName = c.Name; break; }
                if (categoryName == null)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("categoryId is not a category that can be scheduled.");
            }
            var schedule = new ViewSchedule(document);
            schedule.Definition = new ScheduleDefinition(schedule, categoryId ?? ElementId.InvalidElementId);
            string stem = (categoryName ?? "Multi-Category") + " Schedule";
            string name = stem;
            for (int n = 2; document.ElementsInOrder.OfType<ViewSchedule>().Any(v => v.Name == name); n++) name = stem + " " + n;
            schedule.Name = name;
            return schedule;
        }

        public TableData GetTableData() => new TableData(this);

        protected override void CopyContentTo(View copy, ViewDuplicateOption duplicateOption)
        {
            var target = (ViewSchedule)copy;
            target.Definition = Definition.CopyFor(target);
            foreach (var section in RowHeights)
                target.RowHeights[section.Key] = new Dictionary<int, double>(section.Value);
            target.RowHeightOverride = RowHeightOverride;
            target._rowHeight = _rowHeight;
        }

        /// <summary>Stand-in: the rows of a section, as cell texts.</summary>
        internal List<string[]> ComputeRows(SectionType section)
        {
            var rows = new List<string[]>();
            if (section == SectionType.Header) rows.Add(new[] { Name });
            if (section != SectionType.Body) return rows;

            var fields = Enumerable.Range(0, Definition.GetFieldCount()).Select(Definition.GetField).Where(f => !f.IsHidden).ToList();
            if (fields.Count == 0) return rows;
            if (Definition.ShowHeaders) rows.Add(fields.Select(f => f.ColumnHeading).ToArray());

            var elements = Definition.ScheduledElements().ToList();
            var values = elements.Select(e => fields.Select(f => Definition.ValueOf(e, f.GetName())).ToArray()).ToList();
            var sortIdx = Enumerable.Range(0, Definition.GetSortGroupFieldCount())
                .Select(i => fields.FindIndex(f => f.FieldId == Definition.GetSortGroupField(i).FieldId))
                .Where(i => i >= 0).ToList();

            IEnumerable<string[]> ordered = values;
            if (sortIdx.Count > 0)
            {
                // Unlike Revit, a Descending SortOrder and ShowBlankLine are not honoured here.
                // Every sort/group column sorts ascending in current-culture text order, and no
                // blank lines are inserted between groups.
                IOrderedEnumerable<string[]> o = values.OrderBy(v => v[sortIdx[0]], StringComparer.CurrentCulture);
                foreach (var i in sortIdx.Skip(1)) o = o.ThenBy(v => v[i], StringComparer.CurrentCulture);
                ordered = o;
            }

            if (Definition.IsItemized)
            {
                rows.AddRange(ordered);
                return rows;
            }
            // Not itemized: one row per distinct sort/group key; other columns shown when all rows of the group agree.
            foreach (var group in ordered.GroupBy(v => string.Join("\u001f", sortIdx.Select(i => v[i]))))
            {
                var g = group.ToList();
                rows.Add(Enumerable.Range(0, fields.Count)
                    .Select(c => g.Select(v => v[c]).Distinct().Count() == 1 ? g[0][c] : "").ToArray());
            }
            return rows;
        }
    }

    public partial class ScheduleFieldId
    {
        public ScheduleFieldId(int id) { IntegerValue = id; }

        public int IntegerValue { get; }

        public override bool Equals(object obj) => obj is ScheduleFieldId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(ScheduleFieldId a, ScheduleFieldId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ScheduleFieldId a, ScheduleFieldId b) => !(a == b);
    }

    /// <summary>A field that can be added to a schedule: a parameter of the category's elements or of their types.</summary>
    public partial class SchedulableField
    {
        private readonly string _name;

        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            FieldType = fieldType;
            ParameterId = parameterId ?? ElementId.InvalidElementId;
        }

        internal SchedulableField(ScheduleFieldType fieldType, ElementId parameterId, string name) : this(fieldType, parameterId)
        {
            _name = name;
        }

        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }

        public string GetName(Document document)
        {
            if (_name != null) return _name;
            // Revit returns the parameter's user-visible name. Here, a built-in parameter with no
            // stored name gives its BuiltInParameter enum member name instead.
            if (ParameterId.Value < 0 && Enum.IsDefined(typeof(BuiltInParameter), (int)ParameterId.Value))
                return ((BuiltInParameter)(int)ParameterId.Value).ToString();
            return document?.GetElement(ParameterId)?.Name ?? "";
        }

        public override bool Equals(object obj) =>
            obj is SchedulableField o && o.FieldType == FieldType && o.ParameterId == ParameterId && o._name == _name;

        public override int GetHashCode() => (int)FieldType ^ ParameterId.GetHashCode() ^ (_name?.GetHashCode() ?? 0);
    }

    public partial class ScheduleField
    {
        private readonly ScheduleDefinition _definition;
        private readonly SchedulableField _source;

        internal ScheduleField(ScheduleDefinition definition, SchedulableField source, ScheduleFieldId fieldId)
        {
            _definition = definition;
            _source = source;
            FieldId = fieldId;
            ColumnHeading = GetName();
        }

        public ScheduleFieldId FieldId { get; }
        public ElementId ParameterId => _source.ParameterId;
        public ScheduleFieldType FieldType => _source.FieldType;
        public string ColumnHeading { get; set; }
        public ScheduleHorizontalAlignment HorizontalAlignment { get; set; } = ScheduleHorizontalAlignment.Left;
        public bool IsHidden { get; set; }

        public string GetName() => _source.GetName(_definition.Schedule.Document);

        internal ScheduleField CopyFor(ScheduleDefinition definition) =>
            new ScheduleField(definition, _source, FieldId)
            {
                ColumnHeading = ColumnHeading,
                HorizontalAlignment = HorizontalAlignment,
                IsHidden = IsHidden
            };
    }

    public partial class ScheduleSortGroupField
    {
        public ScheduleSortGroupField(ScheduleFieldId fieldId) : this(fieldId, ScheduleSortOrder.Ascending) { }

        public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder sortOrder)
        {
            FieldId = fieldId;
            SortOrder = sortOrder;
        }

        public ScheduleFieldId FieldId { get; set; }
        public ScheduleSortOrder SortOrder { get; set; }
        public bool ShowBlankLine { get; set; }

        internal ScheduleSortGroupField Copy() => (ScheduleSortGroupField)MemberwiseClone();
    }

    public partial class ScheduleDefinition
    {
        private readonly List<ScheduleField> _fields = new List<ScheduleField>();
        private readonly List<ScheduleSortGroupField> _sortGroup = new List<ScheduleSortGroupField>();
        private int _nextFieldId;

        internal ScheduleDefinition(ViewSchedule schedule, ElementId categoryId)
        {
            Schedule = schedule;
            CategoryId = categoryId;
        }

        internal ViewSchedule Schedule { get; }

        public ElementId CategoryId { get; }
        public bool IsItemized { get; set; } = true;
        public bool ShowHeaders { get; set; } = true;
        public bool ShowTitle { get; set; } = true;
        public bool ShowGrandTotal { get; set; }

        public int GetFieldCount() => _fields.Count;

        public ScheduleField GetField(int index)
        {
            if (index < 0 || index >= _fields.Count) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(index));
            return _fields[index];
        }

        public ScheduleField GetField(ScheduleFieldId fieldId) =>
            _fields.FirstOrDefault(f => f.FieldId == fieldId)
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("fieldId is not a field of this schedule.");

        public ScheduleFieldId GetFieldId(int index) => GetField(index).FieldId;

        public IList<ScheduleFieldId> GetFieldOrder() => _fields.Select(f => f.FieldId).ToList();

        public ScheduleField AddField(SchedulableField schedulableField)
        {
            // Revit rejects a field that is not offered for this schedule with an
            // ArgumentException. Here, any non-null SchedulableField is accepted.
            if (schedulableField == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(schedulableField));
            var field = new ScheduleField(this, schedulableField, new ScheduleFieldId(_nextFieldId++));
            _fields.Add(field);
            return field;
        }

        /// <summary>Removes the field and the sort/group entries that use it.</summary>
        public void RemoveField(ScheduleFieldId fieldId)
        {
            var field = GetField(fieldId);
            _fields.Remove(field);
            _sortGroup.RemoveAll(s => s.FieldId == fieldId);
        }

        public IList<SchedulableField> GetSchedulableFields()
        {
            var result = new List<SchedulableField>();
            var seen = new HashSet<string>();
            // Fields are gathered only from elements already in the document, so a category with
            // no placed elements yields an empty list. Revit offers the category's fields
            // regardless of which elements exist.
            var elements = ScheduledElements().ToList();
            foreach (var e in elements) AddFieldsOf(e, ScheduleFieldType.Instance, result, seen);
            foreach (var type in elements.Select(e => Schedule.Document.GetElement(e.GetTypeId())).Where(t => t != null).Distinct())
                AddFieldsOf(type, ScheduleFieldType.ElementType, result, seen);
            return result;
        }

        private static void AddFieldsOf(Element element, ScheduleFieldType fieldType, List<SchedulableField> result, HashSet<string> seen)
        {
            foreach (Parameter p in element.Parameters)
            {
                string name = p.Definition?.Name;
                if (string.IsNullOrEmpty(name) || !seen.Add(name)) continue;
                result.Add(new SchedulableField(fieldType, p.Id, name));
            }
        }

        public int GetSortGroupFieldCount() => _sortGroup.Count;

        public ScheduleSortGroupField GetSortGroupField(int index)
        {
            if (index < 0 || index >= _sortGroup.Count) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(index));
            return _sortGroup[index].Copy();
        }

        public void AddSortGroupField(ScheduleSortGroupField sortGroupField)
        {
            if (sortGroupField == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(sortGroupField));
            if (!_fields.Any(f => f.FieldId == sortGroupField.FieldId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The sort/group field is not a field of this schedule.");
            _sortGroup.Add(sortGroupField.Copy());
        }

        /// <summary>Stand-in: the instances of the schedule's category.</summary>
        internal IEnumerable<Element> ScheduledElements() =>
            Schedule.Document.ElementsInOrder.Where(e => !(e is ElementType) && !(e is View) && e.Category != null &&
                                                         (CategoryId == ElementId.InvalidElementId || e.Category.Id == CategoryId));

        /// <summary>Stand-in: an element's value of a field (its own parameter, else its type's).</summary>
        internal string ValueOf(Element element, string fieldName)
        {
            var p = element.LookupParameter(fieldName) ?? Schedule.Document.GetElement(element.GetTypeId())?.LookupParameter(fieldName);
            if (p == null) return "";
            return (p.StorageType == StorageType.String ? p.AsString() : p.AsValueString()) ?? "";
        }

        internal ScheduleDefinition CopyFor(ViewSchedule schedule)
        {
            var copy = new ScheduleDefinition(schedule, CategoryId)
            {
                IsItemized = IsItemized,
                ShowHeaders = ShowHeaders,
                ShowTitle = ShowTitle,
                ShowGrandTotal = ShowGrandTotal,
                _nextFieldId = _nextFieldId
            };
            copy._fields.AddRange(_fields.Select(f => f.CopyFor(copy)));
            copy._sortGroup.AddRange(_sortGroup.Select(s => s.Copy()));
            return copy;
        }
    }

    /// <summary>The table of a schedule, by section.</summary>
    public partial class TableData
    {
        private readonly ViewSchedule _schedule;

        internal TableData(ViewSchedule schedule) { _schedule = schedule; }

        public TableSectionData GetSectionData(SectionType sectionType)
        {
            if (sectionType == SectionType.None) throw new Autodesk.Revit.Exceptions.ArgumentException("sectionType is None.");
            return new TableSectionData(_schedule, sectionType);
        }
    }

    /// <summary>One section of a schedule's table; row heights are kept by the schedule (in feet). Body rows take the
    /// schedule's RowHeight under the override All; images are not modelled, so ImageRows changes no row.</summary>
    public partial class TableSectionData
    {
        private readonly ViewSchedule _schedule;
        private readonly SectionType _section;

        internal TableSectionData(ViewSchedule schedule, SectionType section)
        {
            _schedule = schedule;
            _section = section;
        }

        private List<string[]> Rows => _schedule.ComputeRows(_section);

        public int NumberOfRows => Rows.Count;
        public int FirstRowNumber => 0;
        public int LastRowNumber => NumberOfRows - 1;

        public double GetRowHeight(int row)
        {
            CheckRow(row);
            if (_section == SectionType.Body && _schedule.RowHeightOverride == RowHeightOverrideOptions.All)
                return _schedule.RowHeight;
            return _schedule.RowHeights.TryGetValue(_section, out var heights) && heights.TryGetValue(row, out var h)
                ? h : ViewSchedule.DefaultRowHeight;
        }

        public void SetRowHeight(int row, double height)
        {
            CheckRow(row);
            if (_section == SectionType.Body)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("This operation is forbidden for cells in standard schedule body sections.");
            if (!(height > 0)) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(height));
            if (!_schedule.RowHeights.TryGetValue(_section, out var heights))
                _schedule.RowHeights[_section] = heights = new Dictionary<int, double>();
            heights[row] = height;
        }

        private void CheckRow(int row)
        {
            if (row < FirstRowNumber || row > LastRowNumber)
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(row));
        }
    }
}
