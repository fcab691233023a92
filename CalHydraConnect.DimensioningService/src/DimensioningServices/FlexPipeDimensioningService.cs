/*
 * Sets the diameter of each flexible pipe in a Revit piping system from the Nennweite of the
 * matching calculated Component. Each flex pipe's element id, with "*1" appended, forms the
 * CadHandle looked up in the components dictionary. Pipes in the ignore set, or without a matching
 * component, are skipped and do not affect the result. Execute returns false if any diameter write
 * fails or throws, but it still processes the remaining pipes.
 */
using System.Collections.Generic;
using System.Linq;
using CalHydraConnect.DimensioningService.Extensions;
using CalHydraConnect.DimensioningService.RevitApiAbstraction;
using CalHydraConnect.DimensioningService.Utils;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Extensions;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.DimensioningService.DimensioningServices
{
    internal class FlexPipeDimensioningService : DimensioningService
    {
        private readonly bool _adjustPipeDimensions;
        /// <summary>
        /// Holds element id values as returned by GetValue(); a pipe whose id is here is left
        /// untouched and never counts as a failure.
        /// </summary>
        private readonly HashSet<long> _elementIdsToIgnore;
        private readonly IMessageCollection _messageCollection;
        private readonly IDictionary<CadHandle, Component> _componentsDictionary;

        public FlexPipeDimensioningService(IDictionary<CadHandle, Component> componentsDictionary, bool adjustPipeDimensions, HashSet<long> elementIdsToIgnore, IMessageCollection messageCollection)
        {
            _componentsDictionary = componentsDictionary;
            _adjustPipeDimensions = adjustPipeDimensions;
            _elementIdsToIgnore = elementIdsToIgnore;
            _messageCollection = messageCollection;
        }

        public override string ZuDimensionierenderBauteilTyp => "Flexible Rohre";

        public override bool Execute(Autodesk.Revit.DB.Plumbing.PipingSystem pipingSystem)
        {
            var flexPipes = pipingSystem.GetFlexPipes();

            var success = true;

            foreach (var flexPipe in flexPipes.ToArray())
            {
                if (_elementIdsToIgnore.Contains(flexPipe.Id.GetValue()))
                {
                    continue;
                }

                try
                {
                    // The handle is the element id text with "*1" appended; a pipe with no entry
                    // in the dictionary is skipped, not reported.
                    Component component = new CadHandle($@"{flexPipe.Id}*1").TryConvertToComponent(_componentsDictionary);

                    if (component is null)
                    {
                        continue;
                    }

                    //Nennweite in mm
                    var nennweite = component.Nennweite;

                    // With the flag off, the lookups still run but no parameter is written, so the
                    // result is true unless a lookup throws.
                    if (_adjustPipeDimensions)
                    {
                        // Revit stores lengths internally in feet, so the millimetre value is
                        // divided by MillimetersPerFoot; a false return from Set marks the run as
                        // failed.
                        if (!flexPipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(nennweite / DimensioningTools.MillimetersPerFoot))
                        {
                            success = false;
                        }
                    }
                }
                catch
                {
                    // An exception for one pipe, including one from a null parameter, only marks
                    // the run as failed; the loop continues with the next pipe.
                    success = false;
                }
            }

            return success;
        }
    }
}
