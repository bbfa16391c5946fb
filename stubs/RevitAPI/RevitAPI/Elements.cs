// Stand-in for Autodesk Revit's API (RevitAPI.dll): element classes (ElementType, Family, FamilySymbol, FamilyInstance,
// Wall, WallType, HostObject, Level, Phase, Material, ParameterElement, SharedParameterElement, GraphicsStyle,
// CurveElement, DetailCurve, ModelCurve, SpatialElement, RevitLinkInstance, RevitLinkType, CADLinkType, ImportInstance,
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

        public bool CanBeDeleted => true;
        public bool CanBeCopied => true;
        public bool CanBeRenamed => true;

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
        public bool IsInPlace { get; set; }
        public bool IsOwnerFamily => false;
        public Category FamilyCategory { get; set; }
        public ElementId FamilyCategoryId => FamilyCategory?.Id ?? ElementId.InvalidElementId;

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

        public ISet<ElementId> GetFamilyTypeParameterValues(ElementId parameterId) => new HashSet<ElementId>();

        protected internal override bool DependsOn(ICollection<ElementId> deletedIds) =>
            base.DependsOn(deletedIds) || (FamilyId != ElementId.InvalidElementId && deletedIds.Contains(FamilyId));
    }

    /// <summary>Base class of instances (family instances, walls...).</summary>
    public partial class Instance : Element
    {
        public Instance(Document document) : base(document) { }

        public Transform GetTransform() =>
            Location is LocationPoint lp ? Transform.CreateTranslation(lp.Point) : Transform.Identity;

        public Transform GetTotalTransform() => GetTransform();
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

        public Element SuperComponent { get; set; }
        public XYZ HandOrientation { get; set; } = XYZ.BasisX;
        public XYZ FacingOrientation { get; set; } = XYZ.BasisY;
        public bool HandFlipped { get; set; }
        public bool FacingFlipped { get; set; }
        public bool Mirrored { get; set; }
        public Autodesk.Revit.DB.Structure.StructuralType StructuralType { get; set; }
        public Autodesk.Revit.DB.Architecture.Room Room { get; set; }
        public Autodesk.Revit.DB.Architecture.Room FromRoom { get; set; }
        public Autodesk.Revit.DB.Architecture.Room ToRoom { get; set; }

        protected internal override bool DependsOn(ICollection<ElementId> deletedIds) =>
            base.DependsOn(deletedIds) || (HostId != ElementId.InvalidElementId && deletedIds.Contains(HostId));
    }

    /// <summary>Elements that host others (walls, floors...).</summary>
    public partial class HostObject : Element
    {
        public HostObject(Document document) : base(document) { }

        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
            Document.ElementsInOrder.OfType<FamilyInstance>().Where(f => f.HostId == Id).Select(f => f.Id).ToList();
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
        public WallKind Kind { get; set; } = WallKind.Basic;

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Walls);
        }
    }

    /// <summary>Kind of wall.</summary>
    public enum WallKind
    {
        Unknown = -1,
        Basic = 0,
        Curtain = 1,
        Stacked = 2,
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
        public bool Flipped { get; set; }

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
        public double ProjectElevation => Elevation;

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Levels);
        }

        public static Level Create(Document document, double elevation) => new Level(document) { Elevation = elevation };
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

        public string MaterialClass { get; set; } = "";
        public string MaterialCategory { get; set; } = "";
        public int Transparency { get; set; }
        public int Shininess { get; set; }
        public int Smoothness { get; set; }

        public static ElementId Create(Document document, string name) => new Material(document) { Name = name }.Id;

        public Material Duplicate(string name) => new Material(Document) { Name = name };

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

        public Definition GetDefinition() =>
            DefinitionCore ?? (DefinitionCore = new InternalDefinition(Name, SpecTypeId.String.Text, BuiltInParameter.INVALID));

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

        public Guid GuidValue => (DefinitionCore as ExternalDefinition)?.GUID ?? Guid.Empty;

        public static SharedParameterElement Lookup(Document document, Guid guid) =>
            document.ElementsInOrder.OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == guid);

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

        /// <summary>Stand-in: creates the style of a category (named after it).</summary>
        public GraphicsStyle(Document document, Category category) : base(document)
        {
            GraphicsStyleCategory = category;
            Name = category?.Name ?? "";
        }

        public Category GraphicsStyleCategory { get; set; }
        public GraphicsStyleType GraphicsStyleType { get; set; } = GraphicsStyleType.Projection;
    }

    /// <summary>Kind of graphics style.</summary>
    public enum GraphicsStyleType
    {
        Projection = 0,
        Cut = 1,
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

        public ICollection<ElementId> GetLineStyleIds() =>
            Document.ElementsInOrder.OfType<GraphicsStyle>().Select(g => g.Id).ToList();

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

    /// <summary>A model line.</summary>
    public partial class ModelCurve : CurveElement
    {
        public ModelCurve(Document document) : base(document) { }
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

        /// <summary>Area in square feet (settable for tests).</summary>
        public double Area { get; set; }
        public double Perimeter { get; set; }
        public Level Level => Document.GetElement(LevelId) as Level;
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
        Relative = 0,
        Absolute = 1,
        Server = 2,
        Cloud = 3,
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

        public bool IsNestedLink => false;

        public static bool IsLoaded(Document document, ElementId typeId) =>
            (document.GetElement(typeId) as RevitLinkType)?.IsLoadedCore ?? false;

        public void Unload(ISaveSharedCoordinatesCallback callback) => IsLoadedCore = false;

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_RvtLinks);
        }
    }

    /// <summary>Callback asked when unloading a link whose coordinates changed.</summary>
    public interface ISaveSharedCoordinatesCallback
    {
        SaveModifiedLinksOptions GetSaveModifiedLinksOption(RevitLinkType link);
    }

    /// <summary>What to do with modified links.</summary>
    public enum SaveModifiedLinksOptions
    {
        SaveLinks = 0,
        DoNotSaveLinks = 1,
        Cancel = 2,
    }

    /// <summary>Type of a linked or imported CAD file.</summary>
    public partial class CADLinkType : LinkTypeBase
    {
        public CADLinkType(Document document) : base(document) { }

        public bool IsExternalFileReference() => !string.IsNullOrEmpty(LinkPath);
    }

    /// <summary>An instance of an imported/linked CAD file.</summary>
    public partial class ImportInstance : Instance
    {
        public ImportInstance(Document document) : base(document) { }
        public bool IsLinked { get; set; }
    }

    /// <summary>Base of text elements.</summary>
    public partial class TextElement : Element
    {
        public TextElement(Document document) : base(document) { }

        public string Text { get; set; } = "";
        public XYZ Coord { get; set; } = XYZ.Zero;
        public TextElementType Symbol => Document.GetElement(GetTypeId()) as TextElementType;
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

        public TextNoteType TextNoteType => Document.GetElement(GetTypeId()) as TextNoteType;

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

        public bool IsAcceptableStartingView(ElementId viewId) => Document.GetElement(viewId) is View;

        public static StartingViewSettings GetStartingViewSettings(Document doc) =>
            doc.ElementsInOrder.OfType<StartingViewSettings>().FirstOrDefault() ?? new StartingViewSettings(doc);
    }

    /// <summary>Base of filter elements.</summary>
    public partial class FilterElement : Element
    {
        public FilterElement(Document document) : base(document) { }

        public static bool IsNameUnique(Document document, string name) =>
            !document.ElementsInOrder.OfType<FilterElement>().Any(f => f.Name == name);
    }

    /// <summary>A view filter by categories and an element filter.</summary>
    public partial class ParameterFilterElement : FilterElement
    {
        private List<ElementId> _categories = new List<ElementId>();
        private ElementFilter _elementFilter;

        public ParameterFilterElement(Document document) : base(document) { }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories)
        {
            if (!IsNameUnique(document, name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var f = new ParameterFilterElement(document) { Name = name };
            f.SetCategories(categories);
            return f;
        }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
        {
            var f = Create(document, name, categories);
            f.SetElementFilter(elementFilter);
            return f;
        }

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

        public bool ClearRules()
        {
            _elementFilter = null;
            return true;
        }
    }
}
