// Stand-in for Autodesk Revit's API (RevitAPI.dll): element classes (ElementType, Family, FamilySymbol, FamilyInstance,
// Wall, WallType, HostObject, Level, Phase, Material, ParameterElement, SharedParameterElement, GraphicsStyle,
// CurveElement, DetailCurve, SpatialElement, RevitLinkInstance, RevitLinkType, CADLinkType,
// TextNote, TextNoteType, StartingViewSettings, ParameterFilterElement). This is not Revit; it is a plain in-memory
// stand-in with the real Revit 2024/2025 signatures. Each class has a public constructor (Document document) that
// creates the element in the document; properties Revit computes are settable here so that tests can build a model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A type of elements.</summary>
    public partial class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }

        /// <summary>The family name shown for the type (for FamilySymbol: its family's name; settable for system types).</summary>
        public virtual string FamilyName
        {
            get => _familyName ?? "";
            set => _familyName = value;
        }
        private string _familyName;

        /// <summary>Copies the type under a new name (the name must not be taken by a type of the same kind).</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.");
            bool taken = Document.ElementsInOrder.OfType<ElementType>()
                .Any(t => t.GetType() == GetType() && t.FamilyName == FamilyName && t.Name == name);
            if (taken)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + name + "\" is already in use for this element type.");
            var copy = (ElementType)ElementCopier.CloneInto(this, Document);
            copy.Name = name;
            return copy;
        }
    }

    /// <summary>A loadable family.</summary>
    public partial class Family : Element
    {
        internal readonly List<KeyValuePair<Definition, object>> InstanceParameterTemplates = new List<KeyValuePair<Definition, object>>();

        public Family(Document document) : base(document) { }

        /// <summary>Whether the family can be edited (settable for tests; system-like families are not).</summary>
        public bool IsEditable { get; set; } = true;
        public Category FamilyCategory { get; set; }

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.ElementsInOrder.OfType<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id));

        /// <summary>Stand-in helper: an instance parameter every new instance of the family gets (with its default).</summary>
        public void AddInstanceParameter(string name, StorageType storageType, object defaultValue = null)
        {
            var def = new InternalDefinition(name, DataTypeFor(storageType), BuiltInParameter.INVALID);
            InstanceParameterTemplates.Add(new KeyValuePair<Definition, object>(def, Tuple.Create(storageType, defaultValue)));
        }
    }

    /// <summary>A type of a loadable family.</summary>
    public partial class FamilySymbol : ElementType
    {
        public FamilySymbol(Document document) : base(document) { }

        /// <summary>Stand-in: creates the symbol as a type of the family (category from the family).</summary>
        public FamilySymbol(Document document, Family family, string name) : base(document)
        {
            Family = family;
            Name = name;
        }

        /// <summary>Stand-in: id of the family.</summary>
        public ElementId FamilyId { get; set; } = ElementId.InvalidElementId;

        public Family Family
        {
            get => Document.GetElement(FamilyId) as Family;
            set
            {
                FamilyId = value?.Id ?? ElementId.InvalidElementId;
                if (value?.FamilyCategory != null && Category == null) Category = value.FamilyCategory;
            }
        }

        public override string FamilyName
        {
            get => Family?.Name ?? base.FamilyName;
            set => base.FamilyName = value;
        }

        /// <summary>Whether the symbol is active (settable for tests; Activate sets it).</summary>
        public bool IsActive { get; set; } = true;

        public void Activate() => IsActive = true;

        protected internal override bool DependsOn(ICollection<ElementId> deletedIds) =>
            base.DependsOn(deletedIds) || (FamilyId != ElementId.InvalidElementId && deletedIds.Contains(FamilyId));
    }

    /// <summary>Base class of instances (family instances, walls...).</summary>
    public partial class Instance : Element
    {
        public Instance(Document document) : base(document) { }
    }

    /// <summary>An instance of a family symbol.</summary>
    public partial class FamilyInstance : Instance
    {
        public FamilyInstance(Document document) : base(document) { }

        /// <summary>Stand-in: an instance of the symbol (category from the symbol; the family's instance parameters added).</summary>
        public FamilyInstance(Document document, FamilySymbol symbol) : base(document)
        {
            Symbol = symbol;
            Category = symbol?.Category;
            var family = symbol?.Family;
            if (family != null)
            {
                foreach (var t in family.InstanceParameterTemplates)
                {
                    var spec = (Tuple<StorageType, object>)t.Value;
                    AddParameter(t.Key, spec.Item1, spec.Item2);
                }
            }
        }

        public FamilySymbol Symbol
        {
            get => Document.GetElement(GetTypeId()) as FamilySymbol;
            set => TypeId = value?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>Stand-in: id of the host element.</summary>
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public Element Host
        {
            get => Document.GetElement(HostId);
            set => HostId = value?.Id ?? ElementId.InvalidElementId;
        }

        public Autodesk.Revit.DB.Structure.StructuralType StructuralType { get; set; }

        protected internal override bool DependsOn(ICollection<ElementId> deletedIds) =>
            base.DependsOn(deletedIds) || (HostId != ElementId.InvalidElementId && deletedIds.Contains(HostId));
    }

    /// <summary>Elements that host others (walls, floors...).</summary>
    public partial class HostObject : Element
    {
        public HostObject(Document document) : base(document) { }
    }

    /// <summary>Types of host objects.</summary>
    public partial class HostObjAttributes : ElementType
    {
        public HostObjAttributes(Document document) : base(document) { }
    }

    /// <summary>A wall type.</summary>
    public partial class WallType : HostObjAttributes
    {
        public WallType(Document document) : base(document) { }

        /// <summary>The type's width in feet (settable for tests).</summary>
        public double Width { get; set; }

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Walls);
        }
    }

    /// <summary>A wall.</summary>
    public partial class Wall : HostObject
    {
        private double? _width;

        public Wall(Document document) : base(document) { }

        public WallType WallType
        {
            get => Document.GetElement(GetTypeId()) as WallType;
            set => TypeId = value?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>The wall's width in feet: the wall type's width unless set here (stand-in).</summary>
        public double Width
        {
            get => _width ?? WallType?.Width ?? 0.0;
            set => _width = value;
        }

        /// <summary>The exterior direction (settable for tests; real Revit computes it from the location line).</summary>
        public XYZ Orientation { get; set; } = XYZ.BasisY;

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Walls);
        }
    }

    /// <summary>A level.</summary>
    public partial class Level : Element
    {
        public Level(Document document) : base(document) { }

        /// <summary>Elevation in feet.</summary>
        public double Elevation { get; set; }

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Levels);
        }
    }

    /// <summary>A phase.</summary>
    public partial class Phase : Element
    {
        public Phase(Document document) : base(document) { }
    }

    /// <summary>A material.</summary>
    public partial class Material : Element
    {
        public Material(Document document) : base(document) { }

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Materials);
        }
    }

    /// <summary>A project or shared parameter of the document.</summary>
    public partial class ParameterElement : Element
    {
        public ParameterElement(Document document) : base(document) { }

        /// <summary>Stand-in: the definition behind the element (name from the element's Name when unset).</summary>
        internal Definition DefinitionCore { get; set; }

        public override string Name
        {
            get => base.Name;
            set
            {
                base.Name = value;
                if (DefinitionCore != null) DefinitionCore.Name = value;
            }
        }
    }

    /// <summary>A shared parameter of the document.</summary>
    public partial class SharedParameterElement : ParameterElement
    {
        public SharedParameterElement(Document document) : base(document) { }

        public static SharedParameterElement Create(Document document, ExternalDefinition definition)
        {
            var e = new SharedParameterElement(document) { Name = definition.Name };
            e.DefinitionCore = definition;
            return e;
        }
    }

    /// <summary>A graphics (line/object) style.</summary>
    public partial class GraphicsStyle : Element
    {
        public GraphicsStyle(Document document) : base(document) { }

        public Category GraphicsStyleCategory { get; set; }
    }

    /// <summary>A curve element (model or detail line).</summary>
    public partial class CurveElement : Element
    {
        private Curve _curve;

        public CurveElement(Document document) : base(document) { }

        public Curve GeometryCurve
        {
            get => _curve;
            set
            {
                _curve = value;
                Location = value != null ? new LocationCurve(value) : null;
            }
        }

        /// <summary>The line style (a GraphicsStyle).</summary>
        public Element LineStyle { get; set; }

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Lines);
        }
    }

    /// <summary>A detail line (view-specific).</summary>
    public partial class DetailCurve : CurveElement
    {
        public DetailCurve(Document document) : base(document) { }
    }

    /// <summary>A detail line.</summary>
    public partial class DetailLine : DetailCurve
    {
        public DetailLine(Document document) : base(document) { }
    }

    /// <summary>Base of rooms, spaces and areas.</summary>
    public partial class SpatialElement : Element
    {
        public SpatialElement(Document document) : base(document) { }

        /// <summary>The number (stand-in: also the ROOM_NUMBER parameter's value when the element has one).</summary>
        public string Number
        {
            get => get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString() ?? _number;
            set
            {
                _number = value ?? "";
                var p = get_Parameter(BuiltInParameter.ROOM_NUMBER);
                if (p != null) p.Assign(_number);
            }
        }
        private string _number = "";
    }

    /// <summary>An instance of a linked Revit model.</summary>
    public partial class RevitLinkInstance : Instance
    {
        public RevitLinkInstance(Document document) : base(document) { }

        /// <summary>Stand-in: the loaded linked document (null when unloaded).</summary>
        public Document LinkDocument { get; set; }

        public Document GetLinkDocument() => LinkDocument;

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_RvtLinks);
        }
    }

    /// <summary>Kind of path stored for an external reference.</summary>
    public enum PathType
    {
        Absolute = 1,
    }

    /// <summary>Base of link types (stand-in: holds the link's path).</summary>
    public partial class LinkTypeBase : ElementType
    {
        public LinkTypeBase(Document document) : base(document) { }

        /// <summary>Stand-in: user-visible path of the linked file.</summary>
        public string LinkPath { get; set; } = "";
        /// <summary>Stand-in: how the path is stored.</summary>
        public PathType LinkPathType { get; set; } = PathType.Absolute;
        /// <summary>Stand-in: whether the link is loaded.</summary>
        public bool IsLoadedCore { get; set; } = true;
    }

    /// <summary>Type of a Revit link.</summary>
    public partial class RevitLinkType : LinkTypeBase
    {
        public RevitLinkType(Document document) : base(document) { }

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_RvtLinks);
        }
    }

    /// <summary>Type of a linked or imported CAD file.</summary>
    public partial class CADLinkType : LinkTypeBase
    {
        public CADLinkType(Document document) : base(document) { }
    }

    /// <summary>Base of text elements.</summary>
    public partial class TextElement : Element
    {
        public TextElement(Document document) : base(document) { }

        public string Text { get; set; } = "";
        public XYZ Coord { get; set; } = XYZ.Zero;
    }

    /// <summary>Base of text types.</summary>
    public partial class TextElementType : ElementType
    {
        public TextElementType(Document document) : base(document) { }
    }

    /// <summary>A text note type.</summary>
    public partial class TextNoteType : TextElementType
    {
        public TextNoteType(Document document) : base(document) { }

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_TextNotes);
        }
    }

    /// <summary>A text note in a view.</summary>
    public partial class TextNote : TextElement
    {
        public TextNote(Document document) : base(document) { }

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            if (!(document.GetElement(viewId) is View))
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view.");
            if (!(document.GetElement(typeId) is TextNoteType))
                throw new Autodesk.Revit.Exceptions.ArgumentException("typeId is not a TextNoteType.");
            return new TextNote(document) { OwnerViewId = viewId, Coord = position, Text = text ?? "", TypeId = typeId };
        }

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_TextNotes);
        }
    }

    /// <summary>The project's starting view setting.</summary>
    public partial class StartingViewSettings : Element
    {
        public StartingViewSettings(Document document) : base(document) { }

        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;

        public static StartingViewSettings GetStartingViewSettings(Document doc) =>
            doc.ElementsInOrder.OfType<StartingViewSettings>().FirstOrDefault() ?? new StartingViewSettings(doc);
    }

    /// <summary>Base of filter elements.</summary>
    public partial class FilterElement : Element
    {
        public FilterElement(Document document) : base(document) { }
    }

    /// <summary>A view filter by categories and an element filter.</summary>
    public partial class ParameterFilterElement : FilterElement
    {
        private List<ElementId> _categories = new List<ElementId>();
        private ElementFilter _elementFilter;

        public ParameterFilterElement(Document document) : base(document) { }

        public ICollection<ElementId> GetCategories() => _categories.ToList();

        public void SetCategories(ICollection<ElementId> categories)
        {
            if (categories == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(categories));
            _categories = categories.ToList();
        }

        public bool SetElementFilter(ElementFilter elementFilter)
        {
            _elementFilter = elementFilter;
            return true;
        }

        public ElementFilter GetElementFilter() => _elementFilter;
    }
}
