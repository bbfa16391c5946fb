// Stand-in for Autodesk Revit's API (RevitAPI.dll): FilteredElementCollector and element filters. This is not Revit;
// it is a plain in-memory stand-in with the real Revit 2024/2025 signatures.
// A collector runs over the document's elements in creation order. FilteredElementCollector(document, viewId) keeps
// only the elements owned by that view (OwnerViewId == viewId: e.g. a sheet's title blocks, viewports, detail lines);
// the stand-in does not compute what else a view shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Collects the elements of a document that pass the applied filters.</summary>
    public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document _document;
        private readonly ElementId _viewId;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            _document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(document));
        }

        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            if (viewId == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(viewId));
            if (!(document.GetElement(viewId) is View))
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view.");
            _viewId = viewId;
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
        {
            var set = new HashSet<ElementId>(elementIds);
            _filters.Add(e => set.Contains(e.Id));
        }

        public FilteredElementCollector OfClass(Type type)
        {
            if (type == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(type));
            _filters.Add(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            long id = (long)category;
            _filters.Add(e => e.Category != null && e.Category.Id.Value == id);
            return this;
        }

        public FilteredElementCollector OfCategoryId(ElementId categoryId)
        {
            _filters.Add(e => e.Category != null && e.Category.Id == categoryId);
            return this;
        }

        public FilteredElementCollector WhereElementIsElementType()
        {
            _filters.Add(e => e is ElementType);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            _filters.Add(e => !(e is ElementType));
            return this;
        }

        public FilteredElementCollector WhereElementIsViewIndependent()
        {
            _filters.Add(e => e.OwnerViewId == ElementId.InvalidElementId);
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            if (filter == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(filter));
            _filters.Add(filter.PassesElement);
            return this;
        }

        public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude)
        {
            if (idsToExclude == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(idsToExclude));
            if (idsToExclude.Count == 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The input set of ElementIds is empty.");
            var set = new HashSet<ElementId>(idsToExclude);
            _filters.Add(e => !set.Contains(e.Id));
            return this;
        }

        public FilteredElementCollector UnionWith(FilteredElementCollector other)
        {
            var ids = new HashSet<ElementId>(this.Select(e => e.Id).Concat(other.Select(e => e.Id)));
            _filters.Clear();
            _filters.Add(e => ids.Contains(e.Id));
            return this;
        }

        public FilteredElementCollector IntersectWith(FilteredElementCollector other)
        {
            var ids = new HashSet<ElementId>(other.Select(e => e.Id));
            _filters.Add(e => ids.Contains(e.Id));
            return this;
        }

        public int GetElementCount() => Run().Count();

        public IList<Element> ToElements() => Run().ToList();

        public ICollection<ElementId> ToElementIds() => Run().Select(e => e.Id).ToList();

        public Element FirstElement() => Run().FirstOrDefault();

        public ElementId FirstElementId() => Run().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;

        public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(Run().ToList());

        public IEnumerator<Element> GetEnumerator() => Run().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool IsValidObject => true;

        public void Dispose() { }

        private IEnumerable<Element> Run()
        {
            IEnumerable<Element> q = _document.ElementsInOrder.ToList();
            if (_viewId != null) q = q.Where(e => e.OwnerViewId == _viewId);
            foreach (var f in _filters) q = q.Where(f);
            return q;
        }
    }

    /// <summary>Iterator over a collector's result.</summary>
    public partial class FilteredElementIterator : IEnumerator<Element>
    {
        private readonly List<Element> _items;
        private int _index = -1;
        internal FilteredElementIterator(List<Element> items) { _items = items; }
        public bool MoveNext() => ++_index < _items.Count;
        public void Reset() => _index = -1;
        public Element Current => _index >= 0 && _index < _items.Count ? _items[_index] : null;
        object IEnumerator.Current => Current;
        public void Dispose() { }
    }

    /// <summary>Base class of element filters.</summary>
    public abstract partial class ElementFilter : IDisposable
    {
        /// <summary>Inverts the filter (as Revit's "inverted" constructor argument does).</summary>
        public bool Inverted { get; protected set; }

        public bool PassesFilter(Element element) => PassesElement(element);

        public bool PassesFilter(Document document, ElementId elementId)
        {
            var e = document.GetElement(elementId);
            return e != null && PassesElement(e);
        }

        /// <summary>Stand-in: whether the element passes (Inverted applied).</summary>
        internal bool PassesElement(Element element) => Matches(element) != Inverted;

        /// <summary>Stand-in: the filter's own test, without inversion.</summary>
        protected internal abstract bool Matches(Element element);

        public void Dispose() { }
    }

    /// <summary>Quick filters (Revit's base for fast filters).</summary>
    public abstract partial class ElementQuickFilter : ElementFilter { }

    /// <summary>Slow filters (Revit's base for filters needing the expanded element).</summary>
    public abstract partial class ElementSlowFilter : ElementFilter { }

    /// <summary>Elements of any of the given categories.</summary>
    public partial class ElementMulticategoryFilter : ElementQuickFilter
    {
        private readonly HashSet<long> _ids;

        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false) { }

        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted)
        {
            _ids = new HashSet<long>(categories.Select(c => (long)c));
            Inverted = inverted;
        }

        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false) { }

        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted)
        {
            _ids = new HashSet<long>(categoryIds.Select(c => c.Value));
            Inverted = inverted;
        }

        public ICollection<ElementId> GetCategoryIds() => _ids.Select(i => new ElementId(i)).ToList();

        protected internal override bool Matches(Element element) =>
            element.Category != null && _ids.Contains(element.Category.Id.Value);
    }

    /// <summary>Elements of one category.</summary>
    public partial class ElementCategoryFilter : ElementQuickFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted) { }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }

        public ElementCategoryFilter(ElementId categoryId, bool inverted)
        {
            CategoryId = categoryId;
            Inverted = inverted;
        }

        public ElementId CategoryId { get; }

        protected internal override bool Matches(Element element) => element.Category != null && element.Category.Id == CategoryId;
    }

    /// <summary>Elements of a class (or its subclasses).</summary>
    public partial class ElementClassFilter : ElementQuickFilter
    {
        public ElementClassFilter(Type type) : this(type, false) { }

        public ElementClassFilter(Type type, bool inverted)
        {
            ClassType = type;
            Inverted = inverted;
        }

        /// <summary>Stand-in: the filtered class.</summary>
        public Type ClassType { get; }

        protected internal override bool Matches(Element element) => ClassType.IsInstanceOfType(element);
    }

    /// <summary>Family instances of a given family symbol.</summary>
    public partial class FamilyInstanceFilter : ElementSlowFilter
    {
        public FamilyInstanceFilter(Document document, ElementId familySymbolId)
        {
            if (!(document.GetElement(familySymbolId) is FamilySymbol))
                throw new Autodesk.Revit.Exceptions.ArgumentException("familySymbolId is not a FamilySymbol of the document.");
            FamilySymbolId = familySymbolId;
        }

        /// <summary>Stand-in: the symbol whose instances pass.</summary>
        public ElementId FamilySymbolId { get; }

        protected internal override bool Matches(Element element) => element is FamilyInstance fi && fi.GetTypeId() == FamilySymbolId;
    }

    /// <summary>Element is a type or not.</summary>
    public partial class ElementIsElementTypeFilter : ElementQuickFilter
    {
        public ElementIsElementTypeFilter() : this(false) { }
        public ElementIsElementTypeFilter(bool inverted) { Inverted = inverted; }
        protected internal override bool Matches(Element element) => element is ElementType;
    }

    /// <summary>Logical AND of filters.</summary>
    public partial class LogicalAndFilter : ElementLogicalFilter
    {
        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) : base(new[] { filter1, filter2 }) { }
        public LogicalAndFilter(IList<ElementFilter> filters) : base(filters) { }
        protected internal override bool Matches(Element element) => Filters.All(f => f.PassesElement(element));
    }

    /// <summary>Logical OR of filters.</summary>
    public partial class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : base(new[] { filter1, filter2 }) { }
        public LogicalOrFilter(IList<ElementFilter> filters) : base(filters) { }
        protected internal override bool Matches(Element element) => Filters.Any(f => f.PassesElement(element));
    }

    /// <summary>Base of logical filters.</summary>
    public abstract partial class ElementLogicalFilter : ElementFilter
    {
        protected ElementLogicalFilter(IEnumerable<ElementFilter> filters) { Filters = filters.ToList(); }

        /// <summary>Stand-in storage for GetFilters().</summary>
        internal List<ElementFilter> Filters { get; }

        public IList<ElementFilter> GetFilters() => Filters.ToList();
    }
}
