using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using CalHydraConnect.DimensioningService.Extensions;
using CallHydraConnect.UpwConverter.FamilyMappings.Implementation;
using Dendrit.Api.Upw;

namespace CallHydraConnect.UpwConverter.Extensions
{
    public static class PipingSystemConverterItemExtensions
    {
        /// <summary>
        /// The parts of the systems that are no fittings, so that they become components, by the
        /// medium of their system; a part in several systems of one medium is listed once.
        /// </summary>
        public static IDictionary<UpwMedium, FamilyInstanceWrapper[]> GetMediumFamilyInstances(this IEnumerable<PipingSystemConverterItem> pipingSystemConverterItems)
        {
            return pipingSystemConverterItems
                .GroupBy(i => i.UpwMedium)
                .ToDictionary(g => g.Key, g => g
                    .SelectMany(i => i.PipingSystem.GetPipingSystemFamilyInstances())
                    .Where(fi => !fi.IsFitting())
                    .GroupBy(fi => fi.Id)
                    .Select(fi => new FamilyInstanceWrapper(fi.First()))
                    .ToArray());
        }

        /// <summary>
        /// A model point as a network position: metres, rounded to a tenth of a millimetre, so that
        /// the ends of joined parts meet in one position.
        /// </summary>
        public static UpwPosition ToUpwPosition(this XYZ point)
        {
            return new UpwPosition(ToMeters(point.X), ToMeters(point.Y), ToMeters(point.Z));
        }

        public static UpwPosition GetUpwPosition(this Connector connector)
        {
            return connector.Origin.ToUpwPosition();
        }

        private static double ToMeters(double feet)
        {
            return System.Math.Round(UnitUtils.ConvertFromInternalUnits(feet, UnitTypeId.Meters), 4);
        }
    }
}
