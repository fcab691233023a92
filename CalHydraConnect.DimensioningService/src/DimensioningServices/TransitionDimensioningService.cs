/*
 * Assigns a Revit pipe type to each transition fitting in a piping system, based on the calculated
 * sections attached to the elements on its inlet and outlet sides. For every transition it picks
 * an inlet and an outlet connector from their assigned flow directions. It then finds, on each
 * side, the connected neighbour element that has a Werkstoff entry, and looks up the Section lists
 * for those neighbours by their element id handles. A single section common to both sides supplies
 * the Rohrfolge and Nennweite passed to the inherited SetPipeTypeToFamilyInstance with the
 * Transitions routing group. Otherwise the code falls back to a matching Rohrfolge or to the first
 * inlet section.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.DimensioningService.Extensions;
using CalHydraConnect.DimensioningService.RevitApiAbstraction;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.DimensioningService.DimensioningServices
{
    internal class TransitionDimensioningService : DimensioningService
    {
        private readonly bool _adjustPipeTypes;
        private readonly HashSet<long> _elementIdsToIgnore;
        private readonly IMessageCollection _messageCollection;
        /// <summary>
        /// Maps a neighbour element's bare id handle to a list of Section objects; intersecting the
        /// lists of a transition's two neighbours gives the sections they share.
        /// </summary>
        private readonly Dictionary<CadHandle, List<Section>> _cadHandleSectionDict;
        private readonly Dictionary<CadHandle, string> _cadHandleWerkstoffDict;
        private readonly Dictionary<string, PipeType> _calHydraToRevitPipeTypeDict;
        private readonly Autodesk.Revit.DB.Document _document;

        public override string ZuDimensionierenderBauteilTyp => "Reduzierstücke";

        public TransitionDimensioningService(Autodesk.Revit.DB.Document document, Dictionary<string, PipeType> calHydraToRevitPipeTypeDict, Dictionary<CadHandle, string> cadHandleWerkstoffDict, Dictionary<CadHandle, List<Section>> cadHandleSectionDict, bool adjustPipeTypes, HashSet<long> elementIdsToIgnore, IMessageCollection messageCollection)
        {
            _document = document;
            _calHydraToRevitPipeTypeDict = calHydraToRevitPipeTypeDict;
            _cadHandleWerkstoffDict = cadHandleWerkstoffDict;
            _cadHandleSectionDict = cadHandleSectionDict;
            _adjustPipeTypes = adjustPipeTypes;
            _elementIdsToIgnore = elementIdsToIgnore;
            _messageCollection = messageCollection;
        }

        public override bool Execute(Autodesk.Revit.DB.Plumbing.PipingSystem pipingSystem)
        {
            // Transitions are only retyped, never resized, so with type adjustment off the service
            // succeeds without any change.
            if (!_adjustPipeTypes)
            {
                return true;
            }

            var transitions = pipingSystem.GetFamilyInstances().Where(fi =>
            {
                var mechanicalFitting = fi.MEPModel as MechanicalFitting;
                return mechanicalFitting != null && mechanicalFitting.PartType == PartType.Transition;
            }).ToArray();

            var success = true;

            foreach (FamilyInstance familyInstance in transitions)
            {
                if (_elementIdsToIgnore.Contains(familyInstance.Id.GetValue()))
                {
                    continue;
                }

                var connectorSet = familyInstance.MEPModel.ConnectorManager.Connectors;
                Connector[] connectors = connectorSet.OfType<Connector>().ToArray();

                Connector inConnector = null;
                Connector outConnector = null;

                var bidirectionalInletFound = false;

                // Each In connector overwrites the inlet and each Out connector overwrites the
                // outlet. The first Bidirectional connector becomes the inlet and, because the
                // flag is already set when the second check runs, the outlet as well, until a
                // later Bidirectional or Out connector replaces it. For two Bidirectional
                // connectors A and B: A is the inlet and B is the outlet.
                foreach (var connector in connectors)
                {
                    if (connector.AssignedFlowDirection == FlowDirectionType.In)
                    {
                        inConnector = connector;
                    }
                    else if (!bidirectionalInletFound && connector.AssignedFlowDirection == FlowDirectionType.Bidirectional)
                    {
                        bidirectionalInletFound = true;
                        inConnector = connector;
                    }

                    if (connector.AssignedFlowDirection == FlowDirectionType.Out)
                    {
                        outConnector = connector;
                    }
                    else if (bidirectionalInletFound && connector.AssignedFlowDirection == FlowDirectionType.Bidirectional)
                    {
                        outConnector = connector;
                    }
                }

                // Without both an inlet and an outlet connector the transition cannot be typed,
                // and it counts as a failure.
                if (inConnector == null || outConnector == null)
                {
                    success = false;
                    continue;
                }

                var inConnectorNeighbourInfo = TryGetConnectorNeighbourInfo(inConnector);
                var outConnectorNeighbourInfo = TryGetConnectorNeighbourInfo(outConnector);

                // A side with no neighbour carrying a Werkstoff entry skips the transition without
                // marking a failure, unlike the missing-connector case above.
                if (inConnectorNeighbourInfo is null || outConnectorNeighbourInfo is null)
                {
                    continue;
                }

                var inId = inConnectorNeighbourInfo.Element.Id.ToString();
                var outId = outConnectorNeighbourInfo.Element.Id.ToString();

                CadHandle inCadHandle = new CadHandle(inId);
                CadHandle outCadHandle = new CadHandle(outId);

                // Sections are keyed by the neighbour's bare element id; a neighbour without a
                // section list counts as a failure.
                var inSections = _cadHandleSectionDict.TryGetValue(inCadHandle, out var inSec) ? inSec : null;
                var outSections = _cadHandleSectionDict.TryGetValue(outCadHandle, out var outSec) ? outSec : null;

                if (inSections is null || outSections is null)
                {
                    success = false;
                    continue;
                }

                // Intersect uses Section's Equals and GetHashCode, so which sections count as
                // shared depends on how Section defines equality.
                var intersectingSections = inSections.Intersect(outSections).ToArray();

                // Exactly one common section is unambiguous, so its Rohrfolge and Nennweite are
                // used directly; zero or several common sections go to the fallbacks below.
                if (intersectingSections.Length == 1)
                {
                    var intersectingSection = intersectingSections.First();

                    var intersectingMaterial = intersectingSection.Rohrfolge;
                    var intersectingNennweite = intersectingSection.Nennweite;

                    if (!SetPipeTypeToFamilyInstance(_document, _calHydraToRevitPipeTypeDict,
                        intersectingMaterial, familyInstance,
                        RoutingPreferenceRuleGroupType.Transitions, intersectingNennweite))
                    {
                        success = false;
                    }
                }
                else
                {
                    //falls Übergang zw T-Stück angeschlossen mit größerer und kleinerer Nennweite, von kleinerer Nennweite übernehmen und keine Fehlermeldung senden
                    IEnumerable<string> sectionOutWerkstoffe = outSections.Select(s => s.Rohrfolge);

                    // Fallback: take the first inlet section, in list order, whose Rohrfolge also
                    // appears among the outlet sections. For inlet Rohrfolgen X, Y and outlet
                    // Rohrfolgen Y, Z, the inlet section with Y is used.
                    var inSection = inSections.
                        Where(s => sectionOutWerkstoffe.Contains(s.Rohrfolge)).
                        FirstOrDefault();

                    if (inSection != null)
                    {
                        var intersectingMaterial = inSection.Rohrfolge;
                        var intersectingNennweite = inSection.Nennweite;

                        if (!SetPipeTypeToFamilyInstance(_document, _calHydraToRevitPipeTypeDict,
                            intersectingMaterial, familyInstance,
                            RoutingPreferenceRuleGroupType.Transitions, intersectingNennweite))
                        {
                            success = false;
                        }
                    }
                    else
                    {
                        // Last fallback: with no Rohrfolge in common, the first inlet section
                        // decides; only an empty inlet list leaves the transition untyped and
                        // failed.
                        inSection = inSections.FirstOrDefault();

                        if (inSection != null)
                        {
                            var intersectingMaterial = inSection.Rohrfolge;
                            var intersectingNennweite = inSection.Nennweite;

                            if (!SetPipeTypeToFamilyInstance(_document, _calHydraToRevitPipeTypeDict,
                                intersectingMaterial, familyInstance,
                                RoutingPreferenceRuleGroupType.Transitions, intersectingNennweite))
                            {
                                success = false;
                            }
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Returns information on the first connector linked to this one that belongs to another
        /// element, is neither a Surface nor a Logical connector, and whose owner's bare id handle
        /// has a Werkstoff entry. Returns null when none qualifies, including when nothing is
        /// connected.
        /// </summary>
        private NeighbourInfo TryGetConnectorNeighbourInfo(Connector connector)
        {
            foreach (var reference in connector.AllRefs.OfType<Connector>().Where(c =>
                     {
                         var owner = c.Owner;
                         var ownerId = owner.Id;
                         var connectorType = c.ConnectorType;

                         return ownerId != connector.Owner.Id &&
                                connectorType != ConnectorType.Surface &&
                                !(connectorType == ConnectorType.Logical);
                     }))
            {
                var owner = reference.Owner;

                if (_cadHandleWerkstoffDict.TryGetValue(new CadHandle(owner.Id.ToString()),
                        out string calydraWerkstoff))
                {
                    // Connector is the transition's own connector, not the neighbour's; Element is
                    // the neighbour, whose id Execute uses for the section lookup.
                    return new NeighbourInfo(connector, calydraWerkstoff, owner);
                }
            }

            return null;
        }

        /// <summary>
        /// Read-only result of the neighbour search: it pairs a transition connector with the
        /// neighbouring element and that element's Werkstoff string.
        /// </summary>
        internal class NeighbourInfo
        {
            public NeighbourInfo(Connector connector, string calydraWerkstoff, Element element)
            {
                Connector = connector;
                CalydraWerkstoff = calydraWerkstoff;
                Element = element;
            }

            public Connector Connector { get; }

            public string CalydraWerkstoff { get; }

            public Element Element { get; }
        }
    }
}
