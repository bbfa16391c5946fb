// Stand-in for Autodesk Revit's API (RevitAPI.dll): fill patterns (FillPatternElement, FillPattern, FillGrid).
// This is not Revit: a plain in-memory stand-in with the real Revit 2024/2025 signatures. As in Revit, getters hand
// out copies: changing a FillPattern or FillGrid obtained from an element does not change the element until it is
// set back (SetFillPattern / SetFillGrids). A pattern without grids is a solid fill.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FillPatternTarget { Drafting = 0, Model = 1 }

    public enum FillPatternHostOrientation { ToView = 0, ToHost = 1, AsText = 2 }

    /// <summary>One family of parallel lines of a pattern (angle in radians, lengths and origin in feet).</summary>
    public partial class FillGrid
    {
        private List<double> _segments = new List<double>();

        public FillGrid() { }

        public FillGrid(FillGrid other)
        {
            Angle = other.Angle;
            Offset = other.Offset;
            Shift = other.Shift;
            Origin = other.Origin;
            _segments = other._segments.ToList();
        }

        public double Angle { get; set; }
        public double Offset { get; set; }
        public double Shift { get; set; }
        public UV Origin { get; set; } = new UV();

        public IList<double> GetSegments() => _segments.ToList();

        public void SetSegments(IList<double> segments)
        {
            if (segments == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(segments));
            _segments = segments.ToList();
        }
    }

    public partial class FillPattern
    {
        private List<FillGrid> _grids = new List<FillGrid>();

        public FillPattern() { Name = ""; }

        public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation hostOrientation)
        {
            Name = name;
            Target = target;
            HostOrientation = hostOrientation;
        }

        public FillPattern(FillPattern other)
        {
            Name = other.Name;
            Target = other.Target;
            HostOrientation = other.HostOrientation;
            _grids = other._grids.Select(g => new FillGrid(g)).ToList();
        }

        public string Name { get; set; }
        public FillPatternTarget Target { get; set; }
        public FillPatternHostOrientation HostOrientation { get; set; }

        public bool IsSolidFill => _grids.Count == 0;
        public int GridCount => _grids.Count;

        public FillGrid GetFillGrid(int index) => new FillGrid(_grids[index]);

        public IList<FillGrid> GetFillGrids() => _grids.Select(g => new FillGrid(g)).ToList();

        public void SetFillGrids(IList<FillGrid> fillGrids)
        {
            if (fillGrids == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(fillGrids));
            _grids = fillGrids.Select(g => new FillGrid(g)).ToList();
        }
    }

    /// <summary>A fill pattern stored in a document.</summary>
    public partial class FillPatternElement : Element
    {
        private FillPattern _pattern = new FillPattern();

        public FillPatternElement(Document document) : base(document) { }

        /// <summary>The element's name is its pattern's name.</summary>
        public override string Name
        {
            get => _pattern.Name;
            set
            {
                _pattern.Name = value ?? "";
                base.Name = value;
            }
        }

        public FillPattern GetFillPattern() => new FillPattern(_pattern);

        public void SetFillPattern(FillPattern fillPattern)
        {
            if (fillPattern == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(fillPattern));
            _pattern = new FillPattern(fillPattern);
            base.Name = _pattern.Name;
        }

        /// <summary>As in Revit: a new element for the pattern; the name must be new for the pattern's target.</summary>
        public static FillPatternElement Create(Document document, FillPattern fillPattern)
        {
            if (document == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(document));
            if (fillPattern == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(fillPattern));
            if (string.IsNullOrWhiteSpace(fillPattern.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The fill pattern has no name.");
            if (GetFillPatternElementByName(document, fillPattern.Target, fillPattern.Name) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A " + fillPattern.Target + " fill pattern named \"" + fillPattern.Name + "\" already exists.");
            var element = new FillPatternElement(document);
            element.SetFillPattern(fillPattern);
            return element;
        }

        public static FillPatternElement GetFillPatternElementByName(Document document, FillPatternTarget target, string name) =>
            document.ElementsInOrder.OfType<FillPatternElement>()
                .FirstOrDefault(e => e._pattern.Target == target && e._pattern.Name == name);
    }
}
