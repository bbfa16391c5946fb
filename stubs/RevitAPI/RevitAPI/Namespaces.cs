// Stand-in for Autodesk Revit's API (RevitAPI.dll): Autodesk.Revit.DB.Architecture (Room), .Mechanical (Space),
// .Structure (StructuralType), Autodesk.Revit.Attributes and Autodesk.Revit.Exceptions.
// This is not Revit; it is a plain in-memory stand-in with the real Revit 2024/2025 signatures.
using System;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A room. Stand-in: its extent is its BoundingBox (min/max XYZ, set by tests); GetRoomAtPoint and
    /// IsPointInRoom answer from it, faces (the room's base included) counting as inside.</summary>
    public partial class Room : SpatialElement
    {
        public Room(Document document) : base(document) { }

        /// <summary>Stand-in: a room with a number, a name and a box.</summary>
        public Room(Document document, string number, string name, XYZ min, XYZ max) : base(document)
        {
            Number = number;
            Name = name;
            BoundingBox = new BoundingBoxXYZ(min, max);
        }

        public bool IsPointInRoom(XYZ point) => BoundingBox != null && point != null && BoundingBox.Contains(point);

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Rooms);
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    /// <summary>An MEP space (the add-in only imports the namespace).</summary>
    public partial class Space : SpatialElement
    {
        public Space(Document document) : base(document) { }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Structural usage of a new family instance (real Revit values).</summary>
    public enum StructuralType
    {
        NonStructural = 0,
    }
}

namespace Autodesk.Revit.Attributes
{
    /// <summary>Transaction mode of an external command.</summary>
    public enum TransactionMode
    {
        Manual = 1,
    }

    /// <summary>Regeneration option of an external command.</summary>
    public enum RegenerationOption
    {
        Manual = 1,
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public partial class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public partial class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Base of Revit API exceptions.</summary>
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class FileArgumentAlreadyExistsException : ArgumentException
    {
        public FileArgumentAlreadyExistsException(string message) : base(message) { }
    }

    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException(string message) : base(message) { }
    }

    public class ArgumentOutOfRangeException : ArgumentException
    {
        public ArgumentOutOfRangeException(string message) : base(message) { }
    }

    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    /// <summary>The user cancelled the operation (e.g. Esc during PickObject).</summary>
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }

    public class IOException : ApplicationException
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class CorruptModelException : ApplicationException
    {
        public CorruptModelException(string message) : base(message) { }
    }

    public class CentralModelException : ApplicationException
    {
        public CentralModelException(string message) : base(message) { }
    }
}
