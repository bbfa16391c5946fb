// Stand-in for Autodesk Revit's API (RevitAPI.dll): Binding, ElementBinding, InstanceBinding, TypeBinding, BindingMap,
// DefinitionBindingMapIterator. This is not Revit; it is a plain in-memory stand-in with the real Revit 2024/2025
// signatures. A binding gives every element of the bound categories the parameter (by the definition's name):
// instance bindings give it to instances, type bindings to types; elements created later get it too (parameters are
// added when an element's parameters are next read). Binding a definition also creates its ParameterElement
// (SharedParameterElement for a shared definition) in the document.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Base of parameter bindings.</summary>
    public abstract partial class Binding : APIObject
    {
    }

    /// <summary>A binding to categories.</summary>
    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }

        public CategorySet Categories { get; set; }
    }

    /// <summary>Binds a parameter to the instances of categories.</summary>
    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categorySet) : base(categorySet) { }
    }

    /// <summary>Binds a parameter to the types of categories.</summary>
    public partial class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categorySet) : base(categorySet) { }
    }

    /// <summary>The document's parameter bindings (Document.ParameterBindings).</summary>
    public partial class BindingMap : APIObject
    {
        private readonly Document _document;
        private List<Entry> _entries = new List<Entry>();

        internal BindingMap(Document document) { _document = document; }

        internal sealed class Entry
        {
            public Definition Definition;
            public Binding Binding;
            public ForgeTypeId Group;
        }

        public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            Check(key, item);
            if (Find(key) != null) return false;
            _entries.Add(new Entry { Definition = key, Binding = item, Group = groupTypeId });
            EnsureParameterElement(key);
            return true;
        }

        public bool ReInsert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            Check(key, item);
            var e = Find(key);
            if (e == null) return Insert(key, item, groupTypeId);
            _entries[_entries.IndexOf(e)] = new Entry { Definition = e.Definition, Binding = item, Group = groupTypeId };
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(_entries.ToList());

        private Entry Find(Definition key) =>
            key == null ? null : _entries.FirstOrDefault(e => ReferenceEquals(e.Definition, key) || e.Definition.Name == key.Name);

        private static void Check(Definition key, Binding item)
        {
            if (key == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(key));
            if (item == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(item));
        }

        private void EnsureParameterElement(Definition key)
        {
            var existing = _document.ElementsInOrder.OfType<ParameterElement>().FirstOrDefault(p => p.Name == key.Name);
            if (existing != null) return;
            if (key is ExternalDefinition ext) SharedParameterElement.Create(_document, ext);
            else new ParameterElement(_document) { Name = key.Name }.DefinitionCore = key;
        }

        /// <summary>
        /// Stand-in: gives the element the parameters bound to its category (instance bindings: non-type elements;
        /// type bindings: types) and removes bound parameters no longer bound.
        /// </summary>
        internal void ApplyTo(Element element)
        {
            var catId = element.Category?.Id;
            var wanted = new List<Definition>();
            if (catId != null)
            {
                bool isType = element is ElementType;
                foreach (var e in _entries)
                {
                    if (!(e.Binding is ElementBinding eb)) continue;
                    bool kindMatches = isType ? eb is TypeBinding : eb is InstanceBinding;
                    if (!kindMatches) continue;
                    if (eb.Categories.Cast<Category>().Any(c => c.Id == catId)) wanted.Add(e.Definition);
                }
            }

            element.ParameterList.RemoveAll(p => p.FromBinding && !wanted.Any(d => d.Name == p.Definition.Name));
            foreach (var def in wanted)
            {
                if (element.ParameterList.Any(p => p.Definition != null && p.Definition.Name == def.Name)) continue;
                var p = new Parameter(element, def, StorageTypeOf(def.GetDataType()), false) { FromBinding = true };
                p.ParameterElementId = _document.ElementsInOrder.OfType<ParameterElement>().FirstOrDefault(x => x.Name == def.Name)?.Id;
                element.ParameterList.Add(p);
            }
        }

        internal static StorageType StorageTypeOf(ForgeTypeId spec)
        {
            if (spec == null || spec.Empty()) return StorageType.String;
            var id = spec.TypeId;
            if (id.Contains("spec.string") || id.Contains(":text")) return StorageType.String;
            if (id.Contains("int64") || id.Contains("bool")) return StorageType.Integer;
            if (id.Contains("reference")) return StorageType.ElementId;
            return StorageType.Double;
        }
    }

    /// <summary>Iterator over a BindingMap: Key is the definition, Current the binding.</summary>
    public partial class DefinitionBindingMapIterator : APIObject
    {
        private readonly List<BindingMap.Entry> _entries;
        private int _index = -1;

        internal DefinitionBindingMapIterator(List<BindingMap.Entry> entries) { _entries = entries; }

        public bool MoveNext() => ++_index < _entries.Count;
        public Definition Key => _index >= 0 && _index < _entries.Count ? _entries[_index].Definition : null;
        public object Current => _index >= 0 && _index < _entries.Count ? _entries[_index].Binding : null;
    }
}
