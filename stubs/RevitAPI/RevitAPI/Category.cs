// Stand-in for Autodesk Revit's API (RevitAPI.dll): BuiltInCategory, Category, Categories, Settings, CategorySet,
// CategoryType. This is not Revit; it is a plain in-memory stand-in with the real Revit 2024/2025 signatures.
// BuiltInCategory members carry Revit's real numeric values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Built-in categories (real Revit values).</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_Lines = -2000051,
        OST_InvisibleLines = -2000064,
        OST_RoomSeparationLines = -2000066,
        OST_Furniture = -2000080,
        OST_IOSModelGroups = -2000095,
        OST_Columns = -2000100,
        OST_Stairs = -2000120,
        OST_StairsRailing = -2000126,
        OST_GenericAnnotation = -2000150,
        OST_GenericModel = -2000151,
        OST_Rooms = -2000160,
        OST_CurtainWallPanels = -2000170,
        OST_CurtainWallMullions = -2000171,
        OST_Grids = -2000220,
        OST_Levels = -2000240,
        OST_Dimensions = -2000260,
        OST_Views = -2000279,
        OST_TitleBlocks = -2000280,
        OST_TextNotes = -2000300,
        OST_Cameras = -2000500,
        OST_Viewports = -2000510,
        OST_ScheduleGraphics = -2000570,
        OST_Schedules = -2000573,
        OST_Materials = -2000700,
        OST_Casework = -2001000,
        OST_ElectricalEquipment = -2001040,
        OST_LightingFixtures = -2001120,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_StructuralFoundation = -2001300,
        OST_StructuralFraming = -2001320,
        OST_StructuralColumns = -2001330,
        OST_Topography = -2001340,
        OST_RvtLinks = -2001352,
        OST_DetailComponents = -2002000,
        OST_Sheets = -2003100,
        OST_ProjectInformation = -2003101,
        OST_Areas = -2003200,
        OST_Mass = -2003400,
        OST_MEPSpaces = -2003600,
    }

    /// <summary>Kind of a category (real Revit values).</summary>
    public enum CategoryType
    {
        Model = 1,
        Annotation = 2,
        Internal = 4,
    }

    /// <summary>A category of the document.</summary>
    public partial class Category : APIObject
    {
        internal Category(Document document, ElementId id, string name, CategoryType categoryType, bool allowsBoundParameters)
        {
            Document = document;
            Id = id;
            Name = name;
            CategoryType = categoryType;
            AllowsBoundParameters = allowsBoundParameters;
        }

        internal Document Document { get; }
        public ElementId Id { get; }
        public string Name { get; set; }
        public CategoryType CategoryType { get; }
        public bool AllowsBoundParameters { get; }
        public Category Parent { get; internal set; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();

        /// <summary>
        /// Searches only what Settings.Categories enumerates, and that leaves out subcategories, so
        /// the id of &lt;Invisible lines&gt; gives null here; Revit's GetCategory also finds a
        /// subcategory by its id.
        /// </summary>
        public static Category GetCategory(Document document, ElementId categoryId) =>
            document.Settings.Categories.Cast<Category>().FirstOrDefault(c => c.Id == categoryId);

        public override string ToString() => Name;
    }

    /// <summary>Subcategories of a category, by name.</summary>
    public partial class CategoryNameMap : APIObject, IEnumerable
    {
        internal readonly Dictionary<string, Category> Items = new Dictionary<string, Category>();
        /// <summary>
        /// Enumeration is the only public access here; Revit's CategoryNameMap also looks a
        /// subcategory up by name and reports its size and whether it contains a name.
        /// </summary>
        public IEnumerator GetEnumerator() => Items.Values.GetEnumerator();
    }

    /// <summary>Every category of a document (Settings.Categories).</summary>
    public partial class Categories : APIObject, IEnumerable
    {
        private readonly List<Category> _items = new List<Category>();

        internal Categories(Document document)
        {
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic == BuiltInCategory.INVALID) continue;
                Describe(bic, out var name, out var type, out var allows);
                _items.Add(new Category(document, new ElementId(bic), name, type, allows));
            }
            var lines = get_Item(BuiltInCategory.OST_Lines);
            var invisible = get_Item(BuiltInCategory.OST_InvisibleLines);
            invisible.Parent = lines;
            lines.SubCategories.Items[invisible.Name] = invisible;
        }

        public Category get_Item(BuiltInCategory categoryId) => _items.FirstOrDefault(c => c.Id.Value == (long)categoryId);

        public IEnumerator GetEnumerator() => _items.Where(c => c.Parent == null).ToList().GetEnumerator();

        private static void Describe(BuiltInCategory bic, out string name, out CategoryType type, out bool allowsBound)
        {
            type = CategoryType.Model;
            allowsBound = true;
            switch (bic)
            {
                case BuiltInCategory.OST_Walls: name = "Walls"; break;
                case BuiltInCategory.OST_Windows: name = "Windows"; break;
                case BuiltInCategory.OST_Doors: name = "Doors"; break;
                case BuiltInCategory.OST_Floors: name = "Floors"; break;
                case BuiltInCategory.OST_Roofs: name = "Roofs"; break;
                case BuiltInCategory.OST_Ceilings: name = "Ceilings"; break;
                case BuiltInCategory.OST_Lines: name = "Lines"; allowsBound = false; break;
                case BuiltInCategory.OST_InvisibleLines: name = "<Invisible lines>"; allowsBound = false; break;
                case BuiltInCategory.OST_RoomSeparationLines: name = "<Room Separation>"; allowsBound = false; break;
                case BuiltInCategory.OST_Furniture: name = "Furniture"; break;
                case BuiltInCategory.OST_IOSModelGroups: name = "Model Groups"; break;
                case BuiltInCategory.OST_Columns: name = "Columns"; break;
                case BuiltInCategory.OST_Stairs: name = "Stairs"; break;
                case BuiltInCategory.OST_StairsRailing: name = "Railings"; break;
                case BuiltInCategory.OST_GenericAnnotation: name = "Generic Annotations"; type = CategoryType.Annotation; break;
                case BuiltInCategory.OST_GenericModel: name = "Generic Models"; break;
                case BuiltInCategory.OST_Rooms: name = "Rooms"; break;
                case BuiltInCategory.OST_CurtainWallPanels: name = "Curtain Panels"; break;
                case BuiltInCategory.OST_CurtainWallMullions: name = "Curtain Wall Mullions"; break;
                case BuiltInCategory.OST_Grids: name = "Grids"; type = CategoryType.Annotation; break;
                case BuiltInCategory.OST_Levels: name = "Levels"; type = CategoryType.Annotation; break;
                case BuiltInCategory.OST_Dimensions: name = "Dimensions"; type = CategoryType.Annotation; allowsBound = false; break;
                case BuiltInCategory.OST_Views: name = "Views"; type = CategoryType.Annotation; break;
                case BuiltInCategory.OST_TitleBlocks: name = "Title Blocks"; type = CategoryType.Annotation; break;
                case BuiltInCategory.OST_TextNotes: name = "Text Notes"; type = CategoryType.Annotation; allowsBound = false; break;
                case BuiltInCategory.OST_Cameras: name = "Cameras"; type = CategoryType.Annotation; allowsBound = false; break;
                case BuiltInCategory.OST_Viewports: name = "Viewports"; type = CategoryType.Annotation; allowsBound = false; break;
                case BuiltInCategory.OST_ScheduleGraphics: name = "Schedule Graphics"; type = CategoryType.Annotation; allowsBound = false; break;
                case BuiltInCategory.OST_Schedules: name = "Schedules"; type = CategoryType.Annotation; allowsBound = false; break;
                case BuiltInCategory.OST_Materials: name = "Materials"; type = CategoryType.Internal; break;
                case BuiltInCategory.OST_Casework: name = "Casework"; break;
                case BuiltInCategory.OST_ElectricalEquipment: name = "Electrical Equipment"; break;
                case BuiltInCategory.OST_LightingFixtures: name = "Lighting Fixtures"; break;
                case BuiltInCategory.OST_MechanicalEquipment: name = "Mechanical Equipment"; break;
                case BuiltInCategory.OST_PlumbingFixtures: name = "Plumbing Fixtures"; break;
                case BuiltInCategory.OST_StructuralFoundation: name = "Structural Foundations"; break;
                case BuiltInCategory.OST_StructuralFraming: name = "Structural Framing"; break;
                case BuiltInCategory.OST_StructuralColumns: name = "Structural Columns"; break;
                case BuiltInCategory.OST_Topography: name = "Topography"; break;
                case BuiltInCategory.OST_RvtLinks: name = "RVT Links"; break;
                case BuiltInCategory.OST_DetailComponents: name = "Detail Items"; break;
                case BuiltInCategory.OST_Sheets: name = "Sheets"; type = CategoryType.Annotation; break;
                case BuiltInCategory.OST_ProjectInformation: name = "Project Information"; type = CategoryType.Internal; break;
                case BuiltInCategory.OST_Areas: name = "Areas"; break;
                case BuiltInCategory.OST_Mass: name = "Mass"; break;
                case BuiltInCategory.OST_MEPSpaces: name = "Spaces"; break;
                default: name = bic.ToString().Substring(4); break;
            }
        }
    }

    /// <summary>Document settings: its categories.</summary>
    public partial class Settings : APIObject
    {
        internal Settings(Document document)
        {
            Categories = new Categories(document);
        }

        public Categories Categories { get; }
    }

    /// <summary>A set of categories (used by parameter bindings).</summary>
    public partial class CategorySet : APIObject, IEnumerable
    {
        private readonly List<Category> _items = new List<Category>();

        public CategorySet() { }

        public bool Contains(Category item) => item != null && _items.Any(c => c.Id == item.Id);

        public bool Insert(Category item)
        {
            if (item == null || Contains(item)) return false;
            _items.Add(item);
            return true;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }
}
