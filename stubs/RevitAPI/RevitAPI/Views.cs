// Stand-in for Autodesk Revit's API (RevitAPI.dll): views, sheets, viewports, view family types, browser organization,
// saved sets of sheets and views (ViewSheetSet, ViewSet).
// This is not Revit: a plain in-memory stand-in with the real Revit 2024/2025 signatures.
// Stand-in additions (not in Revit), for tests that build a model: settable View.ViewType, IsTemplate, Outline;
// ViewSheet.IsPlaceholder; ViewSchedule.IsInternalKeynoteSchedule/IsTitleblockRevisionSchedule;
// ViewFamilyType.ViewFamily; BrowserOrganization.FolderParameterNames, MakeCurrentForSheets; ViewSheetSet.ViewIds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Real Revit numeric values.</summary>
    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        Schedule = 5,
        DrawingSheet = 6,
        ProjectBrowser = 7,
        Report = 8,
        DraftingView = 10,
        Legend = 11,
        SystemBrowser = 12,
        EngineeringPlan = 115,
        AreaPlan = 116,
        Section = 117,
        Detail = 118,
        ColumnSchedule = 122,
        PanelSchedule = 123,
        Walkthrough = 124,
        Rendering = 125,
        Internal = 214,
    }

    public enum ViewFamily
    {
        Invalid = 101,
        ThreeDimensional = 102,
        Drafting = 115,
    }

    public enum ViewDuplicateOption { Duplicate = 0, AsDependent = 1, WithDetailing = 2 }

    public enum ViewDetailLevel { Coarse = 1, Medium = 2, Fine = 3 }

    public enum DisplayStyle
    {
        HLR = 2,
        Shading = 3,
    }

    public partial class View : Element
    {
        private readonly HashSet<ElementId> _hiddenCategories = new HashSet<ElementId>();

        public View(Document document) : base(document) { }

        /// <summary>Settable in the stand-in (Revit sets it when the view is created).</summary>
        public ViewType ViewType { get; set; } = ViewType.FloorPlan;
        public bool IsTemplate { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.HLR;
        public int Scale { get; set; } = 100;
        public BoundingBoxUV Outline { get; set; }
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;

        /// <summary>View names are unique among views of one type (sheets excepted); Revit refuses a name in use.</summary>
        public override string Name
        {
            get => base.Name;
            set
            {
                if (!(this is ViewSheet) && value != null && Document != null &&
                    Document.ElementsInOrder.OfType<View>().Any(v => !ReferenceEquals(v, this) && !(v is ViewSheet) &&
                                                                     v.ViewType == ViewType && v.Name == value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + value + "\" is already in use.");
                base.Name = value;
            }
        }

        /// <summary>
        /// Any valid id passes in a view that is not a schedule, even one that names no category,
        /// whereas Revit also checks whether the category itself can be hidden.
        /// </summary>
        public bool CanCategoryBeHidden(ElementId elementId) =>
            elementId != null && elementId != ElementId.InvalidElementId && !IsSchedule;

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (!CanCategoryBeHidden(categoryId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The category cannot be hidden in this view.");
            if (hide) _hiddenCategories.Add(categoryId); else _hiddenCategories.Remove(categoryId);
        }

        internal ElementId PrimaryViewId { get; set; }

        private bool IsSchedule => ViewType == ViewType.Schedule || ViewType == ViewType.ColumnSchedule || ViewType == ViewType.PanelSchedule;

        /// <summary>What Revit allows: sheets, browsers and templates are not duplicated here; schedules and
        /// legends/drafting/3D views have no dependent views; schedules have no detailing to copy.</summary>
        public bool CanViewBeDuplicated(ViewDuplicateOption duplicateOption)
        {
            if (IsTemplate) return false;
            switch (ViewType)
            {
                case ViewType.DrawingSheet:
                case ViewType.ProjectBrowser:
                case ViewType.SystemBrowser:
                case ViewType.Internal:
                case ViewType.Undefined:
                case ViewType.Report:
                    return false;
            }
            if (duplicateOption == ViewDuplicateOption.Duplicate) return true;
            if (IsSchedule) return false;
            if (duplicateOption == ViewDuplicateOption.WithDetailing) return true;
            // AsDependent: plan-like views only, and not a dependent view itself.
            if (PrimaryViewId != null && PrimaryViewId != ElementId.InvalidElementId) return false;
            switch (ViewType)
            {
                case ViewType.FloorPlan:
                case ViewType.CeilingPlan:
                case ViewType.EngineeringPlan:
                case ViewType.AreaPlan:
                case ViewType.Elevation:
                case ViewType.Section:
                case ViewType.Detail:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Makes a copy of the view named "&lt;name&gt; Copy N" (dependent: "&lt;name&gt; - Dependent N").
        /// The copy gets the view's settings and parameters (a schedule also its definition); WithDetailing also copies
        /// the view's own (detail) elements: class, name, category, type, location, box and parameters.</summary>
        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            if (!CanViewBeDuplicated(duplicateOption))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The view cannot be duplicated with option " + duplicateOption + ".");
            var copy = (View)Activator.CreateInstance(GetType(), Document);
            copy.ViewType = ViewType;
            copy.DetailLevel = DetailLevel;
            copy.DisplayStyle = DisplayStyle;
            copy.Scale = Scale;
            copy.Outline = Outline;
            copy.Category = Category;
            copy.LevelId = LevelId;
            copy.TypeId = TypeId;
            copy.ViewTemplateId = ViewTemplateId;
            foreach (var c in _hiddenCategories) copy._hiddenCategories.Add(c);
            if (duplicateOption == ViewDuplicateOption.AsDependent) copy.PrimaryViewId = Id;
            CopyParametersTo(this, copy);
            CopyContentTo(copy, duplicateOption);
            if (duplicateOption == ViewDuplicateOption.WithDetailing)
            {
                foreach (var owned in Document.ElementsInOrder.Where(e => e.OwnerViewId == Id && !(e is Viewport) && !(e is ScheduleSheetInstance)).ToList())
                {
                    var detail = (Element)Activator.CreateInstance(owned.GetType(), Document);
                    detail.Name = owned.Name;
                    detail.Category = owned.Category;
                    detail.TypeId = owned.TypeId;
                    detail.LevelId = owned.LevelId;
                    detail.Location = owned.Location;
                    detail.BoundingBox = owned.BoundingBox;
                    detail.OwnerViewId = copy.Id;
                    CopyParametersTo(owned, detail);
                }
            }

            string stem = duplicateOption == ViewDuplicateOption.AsDependent ? Name + " - Dependent " : Name + " Copy ";
            int n = 1;
            while (Document.ElementsInOrder.OfType<View>().Any(v => v.ViewType == ViewType && v.Name == stem + n)) n++;
            copy.Name = stem + n;
            return copy.Id;
        }

        private static void CopyParametersTo(Element source, Element target)
        {
            foreach (var p in source.ParameterList)
            {
                if (target.ParameterList.Any(t => t.Definition?.Name == p.Definition?.Name)) continue;
                var copy = new Parameter(target, p.Definition, p.StorageType, p.IsReadOnly) { ParameterElementId = p.ParameterElementId };
                if (p.HasValue) copy.Assign(p.RawValue);
                target.ParameterList.Add(copy);
            }
        }

        /// <summary>Stand-in: lets a view kind copy what it holds (a schedule its definition).</summary>
        protected virtual void CopyContentTo(View copy, ViewDuplicateOption duplicateOption) { }

        /// <summary>Dependent views go with their primary view.</summary>
        protected internal override bool DependsOn(ICollection<ElementId> deletedIds) =>
            base.DependsOn(deletedIds) || (PrimaryViewId != null && deletedIds.Contains(PrimaryViewId));
    }

    public partial class ViewSheet : View
    {
        private string _sheetNumber = "";

        public ViewSheet(Document document) : base(document)
        {
            ViewType = ViewType.DrawingSheet;
        }

        public bool IsPlaceholder { get; set; }

        /// <summary>Sheet numbers are unique in a document; Revit refuses a number in use.</summary>
        public string SheetNumber
        {
            get => _sheetNumber;
            set
            {
                if (string.IsNullOrEmpty(value)) throw new Autodesk.Revit.Exceptions.ArgumentException("The sheet number is empty.");
                if (Document.ElementsInOrder.OfType<ViewSheet>().Any(s => !ReferenceEquals(s, this) && s.SheetNumber == value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Sheet number \"" + value + "\" is already in use.");
                _sheetNumber = value;
            }
        }

        /// <summary>The views placed on the sheet by viewports.</summary>
        public ISet<ElementId> GetAllPlacedViews() =>
            new HashSet<ElementId>(Document.ElementsInOrder.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId));
    }

    /// <summary>A saved set of sheets and views (print and publish sets).</summary>
    public partial class ViewSheetSet : Element
    {
        public ViewSheetSet(Document document) : base(document) { }

        /// <summary>Stand-in: the ids of the set's views, space-separated (what the model file keeps).</summary>
        public string ViewIds { get; set; } = "";

        public ViewSet Views
        {
            get
            {
                var set = new ViewSet();
                foreach (var id in ViewIds.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    if (Document.GetElement(new ElementId(long.Parse(id))) is View view) set.Insert(view);
                return set;
            }
            set => ViewIds = string.Join(" ", value.Cast<View>().Select(v => v.Id.Value));
        }
    }

    /// <summary>A set of views.</summary>
    public partial class ViewSet : APIObject, System.Collections.IEnumerable
    {
        private readonly List<View> _items = new List<View>();

        public bool Insert(View item)
        {
            if (item == null || _items.Contains(item)) return false;
            _items.Add(item);
            return true;
        }

        public System.Collections.IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public partial class ViewDrafting : View
    {
        public ViewDrafting(Document document) : base(document)
        {
            ViewType = ViewType.DraftingView;
        }

        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId)
        {
            RequireFamily(document, viewFamilyTypeId, ViewFamily.Drafting);
            var view = new ViewDrafting(document) { TypeId = viewFamilyTypeId };
            view.Name = NextName(document, ViewType.DraftingView, "Drafting View ");
            return view;
        }

        internal static void RequireFamily(Document document, ElementId viewFamilyTypeId, ViewFamily family)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType vft) || vft.ViewFamily != family)
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewFamilyTypeId is not a " + family + " view family type.");
        }

        internal static string NextName(Document document, ViewType type, string stem)
        {
            int n = 1;
            while (document.ElementsInOrder.OfType<View>().Any(v => v.ViewType == type && v.Name == stem + n)) n++;
            return stem + n;
        }
    }

    public partial class View3D : View
    {
        public View3D(Document document) : base(document)
        {
            ViewType = ViewType.ThreeD;
        }

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            ViewDrafting.RequireFamily(document, viewFamilyTypeId, ViewFamily.ThreeDimensional);
            var view = new View3D(document) { TypeId = viewFamilyTypeId };
            view.Name = ViewDrafting.NextName(document, ViewType.ThreeD, "3D View ");
            return view;
        }
    }

    public partial class ViewFamilyType : ElementType
    {
        public ViewFamilyType(Document document) : base(document) { }

        /// <summary>Settable in the stand-in (fixed in Revit).</summary>
        public ViewFamily ViewFamily { get; set; } = ViewFamily.Invalid;
    }

    /// <summary>A view placed on a sheet.</summary>
    public partial class Viewport : Element
    {
        public Viewport(Document document) : base(document) { }

        public ElementId ViewId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId SheetId => OwnerViewId;
        private XYZ _center;

        public XYZ GetBoxCenter() => _center;

        /// <summary>As in Revit: the sheet must be a sheet, the view a placeable view (not a sheet, schedule or template)
        /// that is not yet on a sheet (legends may be on many).</summary>
        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId)
        {
            if (!(document.GetElement(viewSheetId) is ViewSheet)) return false;
            if (!(document.GetElement(viewId) is View view)) return false;
            if (view is ViewSheet || view is ViewSchedule || view.IsTemplate) return false;
            if (view.ViewType == ViewType.ProjectBrowser || view.ViewType == ViewType.SystemBrowser || view.ViewType == ViewType.Internal)
                return false;
            if (view.ViewType == ViewType.Legend) return true;
            return !document.ElementsInOrder.OfType<Viewport>().Any(vp => vp.ViewId == viewId);
        }

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!CanAddViewToSheet(document, viewSheetId, viewId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The view cannot be added to the sheet.");
            var viewport = new Viewport(document) { ViewId = viewId, OwnerViewId = viewSheetId };
            viewport._center = point;
            return viewport;
        }

        /// <summary>A viewport goes with its sheet and with its view.</summary>
        protected internal override bool DependsOn(ICollection<ElementId> deletedIds) =>
            base.DependsOn(deletedIds) || (ViewId != null && deletedIds.Contains(ViewId));
    }

    /// <summary>A schedule placed on a sheet.</summary>
    public partial class ScheduleSheetInstance : Element
    {
        public ScheduleSheetInstance(Document document) : base(document) { }

        public ElementId ScheduleId { get; internal set; } = ElementId.InvalidElementId;
        public XYZ Point { get; set; }

        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
        {
            if (!(document.GetElement(viewSheetId) is ViewSheet))
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewSheetId is not a sheet.");
            if (!(document.GetElement(scheduleId) is ViewSchedule schedule) || schedule.IsTemplate)
                throw new Autodesk.Revit.Exceptions.ArgumentException("scheduleId is not a schedule.");
            var instance = new ScheduleSheetInstance(document) { ScheduleId = scheduleId, OwnerViewId = viewSheetId, Point = origin };
            instance.Name = schedule.Name;
            return instance;
        }

        protected internal override bool DependsOn(ICollection<ElementId> deletedIds) =>
            base.DependsOn(deletedIds) || (ScheduleId != null && deletedIds.Contains(ScheduleId));
    }

    /// <summary>One folder level of the project browser for an element.</summary>
    public partial class FolderItemInfo
    {
        public FolderItemInfo(ElementId elementId, string name)
        {
            ElementId = elementId;
            Name = name;
        }

        /// <summary>The parameter that groups this folder level.</summary>
        public ElementId ElementId { get; }
        public string Name { get; }
    }

    /// <summary>How the project browser groups views or sheets into folders: one folder level per parameter,
    /// named by the element's value of it ("???" when it has none), as Revit does.</summary>
    public partial class BrowserOrganization : Element
    {
        public BrowserOrganization(Document document) : base(document) { }

        /// <summary>Stand-in helper: the parameters (by name) that make the folder levels, outermost first.</summary>
        public List<string> FolderParameterNames { get; } = new List<string>();

        public IList<FolderItemInfo> GetFolderItems(ElementId elementId)
        {
            var element = Document.GetElement(elementId);
            var result = new List<FolderItemInfo>();
            if (element == null) return result;
            foreach (var name in FolderParameterNames)
            {
                var p = element.LookupParameter(name);
                string value = p == null ? null : (p.StorageType == StorageType.String ? p.AsString() : p.AsValueString());
                result.Add(new FolderItemInfo(p?.Id ?? ElementId.InvalidElementId, string.IsNullOrEmpty(value) ? "???" : value));
            }
            return result;
        }

        /// <summary>Stand-in helper: make this the organization of the sheets (Revit: chosen in the browser's settings).</summary>
        public void MakeCurrentForSheets() => Document.CurrentSheetsOrganizationId = Id;

        /// <summary>
        /// Gives null when the stored id names no BrowserOrganization, whereas a Revit project
        /// always has a current one.
        /// </summary>
        public static BrowserOrganization GetCurrentBrowserOrganizationForSheets(Document document) =>
            document.GetElement(document.CurrentSheetsOrganizationId) as BrowserOrganization;

        public static BrowserOrganization GetCurrentBrowserOrganizationForViews(Document document) =>
            document.GetElement(document.CurrentViewsOrganizationId) as BrowserOrganization;
    }
}
