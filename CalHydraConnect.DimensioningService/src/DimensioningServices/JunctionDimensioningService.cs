/*
 * Assigns a Revit pipe type to each tee fitting in a piping system, based on the calculated
 * component with the largest Nennweite among its three branches. Tees are found among the system's
 * family instances by their MechanicalFitting part type. Each tee's element id plus "*1", "*2" and
 * "*3" forms the three CadHandles looked up in the components dictionary. The type change itself
 * is left to the inherited SetPipeTypeToFamilyInstance, which is given the Junctions routing
 * preference group, the Werkstoff dictionary and the pipe type mapping. Nothing is changed unless
 * pipe type adjustment is enabled.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.DimensioningService.Extensions;
using CalHydraConnect.DimensioningService.RevitApiAbstraction;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Extensions;
using Dendrit.Utils.Common.Messages;
using System.Collections.Generic;

namespace CalHydraConnect.DimensioningService.DimensioningServices
{
    internal class JunctionDimensioningService : DimensioningService
    {
        private readonly bool _adjustPipeTypes;
        private readonly HashSet<long> _elementIdsToIgnore;
        private readonly IMessageCollection _messageCollection;
        /// <summary>
        /// Maps a CadHandle to a Werkstoff string; _calHydraToRevitPipeTypeDict turns that string
        /// into a Revit PipeType.
        /// </summary>
        private readonly Dictionary<CadHandle, string> _cadHandleWerkstoffDict;
        private readonly Dictionary<string, PipeType> _calHydraToRevitPipeTypeDict;
        private readonly IDictionary<CadHandle, Component> _componentsDictionary;
        private readonly Autodesk.Revit.DB.Document _document;

        public JunctionDimensioningService(Autodesk.Revit.DB.Document document, IDictionary<CadHandle, Component> componentsDictionary, Dictionary<string, PipeType> calHydraToRevitPipeTypeDict, Dictionary<CadHandle, string> cadHandleWerkstoffDict, bool adjustPipeTypes, HashSet<long> elementIdsToIgnore, IMessageCollection messageCollection)
        {
            _document = document;
            _componentsDictionary = componentsDictionary;
            _calHydraToRevitPipeTypeDict = calHydraToRevitPipeTypeDict;
            _cadHandleWerkstoffDict = cadHandleWerkstoffDict;
            _adjustPipeTypes = adjustPipeTypes;
            _elementIdsToIgnore = elementIdsToIgnore;
            _messageCollection = messageCollection;
        }

        public override string ZuDimensionierenderBauteilTyp => "T-Stücke";

        public override bool Execute(Autodesk.Revit.DB.Plumbing.PipingSystem pipingSystem)
        {
            if (!_adjustPipeTypes)
            {
                // Tees are only retyped, never resized, so with type adjustment off there is
                // nothing to do and success is reported without touching the model.
                return true;
            }

            // Only family instances whose MEPModel is a MechanicalFitting with PartType.Tee are
            // kept; other fittings and equipment are filtered out before the loop.
            var junctions = pipingSystem.GetFamilyInstances().
                Where(fi =>
                {
                    var mechanicalFitting = fi.MEPModel as MechanicalFitting;
                    return mechanicalFitting != null && mechanicalFitting.PartType == PartType.Tee;
                }).ToArray();

            var success = true;

            foreach (FamilyInstance familyInstance in junctions)
            {
                if (_elementIdsToIgnore.Contains(familyInstance.Id.GetValue()))
                {
                    continue;
                }

                var id = familyInstance.Id.ToString();

                // Each branch keeps its handle next to its component, so the handle of the chosen
                // branch can be passed on for the Werkstoff lookup.
                var allComponents = new string[]
                {
                    id + "*1", id + "*2",
                    id + "*3"
                }.Select(cadHandle => new CadHandle(cadHandle)).Select(cadHandle => new
                {
                    Component = cadHandle.TryConvertToComponent(_componentsDictionary),
                    CadHandle = cadHandle
                }).ToArray();

                if (allComponents.Any(j => j.Component == null))
                {
                    // A tee with a branch lacking a component is left unchanged and counts as a
                    // failure; the remaining tees are still processed.
                    success = false;
                    continue;
                }

                // OrderByDescending is stable, so ties keep branch order: Nennweiten 50, 32 and 50
                // on *1, *2 and *3 select *1.
                var mostDominantComponent = allComponents.OrderByDescending(j => j.Component.Nennweite).First();

                //Nennweite in mm
                var nennweite = mostDominantComponent.Component.Nennweite;

                // There is no try/catch around this call, so an exception here leaves Execute and
                // the remaining tees are not processed.
                if (!SetPipeTypeToFamilyInstance(_document, _cadHandleWerkstoffDict, _calHydraToRevitPipeTypeDict, mostDominantComponent.CadHandle, familyInstance, RoutingPreferenceRuleGroupType.Junctions, nennweite))
                {
                    success = false;
                }
            }

            return success;
        }
    }
}
