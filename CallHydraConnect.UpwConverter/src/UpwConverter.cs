using System.Linq;
using Autodesk.Revit.DB;
using CalHydraConnect.DimensioningService.ParameterTransferServices;
using CalHydraConnect.Services.FamilyMappings.Contract;
using CalHydraConnect.Ui.Controls.MainView;
using CallHydraConnect.UpwConverter.Extensions;
using CallHydraConnect.UpwConverter.FamilyMappings.Implementation;
using CallHydraConnect.UpwConverter.Implementation;
using Dendrit.Api.CalHydra;
using Dendrit.Api.Upw;

namespace CallHydraConnect.UpwConverter
{
    /// <summary>
    /// Turns the piping systems of a trade into the network document for the calculation: pipes
    /// and fittings become pipe segments, the parts of mapped families become their components
    /// with the mapped connections.
    /// </summary>
    public class UpwConverter
    {
        private readonly FamilyMappingsController _familyMappingsController;
        private readonly IFamilyMappingsSelector _familyMappingsSelector;

        public UpwConverter(FamilyMappingsController familyMappingsController, IFamilyMappingsSelector familyMappingsSelector)
        {
            _familyMappingsController = familyMappingsController;
            _familyMappingsSelector = familyMappingsSelector;
        }

        /// <summary>
        /// Families not yet completely mapped get default mappings first; the selector is asked for
        /// the ones still incomplete. Returns null when the selector is cancelled. Rooms are taken
        /// unless the room-import mode is None.
        /// </summary>
        public UpwDocument GetUpwDocument(Document document, PipingSystemConverterItem[] pipingSystemConverterItems, UpwRoom[] upwRooms,
            CalHydraTrade trade, RoomImportMode roomImportMode)
        {
            var mediumFamilyInstances = pipingSystemConverterItems.GetMediumFamilyInstances();
            var families = mediumFamilyInstances.SelectMany(kv => kv.Value).Distinct(new FamilyInstanceWrapperEqualFamilyComparer()).ToArray();

            var incompleteFamilies = families.Where(f => !f.FamilyInstance.IsComponentOfFamilyCompletelyMapped(_familyMappingsController, trade, out _)).ToArray();
            _familyMappingsController.AddDefaultMappings(incompleteFamilies);
            incompleteFamilies = incompleteFamilies.Where(f => !f.FamilyInstance.IsComponentOfFamilyCompletelyMapped(_familyMappingsController, trade, out _)).ToArray();
            if (incompleteFamilies.Any())
            {
                var unitsConversionService = new UnitsConversionService();
                var revitFamilies = incompleteFamilies.Select(f => f.FamilyInstance.ConvertToRevitFamily(unitsConversionService)).ToArray();
                var selectedMappings = _familyMappingsSelector.SelectFamilyMappings(revitFamilies, _familyMappingsController.FamilyMappings.Values);
                if (selectedMappings is null)
                {
                    return null;
                }

                _familyMappingsController.UpdateMappings(selectedMappings);
            }

            var upwPipeConverter = new UpwPipeConverter();
            var components = pipingSystemConverterItems
                .SelectMany(i => upwPipeConverter.GetPipes(i.PipingSystem, i.UpwMedium))
                .Concat(mediumFamilyInstances.SelectMany(kv => kv.Value.Select(f => ConvertFamilyInstance(f.FamilyInstance, kv.Key, trade))))
                .Where(c => c != null)
                .GroupBy(c => c.Id)
                .Select(g => g.First())
                .ToArray();

            return new UpwDocument(components, roomImportMode == RoomImportMode.None ? new UpwRoom[0] : upwRooms);
        }

        /// <summary>
        /// A completely mapped part as its component; only its mapped connectors become connections.
        /// </summary>
        private UpwComponent ConvertFamilyInstance(FamilyInstance familyInstance, UpwMedium upwMedium, CalHydraTrade trade)
        {
            if (!familyInstance.IsComponentOfFamilyCompletelyMapped(_familyMappingsController, trade, out var mapping))
            {
                return null;
            }

            var connections = familyInstance.GetConnectors()
                .Select(c => (Connector: c, Mapping: mapping.ConnectionMappings.FirstOrDefault(m => m.FamilyConnectionId == c.Id.ToString())))
                .Where(c => c.Mapping?.ComponentConnectionId != null)
                .Select(c => new UpwConnection(c.Mapping.ComponentConnectionId, c.Connector.GetUpwPosition()))
                .ToArray();

            return new UpwComponent(familyInstance.GetFamilyInstanceId(), mapping.ComponentId, upwMedium, connections);
        }
    }
}
