// Stand-in for Autodesk Revit's API (RevitAPI.dll): Document (core part). This is not Revit; it is a plain in-memory
// stand-in with the real Revit 2024/2025 signatures, so that the add-in's code can build and run in tests.
// The document holds its elements by id. Export/Print/SaveAs/Close/PrintManager and ActiveView are in
// Document.Export.cs (another part of this partial class).
//
// Stand-in additions (not in Revit): public Document(string title) / Document(Application, string title);
// settable Title, PathName, IsWorkshared, IsFamilyDocument, IsLinked, CentralModelPath; ReadFromFile/WriteToFile
// (DocumentFile.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    /// <summary>A Revit project (or family) document held in memory.</summary>
    public partial class Document : IDisposable
    {
        private readonly Dictionary<ElementId, Element> _elements = new Dictionary<ElementId, Element>();
        private readonly List<Element> _order = new List<Element>();
        private long _nextId = 100000;
        private readonly string _episode = Guid.NewGuid().ToString();
        private string _title;

        /// <summary>Stand-in constructor: an empty project document in a new Application.</summary>
        public Document(string title = "Project") : this(null, title) { }

        /// <summary>Stand-in constructor: an empty project document, listed in the application's Documents.</summary>
        public Document(Application application, string title = "Project")
        {
            Application = application ?? new Application();
            _title = title ?? "Project";
            Settings = new Settings(this);
            ParameterBindings = new BindingMap(this);
            Create = new Autodesk.Revit.Creation.Document(this);
            Application.Documents.Insert(this);
        }

        public Application Application { get; }

        /// <summary>The title: the file name without extension once saved (settable for tests).</summary>
        public string Title
        {
            get => _title;
            set => _title = value;
        }

        /// <summary>Full path of the file; empty when never saved (settable for tests).</summary>
        public string PathName { get; set; } = "";

        public bool IsWorkshared { get; set; }
        public bool IsFamilyDocument { get; set; }
        public bool IsLinked { get; set; }
        public bool IsDetached { get; set; }
        public bool IsModified { get; set; }

        /// <summary>Stand-in: user-visible path of the central model of a workshared document (default: PathName).</summary>
        public string CentralModelPath { get; set; }

        public Settings Settings { get; }
        public BindingMap ParameterBindings { get; }
        public Autodesk.Revit.Creation.Document Create { get; }

        public Element GetElement(ElementId id)
        {
            if (id == null) return null;
            return _elements.TryGetValue(id, out var e) ? e : null;
        }

        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        /// <summary>Deletes the element and the elements that depend on it; returns every deleted id.</summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            if (elementId == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(elementId));
            if (!_elements.ContainsKey(elementId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
            return DeleteCore(new[] { elementId });
        }

        private ICollection<ElementId> DeleteCore(IEnumerable<ElementId> ids)
        {
            var deleted = new HashSet<ElementId>(ids);
            foreach (var e in DependentsOf(deleted)) deleted.Add(e.Id);
            var result = new List<ElementId>();
            foreach (var e in _order.ToList())
            {
                if (!deleted.Contains(e.Id)) continue;
                _elements.Remove(e.Id);
                _order.Remove(e);
                result.Add(e.Id);
            }
            IsModified = true;
            return result;
        }

        /// <summary>Stand-in: the elements that depend, directly or not, on the given ids (not including them).</summary>
        internal List<Element> DependentsOf(ICollection<ElementId> ids)
        {
            var set = new HashSet<ElementId>(ids);
            var found = new List<Element>();
            bool more = true;
            while (more)
            {
                more = false;
                foreach (var e in _order)
                {
                    if (set.Contains(e.Id)) continue;
                    if (e.DependsOn(set))
                    {
                        set.Add(e.Id);
                        found.Add(e);
                        more = true;
                    }
                }
            }
            return found;
        }

        public void Regenerate() { }

        public Autodesk.Revit.DB.Architecture.Room GetRoomAtPoint(XYZ point) => GetRoomAtPoint(point, null);

        /// <summary>The room whose box (BoundingBox, base included) holds the point; phase: rooms whose
        /// CreatedPhaseId is unset or equal to the phase's id.</summary>
        public Autodesk.Revit.DB.Architecture.Room GetRoomAtPoint(XYZ point, Phase phase)
        {
            if (point == null) return null;
            foreach (var room in _order.OfType<Autodesk.Revit.DB.Architecture.Room>())
            {
                if (phase != null && room.CreatedPhaseId != ElementId.InvalidElementId && room.CreatedPhaseId != phase.Id)
                    continue;
                if (room.IsPointInRoom(point)) return room;
            }
            return null;
        }

        /// <summary>The central model's path of a workshared document; null otherwise.</summary>
        public ModelPath GetWorksharingCentralModelPath()
        {
            if (!IsWorkshared) return null;
            if (IsDetached) return new FilePath("");
            var path = string.IsNullOrEmpty(CentralModelPath) ? PathName : CentralModelPath;
            return ModelPathUtils.ConvertUserVisiblePathToModelPath(path ?? "");
        }

        public void Dispose() { }

        public override string ToString() => Title;

        // ---------------- stand-in element table ----------------

        /// <summary>Stand-in: every element of the document, in creation order.</summary>
        internal IEnumerable<Element> ElementsInOrder => _order;

        internal bool ContainsElement(Element element) =>
            element.Id != null && _elements.TryGetValue(element.Id, out var e) && ReferenceEquals(e, element);

        internal void AddElement(Element element)
        {
            var id = new ElementId(_nextId++);
            element.Id = id;
            element.UniqueId = MakeUniqueId(id);
            _elements[id] = element;
            _order.Add(element);
            IsModified = true;
            element.OnCreated();
        }

        internal string MakeUniqueId(ElementId id) => _episode + "-" + id.Value.ToString("x8");

        /// <summary>Stand-in: puts an element back under its own id (used when restoring a snapshot).</summary>
        internal void RestoreElementTable(List<Element> order)
        {
            _elements.Clear();
            _order.Clear();
            foreach (var e in order)
            {
                _elements[e.Id] = e;
                _order.Add(e);
            }
        }
    }
}
