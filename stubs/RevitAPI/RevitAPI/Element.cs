// Stand-in for Autodesk Revit's API (RevitAPI.dll): Element. This is not Revit; it is a plain in-memory stand-in with
// the real Revit 2024/2025 signatures, so that the add-in's code can build and run in tests.
//
// Stand-in additions (not in Revit), for tests that build a model:
//   - public Element(Document document): creates the element in the document (new unique ElementId and UniqueId).
//     Every subclass has a public constructor (Document document) as well.
//   - settable Category, LevelId, OwnerViewId, Location, TypeId (GetTypeId), BoundingBox (get_BoundingBox).
//   - AddParameter(name, storageType, value, isReadOnly): adds a named (project) parameter;
//     AddParameter(builtInParameter, storageType, value, isReadOnly, name): adds a built-in parameter
//     (found by get_Parameter(bip) and, by its name, by LookupParameter). Both return the Parameter.
//   - SetCategory(BuiltInCategory): sets Category from the document's categories.
//   - DependsOn(deletedIds): which elements Document.Delete removes along with others (overridable).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Base class of every element of a document.</summary>
    public partial class Element : IDisposable
    {
        internal readonly List<Parameter> ParameterList = new List<Parameter>();
        private string _name = "";

        /// <summary>Stand-in constructor: creates the element in the document (new unique id).</summary>
        public Element(Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            Document = document;
            document.AddElement(this);
        }

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }

        /// <summary>The name. An instance without a name of its own shows its type's name, as in Revit.</summary>
        public virtual string Name
        {
            get
            {
                if (_name.Length == 0 && !(this is ElementType) && TypeId != null && TypeId != ElementId.InvalidElementId)
                    return Document?.GetElement(TypeId)?.Name ?? "";
                return _name;
            }
            set => _name = value ?? "";
        }

        /// <summary>Stand-in: the element's own name (without the type-name fallback).</summary>
        internal string OwnName => _name;

        /// <summary>The element's category (settable here for tests; see SetCategory).</summary>
        public Category Category { get; set; }

        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public Location Location { get; set; }
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;

        /// <summary>Stand-in: the element's type id (GetTypeId); InvalidElementId when it has none.</summary>
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        /// <summary>Stand-in: the box returned by get_BoundingBox (any view). For a Room it is also its extent.</summary>
        public BoundingBoxXYZ BoundingBox { get; set; }

        public bool IsValidObject => Document != null && Id != null && Document.ContainsElement(this);

        public ElementId GetTypeId() => TypeId ?? ElementId.InvalidElementId;

        /// <summary>Changes the element's type; returns the element's id.</summary>
        public ElementId ChangeTypeId(ElementId typeId)
        {
            if (typeId == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(typeId));
            TypeId = typeId;
            return Id;
        }

        public Parameter LookupParameter(string name)
        {
            if (name == null) return null;
            return AllParameters().FirstOrDefault(p => p.Definition != null && p.Definition.Name == name);
        }

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            AllParameters().FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId
                                                && parameterId != BuiltInParameter.INVALID);

        public ParameterSet Parameters => new ParameterSet(AllParameters());

        public virtual BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;

        // ---------------- stand-in helpers ----------------

        /// <summary>Stand-in helper: adds a named (project) parameter with an optional value.</summary>
        public Parameter AddParameter(string name, StorageType storageType, object value = null, bool isReadOnly = false)
        {
            var def = new InternalDefinition(name, DataTypeFor(storageType), BuiltInParameter.INVALID);
            return AddParameter(def, storageType, value, isReadOnly);
        }

        /// <summary>Stand-in helper: adds a built-in parameter (name defaults to the enum member's name).</summary>
        public Parameter AddParameter(BuiltInParameter builtInParameter, StorageType storageType, object value = null,
            bool isReadOnly = false, string name = null)
        {
            var def = new InternalDefinition(name ?? builtInParameter.ToString(), DataTypeFor(storageType), builtInParameter);
            return AddParameter(def, storageType, value, isReadOnly);
        }

        /// <summary>Stand-in helper: adds a parameter for a given definition (e.g. a shared one).</summary>
        public Parameter AddParameter(Definition definition, StorageType storageType, object value = null, bool isReadOnly = false)
        {
            var p = new Parameter(this, definition, storageType, isReadOnly);
            if (value != null) p.Assign(value);
            ParameterList.Add(p);
            return p;
        }

        /// <summary>Stand-in helper: sets Category to the document's category for the built-in category.</summary>
        public Element SetCategory(BuiltInCategory builtInCategory)
        {
            Category = Document.Settings.Categories.get_Item(builtInCategory);
            return this;
        }

        /// <summary>
        /// Stand-in: whether Document.Delete removes this element along with the deleted ids: its type, its owner view,
        /// and (in subclasses) its host, family, etc.
        /// </summary>
        protected internal virtual bool DependsOn(ICollection<ElementId> deletedIds) =>
            (TypeId != null && TypeId != ElementId.InvalidElementId && deletedIds.Contains(TypeId))
            || (OwnerViewId != null && OwnerViewId != ElementId.InvalidElementId && deletedIds.Contains(OwnerViewId));

        /// <summary>Stand-in: called once the element has been added to the document (sets default category etc.).</summary>
        protected internal virtual void OnCreated() { }

        /// <summary>Stand-in: the parameters, including those added by the document's parameter bindings.</summary>
        internal IEnumerable<Parameter> AllParameters()
        {
            Document?.ParameterBindings?.ApplyTo(this);
            return ParameterList.ToList();
        }

        internal static ForgeTypeId DataTypeFor(StorageType storageType)
        {
            switch (storageType)
            {
                case StorageType.String: return SpecTypeId.String.Text;
                case StorageType.Integer: return SpecTypeId.Int.Integer;
                case StorageType.Double: return SpecTypeId.Number;
                case StorageType.ElementId: return SpecTypeId.Reference.Material;
                default: return new ForgeTypeId();
            }
        }

        public void Dispose() { }

        public override string ToString() => $"{GetType().Name} {Id} \"{Name}\"";
    }
}
