/*
 * Updates each pipe in a Revit piping system from the calculated component that shares its element
 * id. Depending on the two flags, it sets the pipe type through the Werkstoff mapping, the
 * diameter from the component's Nennweite, or both. The plain element id text, with no suffix, is
 * the CadHandle, and that one handle keys both the components dictionary and the Werkstoff
 * dictionary. Ignored ids and pipes without a component are skipped silently. A failed parameter
 * write or an exception marks the result false, while the remaining pipes are still processed.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.DimensioningService.Extensions;
using CalHydraConnect.DimensioningService.RevitApiAbstraction;
using CalHydraConnect.DimensioningService.Utils;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Extensions;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.DimensioningService.DimensioningServices
{
    internal class PipeDimensioningService : DimensioningService
    {
        private readonly bool _adjustPipeDimensions;
        private readonly bool _adjustPipeTypes;
        private readonly HashSet<long> _elementIdsToIgnore;
        private readonly IMessageCollection _messageCollection;
        private readonly Dictionary<CadHandle, string> _cadHandleWerkstoffDict;
        private readonly Dictionary<string, PipeType> _calHydraToRevitPipeTypeDict;
        private readonly IDictionary<CadHandle, Component> _componentsDictionary;

        public override string ZuDimensionierenderBauteilTyp => "Rohre";

        public PipeDimensioningService(IDictionary<CadHandle, Component> componentsDictionary, Dictionary<string, PipeType> calHydraToRevitPipeTypeDict, Dictionary<CadHandle, string> cadHandleWerkstoffDict, bool adjustPipeDimensions, bool adjustPipeTypes, HashSet<long> elementIdsToIgnore, IMessageCollection messageCollection)
        {
            _componentsDictionary = componentsDictionary;
            _calHydraToRevitPipeTypeDict = calHydraToRevitPipeTypeDict;
            _cadHandleWerkstoffDict = cadHandleWerkstoffDict;
            _adjustPipeDimensions = adjustPipeDimensions;
            _adjustPipeTypes = adjustPipeTypes;
            _elementIdsToIgnore = elementIdsToIgnore;
            _messageCollection = messageCollection;
        }

        public override bool Execute(Autodesk.Revit.DB.Plumbing.PipingSystem pipingSystem)
        {
            var pipes = pipingSystem.GetPipes();

            var success = true;

            foreach (var pipe in pipes.ToArray())
            {
                var elementId = pipe.Id;

                if (_elementIdsToIgnore.Contains(elementId.GetValue()))
                {
                    continue;
                }

                try
                {
                    // This one handle is used for both the component lookup and the Werkstoff
                    // lookup, so both dictionaries must be keyed by the bare element id.
                    var cadHandle = new CadHandle(elementId.ToString());

                    Component component = cadHandle.TryConvertToComponent(_componentsDictionary);

                    if (component is null)
                    {
                        continue;
                    }

                    // The conditions below short-circuit: a missing Werkstoff entry or an unmapped
                    // Werkstoff leaves the type unchanged and is not counted as a failure; only a
                    // Set call returning false is.
                    if (_adjustPipeTypes)
                    {
                        //Werkstoff groß
                        if (_cadHandleWerkstoffDict.TryGetValue(cadHandle, out string calHydraPipeType)
                            &&
                            _calHydraToRevitPipeTypeDict.TryGetValue(calHydraPipeType, out PipeType pipeType)
                            &&
                            !pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).Set(pipeType.Id))
                        {
                            success = false;
                        }
                    }

                    // When both flags are set, the type is written above before the diameter is
                    // written here.
                    if (_adjustPipeDimensions)
                    {
                        //Nennweite in mm
                        var nennweite = component.Nennweite;

                        // The millimetre Nennweite is divided by MillimetersPerFoot to give
                        // Revit's internal length in feet.
                        if (!pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(nennweite / DimensioningTools.MillimetersPerFoot))
                        {
                            success = false;
                        }
                    }
                }
                catch
                {
                    // An exception from a parameter lookup or write fails this pipe only; the loop
                    // moves on to the next one.
                    success = false;
                }
            }

            return success;
        }
    }
}
