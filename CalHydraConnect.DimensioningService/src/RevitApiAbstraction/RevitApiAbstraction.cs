using Autodesk.Revit.DB;

namespace CalHydraConnect.DimensioningService.RevitApiAbstraction
{
    public static class RevitApiAbstraction
    {
        /// <summary>
        /// Returns the 64-bit id value, the form used in the sets of element ids to ignore.
        /// </summary>
        public static long GetValue(this ElementId elementId)
        {
            return elementId.Value;
        }
    }
}
