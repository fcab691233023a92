/*
 * Immutable carrier of the UniqueIds assigned to Dachflächen and Freiflächen plus the search text;
 * CreateDefault gives empty arrays and an empty pattern.
 */
namespace CalHydraConnect.Ui.AreaMapping.Contracts
{
    public class AreaMapping(string[] dachflächenIds, string[] freiflächenIds, string areaSearchPattern)
    {
        #region  Properties

        public string[] DachflächenIds { get; } = dachflächenIds;
        public string[] FreiflächenIds { get; } = freiflächenIds;
        public string AreaSearchPattern { get; } = areaSearchPattern;

        public static AreaMapping CreateDefault()
        {
            return new AreaMapping([], [], string.Empty);
        }

        #endregion
    }
}
