// Stand-in for Autodesk Revit's API (RevitAPI.dll): ElementId. This is not Revit; it is a plain in-memory
// stand-in with the real Revit 2024/2025 signatures, so that the add-in's code can build and run in tests.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>Identifier of an element (value semantics, as in Revit).</summary>
    public partial class ElementId : IComparable<ElementId>, IEquatable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory builtInCategory) { Value = (long)builtInCategory; }
        public ElementId(BuiltInParameter builtInParameter) { Value = (long)builtInParameter; }

        public long Value { get; }

        public int IntegerValue => unchecked((int)Value);

        public static ElementId InvalidElementId => new ElementId(-1L);

        public int CompareTo(ElementId other) => other is null ? 1 : Value.CompareTo(other.Value);
        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public static bool operator ==(ElementId first, ElementId second)
        {
            if (first is null) return second is null;
            return first.Equals(second);
        }
        public static bool operator !=(ElementId first, ElementId second) => !(first == second);
    }
}
