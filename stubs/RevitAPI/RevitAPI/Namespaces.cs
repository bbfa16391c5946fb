// Stand-in for Autodesk Revit's API (RevitAPI.dll): Autodesk.Revit.DB.Architecture (Room), .Mechanical (Space),
// .Structure (StructuralType), Autodesk.Revit.DB.Area, Autodesk.Revit.Attributes and Autodesk.Revit.Exceptions.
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

        public double Volume { get; set; }
        public double UnboundedHeight { get; set; }
        public double BaseOffset { get; set; }
        public double LimitOffset { get; set; }
        public ElementId UpperLimitId => LevelId;

        public bool IsPointInRoom(XYZ point) => BoundingBox != null && point != null && BoundingBox.Contains(point);

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Rooms);
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    /// <summary>An MEP space (the add-in only imports the namespace). Extent from its BoundingBox, as rooms.</summary>
    public partial class Space : SpatialElement
    {
        public Space(Document document) : base(document) { }

        public bool IsPointInSpace(XYZ point) => BoundingBox != null && point != null && BoundingBox.Contains(point);

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_MEPSpaces);
        }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>An area (area plans).</summary>
    public partial class Area : SpatialElement
    {
        public Area(Document document) : base(document) { }

        protected internal override void OnCreated()
        {
            if (Category == null) SetCategory(BuiltInCategory.OST_Areas);
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Structural usage of a new family instance (real Revit values).</summary>
    public enum StructuralType
    {
        NonStructural = 0,
        Beam = 1,
        Brace = 2,
        Column = 3,
        Footing = 4,
        UnknownFraming = 5,
    }
}

namespace Autodesk.Revit.Attributes
{
    /// <summary>Transaction mode of an external command.</summary>
    public enum TransactionMode
    {
        Manual = 1,
        ReadOnly = 2,
    }

    /// <summary>Regeneration option of an external command.</summary>
    public enum RegenerationOption
    {
        Manual = 1,
    }

    /// <summary>Journaling mode of an external command.</summary>
    public enum JournalingMode
    {
        UsingCommandData = 0,
        NoCommandData = 1,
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

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public partial class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { Mode = mode; }
        public JournalingMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Base of Revit API exceptions.</summary>
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException() { }
        public ApplicationException(string message) : base(message) { }
        public ApplicationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException() { }
        public ArgumentException(string message) : base(message) { }
        public ArgumentException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class FileArgumentAlreadyExistsException : ArgumentException
    {
        public FileArgumentAlreadyExistsException() { }
        public FileArgumentAlreadyExistsException(string message) : base(message) { }
    }

    public class FileArgumentNotFoundException : ArgumentException
    {
        public FileArgumentNotFoundException() { }
        public FileArgumentNotFoundException(string message) : base(message) { }
    }

    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException() { }
        public ArgumentNullException(string message) : base(message) { }
    }

    public class ArgumentOutOfRangeException : ArgumentException
    {
        public ArgumentOutOfRangeException() { }
        public ArgumentOutOfRangeException(string message) : base(message) { }
    }

    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException() { }
        public ArgumentsInconsistentException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException() { }
        public InvalidOperationException(string message) : base(message) { }
        public InvalidOperationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class InvalidObjectException : InvalidOperationException
    {
        public InvalidObjectException() { }
        public InvalidObjectException(string message) : base(message) { }
    }

    public class ModificationForbiddenException : InvalidOperationException
    {
        public ModificationForbiddenException() { }
        public ModificationForbiddenException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : ModificationForbiddenException
    {
        public ModificationOutsideTransactionException() { }
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }

    /// <summary>The user cancelled the operation (e.g. Esc during PickObject).</summary>
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException() { }
        public OperationCanceledException(string message) : base(message) { }
    }

    public class IOException : ApplicationException
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileAccessException : IOException
    {
        public FileAccessException() { }
        public FileAccessException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }

    public class CorruptModelException : ApplicationException
    {
        public CorruptModelException() { }
        public CorruptModelException(string message) : base(message) { }
    }

    public class CentralModelException : ApplicationException
    {
        public CentralModelException() { }
        public CentralModelException(string message) : base(message) { }
    }
}
