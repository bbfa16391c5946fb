/*
 * Converts between ElementId and its 64-bit value, mapping a null id to -1.
 */
using Autodesk.Revit.DB;

namespace prileren.Core.Helpers
{
    public static class ElementIdCompat
    {
        public static long ToInt64(this ElementId id)
        {
            if (id == null) return -1L;
            return id.Value;
        }

        public static ElementId FromInt64(long value)
        {
            return new ElementId(value);
        }
    }
}
