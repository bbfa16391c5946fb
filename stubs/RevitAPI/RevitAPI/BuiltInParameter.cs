// Stand-in for Autodesk Revit's API (RevitAPI.dll): BuiltInParameter. This is not Revit; it is a plain stand-in with
// the member names of Revit 2024/2025 that the add-in (and its tests) use. The code relies only on the names; the
// numbers are distinct negative values in Revit's ranges (CURVE_ELEM_LENGTH and HOST_AREA_COMPUTED are Revit's own;
// the others are the stand-in's). ROUGH_WIDTH is kept because the add-in names it (gaps.md E3: not in Revit's
// documented API, where the rough width is FAMILY_ROUGH_WIDTH_PARAM).
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        ELEM_TYPE_PARAM = -1002052,
        CURVE_ELEM_LENGTH = -1004005,
        HOST_AREA_COMPUTED = -1012805,
        DOOR_WIDTH = -1001305,
        ROUGH_WIDTH = -1001322,
        ROOM_NUMBER = -1006901,
        VIEW_PHASE = -1012103,
        SHEET_WIDTH = -1007410,
        SHEET_HEIGHT = -1007411,
        TEXT_SIZE = -1005515,
    }
}
