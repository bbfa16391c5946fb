// Stand-in for Autodesk Revit's API (RevitAPI.dll): Parameter, Definition, ParameterSet, StorageType. This is not Revit;
// it is a plain in-memory stand-in with the real Revit 2024/2025 signatures, so that the add-in's code can build and run
// in tests. A parameter holds its value in memory; Element.AddParameter (stand-in helper) creates one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    /// <summary>How a parameter stores its value (real Revit values).</summary>
    public enum StorageType
    {
        Integer = 1,
        Double = 2,
        String = 3,
        ElementId = 4,
    }

    /// <summary>A parameter of an element, holding its value in memory.</summary>
    public partial class Parameter : IDisposable
    {
        private object _value;

        /// <summary>Stand-in constructor: use Element.AddParameter to add a parameter to an element.</summary>
        internal Parameter(Element element, Definition definition, StorageType storageType, bool isReadOnly)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
            IsReadOnly = isReadOnly;
        }

        public Element Element { get; internal set; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }

        /// <summary>Read-only parameters refuse Set (it returns false). Settable here for tests (real: get only).</summary>
        public bool IsReadOnly { get; set; }

        /// <summary>True once a value has been set (by Set or by the stand-in helper AddParameter with a value).</summary>
        public bool HasValue { get; private set; }

        public bool IsShared => Definition is ExternalDefinition;

        /// <summary>Built-in parameters: the id of the BuiltInParameter; others: the id of their ParameterElement, if any.</summary>
        public ElementId Id
        {
            get
            {
                if (Definition is InternalDefinition idef && idef.BuiltInParameter != BuiltInParameter.INVALID)
                    return new ElementId(idef.BuiltInParameter);
                return ParameterElementId ?? ElementId.InvalidElementId;
            }
        }

        /// <summary>Stand-in: id of the ParameterElement behind a project/shared parameter (set when bound).</summary>
        internal ElementId ParameterElementId { get; set; }

        /// <summary>Stand-in: the parameter was added by a parameter binding (BindingMap).</summary>
        internal bool FromBinding { get; set; }

        public bool Set(string value)
        {
            if (IsReadOnly || StorageType != StorageType.String) return false;
            Assign(value);
            return true;
        }

        public bool Set(double value)
        {
            if (IsReadOnly || StorageType != StorageType.Double) return false;
            Assign(value);
            return true;
        }

        public string AsString() => StorageType == StorageType.String && HasValue ? (string)_value : null;

        public double AsDouble() => StorageType == StorageType.Double && HasValue ? (double)_value : 0.0;

        public ElementId AsElementId() =>
            StorageType == StorageType.ElementId && HasValue && _value != null ? (ElementId)_value : ElementId.InvalidElementId;

        /// <summary>
        /// The value as text. Stand-in: Revit formats with the project's units; here a double is its plain
        /// ToString() in the current culture (internal units, no unit symbol), an integer its ToString(), a string itself,
        /// an element id the referenced element's name (or the id's number). No value: null.
        /// </summary>
        public string AsValueString()
        {
            if (!HasValue) return null;
            switch (StorageType)
            {
                case StorageType.String: return (string)_value;
                case StorageType.Double: return ((double)_value).ToString(CultureInfo.CurrentCulture);
                case StorageType.Integer: return ((int)_value).ToString(CultureInfo.CurrentCulture);
                case StorageType.ElementId:
                    var id = (ElementId)_value;
                    if (id == null) return null;
                    var el = Element?.Document?.GetElement(id);
                    return el != null ? el.Name : id.ToString();
                default: return null;
            }
        }

        /// <summary>Removes the value (stand-in helper; real parameters have ClearValue only for some kinds).</summary>
        public void ClearValue()
        {
            _value = null;
            HasValue = false;
        }

        /// <summary>Stand-in: the stored value (string, double, int or ElementId), or null.</summary>
        internal object RawValue => _value;

        /// <summary>Stand-in: sets a value of the storage type without the read-only check (test helper path).</summary>
        internal void Assign(object value)
        {
            if (value == null && StorageType == StorageType.String) { _value = null; HasValue = true; return; }
            if (value == null) { ClearValue(); return; }
            switch (StorageType)
            {
                case StorageType.String: _value = Convert.ToString(value, CultureInfo.InvariantCulture); break;
                case StorageType.Double: _value = Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
                case StorageType.Integer: _value = value is bool b ? (b ? 1 : 0) : Convert.ToInt32(value, CultureInfo.InvariantCulture); break;
                case StorageType.ElementId:
                    _value = value is ElementId eid ? eid : new ElementId(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    break;
                default: _value = value; break;
            }
            HasValue = true;
        }

        public void Dispose() { }

        public override string ToString() => Definition?.Name ?? base.ToString();
    }

    /// <summary>Definition of a parameter: its name and data type.</summary>
    public abstract partial class Definition
    {
        protected Definition(string name, ForgeTypeId dataType)
        {
            Name = name;
            DataType = dataType ?? new ForgeTypeId();
        }

        public string Name { get; internal set; }

        /// <summary>Stand-in storage for GetDataType().</summary>
        internal ForgeTypeId DataType { get; set; }

        public ForgeTypeId GetDataType() => DataType;

        public override string ToString() => Name;
    }

    /// <summary>Definition of a built-in or project parameter.</summary>
    public partial class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId dataType, BuiltInParameter builtInParameter)
            : base(name, dataType)
        {
            BuiltInParameter = builtInParameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>Definition of a shared parameter, from a shared-parameter file.</summary>
    public partial class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId dataType, Guid guid, DefinitionGroup ownerGroup)
            : base(name, dataType)
        {
            GUID = guid;
            OwnerGroup = ownerGroup;
        }

        public Guid GUID { get; }
        public DefinitionGroup OwnerGroup { get; internal set; }
        public string Description { get; internal set; } = "";
        public bool Visible { get; internal set; } = true;
        public bool UserModifiable { get; internal set; } = true;
    }

    /// <summary>A set of parameters (as returned by Element.Parameters).</summary>
    public partial class ParameterSet : APIObject, IEnumerable
    {
        private readonly List<Parameter> _items = new List<Parameter>();

        internal ParameterSet(IEnumerable<Parameter> items) { _items.AddRange(items); }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>Base of Revit's API objects.</summary>
    public partial class APIObject : IDisposable
    {
        public void Dispose() { }
    }
}
