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

        public int GetElementCount() => Run().Count();

        public IList<Element> ToElements() => Run().ToList();

        public Element FirstElement() => Run().FirstOrDefault();

        public IEnumerator<Element> GetEnumerator() => Run().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }

        private IEnumerable<Element> Run()
        {
            IEnumerable<Element> q = _document.ElementsInOrder.ToList();
            if (_viewId != null) q = q.Where(e => e.OwnerViewId == _viewId);
            foreach (var f in _filters) q = q.Where(f);
            return q;
        }
    }

    /// <summary>Base class of element filters.</summary>
    public abstract partial class ElementFilter : IDisposable
    {
        /// <summary>Inverts the filter (as Revit's "inverted" constructor argument does).</summary>
        public bool Inverted { get; protected set; }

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

        protected internal override bool Matches(Element element) =>
            element.Category != null && _ids.Contains(element.Category.Id.Value);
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
}
