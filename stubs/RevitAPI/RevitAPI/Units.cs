// Stand-in for Autodesk Revit's API (RevitAPI.dll): ForgeTypeId, UnitTypeId, SpecTypeId, GroupTypeId, UnitUtils.
// This is not Revit; it is a plain stand-in with the real Revit 2024/2025 signatures. Internal units are Revit's:
// feet, square feet, cubic feet, radians; conversions use the exact factors (1 ft = 304.8 mm).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>Identifier of a unit, spec, group or other typed entity.</summary>
    public partial class ForgeTypeId : IEquatable<ForgeTypeId>, IDisposable
    {
        public ForgeTypeId() { TypeId = ""; }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }

        public string TypeId { get; }

        public bool Empty() => string.IsNullOrEmpty(TypeId);

        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
        public void Dispose() { }
    }

    /// <summary>Units.</summary>
    public static partial class UnitTypeId
    {
        public static ForgeTypeId General => new ForgeTypeId("autodesk.unit.unit:general-1.0.1");
        public static ForgeTypeId Millimeters => new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId Centimeters => new ForgeTypeId("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Meters => new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId Feet => new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Inches => new ForgeTypeId("autodesk.unit.unit:inches-1.0.1");
        public static ForgeTypeId FeetFractionalInches => new ForgeTypeId("autodesk.unit.unit:feetFractionalInches-1.0.0");
        public static ForgeTypeId SquareMillimeters => new ForgeTypeId("autodesk.unit.unit:squareMillimeters-1.0.1");
        public static ForgeTypeId SquareCentimeters => new ForgeTypeId("autodesk.unit.unit:squareCentimeters-1.0.1");
        public static ForgeTypeId SquareMeters => new ForgeTypeId("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId SquareFeet => new ForgeTypeId("autodesk.unit.unit:squareFeet-1.0.1");
        public static ForgeTypeId CubicMeters => new ForgeTypeId("autodesk.unit.unit:cubicMeters-1.0.1");
        public static ForgeTypeId CubicFeet => new ForgeTypeId("autodesk.unit.unit:cubicFeet-1.0.1");
        public static ForgeTypeId Degrees => new ForgeTypeId("autodesk.unit.unit:degrees-1.0.1");
        public static ForgeTypeId Radians => new ForgeTypeId("autodesk.unit.unit:radians-1.0.1");
        public static ForgeTypeId Percentage => new ForgeTypeId("autodesk.unit.unit:percentage-1.0.1");
    }

    /// <summary>Specs (data types) of parameters.</summary>
    public static partial class SpecTypeId
    {
        public static ForgeTypeId Length => new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area => new ForgeTypeId("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Volume => new ForgeTypeId("autodesk.spec.aec:volume-2.0.0");
        public static ForgeTypeId Angle => new ForgeTypeId("autodesk.spec.aec:angle-2.0.0");
        public static ForgeTypeId Number => new ForgeTypeId("autodesk.spec.aec:number-2.0.0");

        /// <summary>Text specs.</summary>
        public static partial class String
        {
            public static ForgeTypeId Text => new ForgeTypeId("autodesk.spec:spec.string-2.0.0");
            public static ForgeTypeId MultilineText => new ForgeTypeId("autodesk.spec.string:multilineText-2.0.0");
            public static ForgeTypeId Url => new ForgeTypeId("autodesk.spec.string:url-2.0.0");
        }

        /// <summary>Integer specs.</summary>
        public static partial class Int
        {
            public static ForgeTypeId Integer => new ForgeTypeId("autodesk.spec:spec.int64-2.0.0");
        }

        /// <summary>Yes/no specs.</summary>
        public static partial class Boolean
        {
            public static ForgeTypeId YesNo => new ForgeTypeId("autodesk.spec:spec.bool-1.0.0");
        }

        /// <summary>Reference specs.</summary>
        public static partial class Reference
        {
            public static ForgeTypeId Material => new ForgeTypeId("autodesk.spec.reference:material-2.0.0");
        }
    }

    /// <summary>Parameter groups.</summary>
    public static partial class GroupTypeId
    {
        public static ForgeTypeId Data => new ForgeTypeId("autodesk.parameter.group:data-1.0.0");
    }

    /// <summary>Conversions between display units and Revit's internal units.</summary>
    public static partial class UnitUtils
    {
        // value in the unit = internal value * factor
        private static readonly Dictionary<string, double> FromInternal = new Dictionary<string, double>
        {
            { UnitTypeId.General.TypeId, 1.0 },
            { UnitTypeId.Feet.TypeId, 1.0 },
            { UnitTypeId.FeetFractionalInches.TypeId, 1.0 },
            { UnitTypeId.Millimeters.TypeId, 304.8 },
            { UnitTypeId.Centimeters.TypeId, 30.48 },
            { UnitTypeId.Meters.TypeId, 0.3048 },
            { UnitTypeId.Inches.TypeId, 12.0 },
            { UnitTypeId.SquareFeet.TypeId, 1.0 },
            { UnitTypeId.SquareMillimeters.TypeId, 304.8 * 304.8 },
            { UnitTypeId.SquareCentimeters.TypeId, 30.48 * 30.48 },
            { UnitTypeId.SquareMeters.TypeId, 0.3048 * 0.3048 },
            { UnitTypeId.CubicFeet.TypeId, 1.0 },
            { UnitTypeId.CubicMeters.TypeId, 0.3048 * 0.3048 * 0.3048 },
            { UnitTypeId.Radians.TypeId, 1.0 },
            { UnitTypeId.Degrees.TypeId, 180.0 / Math.PI },
            { UnitTypeId.Percentage.TypeId, 100.0 },
        };

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);

        private static double Factor(ForgeTypeId unitTypeId)
        {
            if (unitTypeId == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(unitTypeId));
            // This stub converts only the units listed in FromInternal and throws
            // ArgumentException for any other, unlike Revit, which converts units missing from
            // this table (for example kilometers or yards).
            if (!FromInternal.TryGetValue(unitTypeId.TypeId, out var f))
                throw new Autodesk.Revit.Exceptions.ArgumentException("unitTypeId is not a unit the stand-in knows: " + unitTypeId.TypeId);
            return f;
        }
    }
}
