// Stand-in for Autodesk Revit's API (RevitAPI.dll): ElementTransformUtils, CopyPasteOptions, IDuplicateTypeNamesHandler,
// DuplicateTypeNamesHandlerArgs, DuplicateTypeAction. This is not Revit; it is a plain in-memory stand-in with the real
// Revit 2024/2025 signatures.
// CopyElements copies for real: each element gets a new id in the destination, with its fields and parameter values;
// copying a view also copies the elements it owns (except viewports and schedule instances, as Revit does). Element-id
// fields of the copies that point to copied elements are remapped; a type (or family) the copies use is looked up
// in the destination by class and name: if one exists, the IDuplicateTypeNamesHandler is asked (once per call;
// UseDestinationTypes uses it, Abort cancels the copy), otherwise the type is copied too. Other references that can't
// be mapped fall back to a same-named element of the same class in the destination, else InvalidElementId.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autodesk.Revit.DB
{
    /// <summary>What to do when copied types have names that exist in the destination.</summary>
    public enum DuplicateTypeAction
    {
        Abort = 0,
        UseDestinationTypes = 1,
    }

    /// <summary>Arguments given to IDuplicateTypeNamesHandler.</summary>
    public partial class DuplicateTypeNamesHandlerArgs
    {
        internal DuplicateTypeNamesHandlerArgs(Document document, ICollection<ElementId> typeIds)
        {
            Document = document;
        }

        /// <summary>The destination document.</summary>
        public Document Document { get; }
    }

    /// <summary>Decides what to do with clashing type names when copying.</summary>
    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    /// <summary>Options of a copy between documents.</summary>
    public partial class CopyPasteOptions : IDisposable
    {
        private IDuplicateTypeNamesHandler _handler;

        public CopyPasteOptions() { }

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => _handler = handler;

        public IDuplicateTypeNamesHandler GetDuplicateTypeNamesHandler() => _handler;

        public void Dispose() { }
    }

    /// <summary>Copying and moving elements.</summary>
    public static partial class ElementTransformUtils
    {
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy,
            Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            if (sourceDocument == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(sourceDocument));
            if (destinationDocument == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(destinationDocument));
            if (elementsToCopy == null || elementsToCopy.Count == 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The input set of ElementIds is empty.");
            var copier = new ElementCopier(sourceDocument, destinationDocument, options?.GetDuplicateTypeNamesHandler());
            return copier.Run(elementsToCopy, transform);
        }
    }

    /// <summary>Stand-in: the copying behind ElementTransformUtils.CopyElements and ElementType.Duplicate.</summary>
    internal sealed class ElementCopier
    {
        private readonly Document _src;
        private readonly Document _dst;
        private readonly IDuplicateTypeNamesHandler _handler;
        private readonly Dictionary<ElementId, ElementId> _map = new Dictionary<ElementId, ElementId>();
        private readonly List<Element> _created = new List<Element>();
        private DuplicateTypeAction? _decision;

        public ElementCopier(Document src, Document dst, IDuplicateTypeNamesHandler handler)
        {
            _src = src;
            _dst = dst;
            _handler = handler;
        }

        public ICollection<ElementId> Run(ICollection<ElementId> ids, Transform transform)
        {
            var result = new List<ElementId>();
            try
            {
                var roots = new List<Element>();
                foreach (var id in ids)
                {
                    var e = _src.GetElement(id) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("Element " + id + " is not in the source document.");
                    roots.Add(e);
                }
                foreach (var e in roots)
                {
                    var target = Resolve(e, true);
                    result.Add(target.Id);
                }
                // elements owned by copied views
                foreach (var e in _src.ElementsInOrder.ToList())
                {
                    if (_map.ContainsKey(e.Id) || e.OwnerViewId == null || e.OwnerViewId == ElementId.InvalidElementId) continue;
                    if (!ids.Contains(e.OwnerViewId)) continue;
                    if (e is Viewport || e is ScheduleSheetInstance) continue;
                    Copy(e);
                }
                // remap references; resolving may copy more elements (types), so loop until done
                for (int i = 0; i < _created.Count; i++) Remap(_created[i]);

                if (transform != null && !transform.IsIdentity)
                    foreach (var id in result)
                        _dst.GetElement(id)?.Location?.Move(transform.Origin);
            }
            catch
            {
                foreach (var c in _created) if (_dst.GetElement(c.Id) != null) _dst.Delete(c.Id);
                throw;
            }
            return result;
        }

        /// <summary>The destination element for a source element: a same-named type (asking the handler) or a copy.</summary>
        private Element Resolve(Element e, bool isRoot)
        {
            if (_map.TryGetValue(e.Id, out var done)) return _dst.GetElement(done);
            if (!ReferenceEquals(_src, _dst) && (e is ElementType || e is Family))
            {
                var existing = _dst.ElementsInOrder.FirstOrDefault(d => d.GetType() == e.GetType() && d.Name == e.Name
                    && (!(e is ElementType et) || ((ElementType)d).FamilyName == et.FamilyName));
                if (existing != null)
                {
                    if (Decide(existing.Id) == DuplicateTypeAction.Abort)
                        throw new Autodesk.Revit.Exceptions.OperationCanceledException("The copy was cancelled (duplicate type names).");
                    _map[e.Id] = existing.Id;
                    return existing;
                }
            }
            return Copy(e);
        }

        private DuplicateTypeAction Decide(ElementId clashingId)
        {
            if (_decision.HasValue) return _decision.Value;
            _decision = _handler != null
                ? _handler.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(_dst, new List<ElementId> { clashingId }))
                : DuplicateTypeAction.UseDestinationTypes;
            return _decision.Value;
        }

        private Element Copy(Element e)
        {
            var clone = CloneInto(e, _dst);
            _map[e.Id] = clone.Id;
            _created.Add(clone);
            return clone;
        }

        private void Remap(Element clone)
        {
            for (var t = clone.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType == typeof(ElementId))
                    {
                        if (f.Name.Contains("<Id>")) continue;
                        var v = (ElementId)f.GetValue(clone);
                        var mapped = MapId(v);
                        if (!ReferenceEquals(mapped, v)) f.SetValue(clone, mapped);
                    }
                    else if (f.FieldType == typeof(List<ElementId>))
                    {
                        var list = (List<ElementId>)f.GetValue(clone);
                        if (list == null) continue;
                        for (int i = 0; i < list.Count; i++) list[i] = MapId(list[i]);
                    }
                }
            }
            foreach (var p in clone.ParameterList)
                if (p.StorageType == StorageType.ElementId && p.HasValue) p.Assign(MapId(p.AsElementId()));
        }

        private ElementId MapId(ElementId v)
        {
            if (v == null || v == ElementId.InvalidElementId) return v;
            if (_map.TryGetValue(v, out var m)) return m;
            var srcEl = _src.GetElement(v);
            if (srcEl == null) return v; // a category or built-in id, or not an element
            if (ReferenceEquals(_src, _dst)) return v;
            if (srcEl is ElementType || srcEl is Family) return Resolve(srcEl, false).Id;
            var same = _dst.ElementsInOrder.FirstOrDefault(d => d.GetType() == srcEl.GetType() && d.Name == srcEl.Name);
            return same?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// A copy of the element in the target document: its fields (collections copied, owned helper objects such as
        /// a location cloned), its parameters with their values, the target's category of the same id; new id.
        /// </summary>
        internal static Element CloneInto(Element source, Document target)
        {
            var clone = (Element)MemberwiseCloneOf(source);
            for (var t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(source);
                    if (v == null) continue;
                    var copy = DocumentSnapshot.CopyValue(v);
                    if (ReferenceEquals(copy, v) && IsCloneableHelper(v)) copy = MemberwiseCloneOf(v);
                    if (!ReferenceEquals(copy, v)) f.SetValue(clone, copy);
                }
            }
            clone.ParameterList.Clear();
            foreach (var p in source.ParameterList)
            {
                var np = new Parameter(clone, p.Definition, p.StorageType, p.IsReadOnly) { FromBinding = p.FromBinding };
                if (p.HasValue) np.Assign(p.RawValue);
                clone.ParameterList.Add(np);
            }
            clone.Document = target;
            if (source.Category != null)
                clone.Category = ReferenceEquals(source.Document, target) ? source.Category : Category.GetCategory(target, source.Category.Id);
            target.AddElement(clone);
            return clone;
        }

        private static bool IsCloneableHelper(object v)
        {
            var t = v.GetType();
            return t.Assembly == typeof(ElementCopier).Assembly && !t.IsValueType
                   && !(v is Element) && !(v is Document) && !(v is Category) && !(v is ElementId) && !(v is XYZ)
                   && !(v is Definition) && !(v is Curve) && !(v is Autodesk.Revit.ApplicationServices.Application)
                   && !(v is Settings) && !(v is Categories);
        }

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static object MemberwiseCloneOf(object o) => MemberwiseCloneMethod.Invoke(o, null);
    }
}
