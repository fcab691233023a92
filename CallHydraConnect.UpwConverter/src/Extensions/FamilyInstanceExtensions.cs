/*
 * Turns Revit family instances into the converter's own family model and answers questions about
 * them: which piping connectors they have, what kind of fitting they are, and whether their family
 * has a usable mapping. ConvertToRevitFamily reads the piping connectors and both the instance and
 * type parameters, then merges parameters that share an Id. The mapping checks build on each
 * other: IsComponentOfFamilyCompletelyMapped first requires IsFamilyPartiallyMapped, then looks up
 * the mapped component for the trade and checks its connections. The fitting checks inspect the
 * MEPModel's part type and, for some kinds, its total connector count.
 */
using CalHydraConnect.DimensioningService.ParameterTransferServices;
using CalHydraConnect.Services.Contracts.Components.Dendrit;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.Extensions;
using CalHydraConnect.Services.FamilyMappings.Contract;
using CallHydraConnect.UpwConverter.FamilyMappings.Implementation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Dendrit.Api.CalHydra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallHydraConnect.UpwConverter.Extensions
{
    public static class FamilyInstanceExtensions
    {
        /// <summary>
        /// If reading AssignedFlowDirection throws, the exception is swallowed and an empty string
        /// is returned instead, so a single connector cannot stop a whole conversion or
        /// description.
        /// </summary>
        public static string GetSafeFlowDirection(Connector connector)
        {
            string flowDirection;
            try
            {
                flowDirection = connector.AssignedFlowDirection.ToString();
            }
            catch (Exception)
            {
                flowDirection = string.Empty;
            }

            return flowDirection;
        }

        public static RevitFamily ConvertToRevitFamily(this FamilyInstance familyInstance, UnitsConversionService unitsConversionService)
        {
            var connections = new List<RevitFamilyConnection>();
            // Only piping-domain connectors are included, because GetConnectors filters on
            // DomainPiping.
            foreach (Connector connector in familyInstance.GetConnectors())
            {
                var safeFlowDirection = GetSafeFlowDirection(connector);

                connections.Add(new RevitFamilyConnection(connector.Id.ToString(), safeFlowDirection, connector.PipeSystemType.ToString()));
            }

            var doc = familyInstance.Document;
            // Instance parameters come before type parameters, and GroupBy keeps source order
            // inside each group, so in a duplicated Id the instance parameter is the First
            // element.
            var instanceParameters = GetRevitFamilyParameters(doc, familyInstance.Parameters, unitsConversionService);
            var typeParameters = GetRevitFamilyParameters(doc, familyInstance.Symbol.Parameters, unitsConversionService);
            var parameters = instanceParameters.Concat(typeParameters);
            
            var parameterGroups = parameters.GroupBy(p => p.Id);

            var finalParameters = new List<RevitFamilyParameter>();

            // A parameter with a unique Id is kept. When an Id occurs more than once, the group's
            // first entry is kept if at least one entry is not a project parameter, and the whole
            // group is dropped if every entry is a project parameter. Example: an instance entry
            // that is a project parameter plus a type entry with the same Id that is not gives one
            // kept entry, the instance one; two project-parameter entries with the same Id give
            // none.
            foreach (var parameterGroup in parameterGroups)
            {
                var paramArray = parameterGroup.ToArray();

                if (paramArray.Count() == 1)
                {
                    finalParameters.Add(paramArray.First());
                }
                else if (paramArray.FirstOrDefault(p => p.IsProjectParameter == false) is not null)
                {
                    finalParameters.Add(paramArray.First());
                }
            }

            // Connections are sorted by Id so their order does not follow the connector manager;
            // the family id passed here is the family name of the instance's type.
            return new RevitFamily(familyInstance.GetFamilyId(), familyInstance.Category.Name, connections.OrderBy(c => c.Id), finalParameters);
        }

        /// <summary>
        /// Produces one RevitFamilyParameter per double, string or integer parameter of the set;
        /// parameters with any other storage type, such as ElementId, are skipped. Only doubles
        /// carry the matching Dendrit units; strings and integers get an empty unit list.
        /// </summary>
        private static List<RevitFamilyParameter> GetRevitFamilyParameters(Document doc, ParameterSet revitParameters, UnitsConversionService unitsConversionService)
        {
            var familyParameters = new List<RevitFamilyParameter>();
            foreach (Parameter revitParameter in revitParameters)
            {
                var revitDefinition = revitParameter.Definition;
                // A parameter counts as a project parameter when the document binds its definition
                // with an instance or type binding, both of which derive from ElementBinding.
                var isProjectParameter =
                    doc.ParameterBindings[revitDefinition] is ElementBinding;

                // Units are looked up for every parameter but used only in the Double case.
                var suitableTalrovelUnits =
                    unitsConversionService.GetMatchingDendritUnitsForRevitParameter(revitParameter);

                switch (revitParameter.StorageType)
                {
                    case StorageType.Double:
                        familyParameters.Add(new RevitFamilyParameter(
                            revitDefinition.Name,
                            suitableTalrovelUnits, isProjectParameter));
                        break;
                    case StorageType.String:
                        familyParameters.Add(new RevitFamilyParameter(
                            revitDefinition.Name,
                            Enumerable.Empty<string>(), isProjectParameter));
                        break;
                    case StorageType.Integer:
                        familyParameters.Add(new RevitFamilyParameter(
                            revitDefinition.Name,
                            Enumerable.Empty<string>(), isProjectParameter));
                        break;
                }
            }

            return familyParameters;
        }

        /// <summary>
        /// Returns the piping-domain connectors as an array in the connector manager's order;
        /// connectors of other domains are left out. MEPModel and its ConnectorManager must be
        /// present.
        /// </summary>
        public static Connector[] GetConnectors(this FamilyInstance familyInstance)
        {
            return familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>()
                .Where(c => c.Domain == Domain.DomainPiping).ToArray();
        }

        /// <summary>
        /// The family name serves as the family id and is the key FamilyMappingsController stores
        /// mappings under, so all instances of one family share one mapping.
        /// </summary>
        public static string GetFamilyId(this FamilyInstance familyInstance)
        {
            return familyInstance.Symbol.FamilyName;
        }

        public static string GetFamilyInstanceId(this FamilyInstance familyInstance)
        {
            return familyInstance.Id.ToString();
        }

        /// <summary>
        /// Returns true only when the family has a mapping with a component id, that component
        /// exists for the trade, and each component connection either has no layer the trade
        /// supports or has a connection mapping whose ComponentConnectionId equals its Id. mapping
        /// is set by the partial check even when a later step returns false.
        /// </summary>
        public static bool IsComponentOfFamilyCompletelyMapped(this FamilyInstance familyInstance,
            FamilyMappingsController repository, CalHydraTrade trade, out FamilyMapping mapping)
        {
            //we need the mapping to the component description
            //for none Trimble mappings we use
            //- hardcode special cases (cap) in class DefaultMappingsRetriever
            //- Koaxis drawings
            if (!familyInstance.IsFamilyPartiallyMapped(repository, out mapping))
            {
                return false;
            }

            var talrovelComponent = DendritComponentsRetriever.Instance.TryGetComponent(trade, mapping.ComponentId);
            if (talrovelComponent == null)
            {
                return false;
            }

            // Example: connections A, on a supported layer, and B, on no supported layer, pass
            // with one mapping to A; without that mapping A fails and the result is false.
            var connectionMappings = mapping.ConnectionMappings;

            // Verbindung werden nicht gemappt, wenn der layer nicht unterstützt wird
            if (!talrovelComponent.Connections.All(c => !trade.IsAnyLayerSupported(c.Layers) || connectionMappings.Any(cm => cm.ComponentConnectionId == c.Id)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Connectors.Size counts connectors of every domain; an elbow part with three connectors
        /// is classed by IsTee instead.
        /// </summary>
        public static bool IsElbow(this FamilyInstance familyInstance)
        {
            if (familyInstance.MEPModel is MechanicalFitting mechanicalFitting && mechanicalFitting.PartType == PartType.Elbow && mechanicalFitting.ConnectorManager.Connectors.Size == 2)
            {
                return true;
            }
            return false;
        }

        public static bool IsFamilyPartiallyMapped(this FamilyInstance familyInstance, FamilyMappingsController repository,
            out FamilyMapping mapping)
        {
            // When the family has no entry, mapping is left null; when its entry has an empty
            // component id, mapping is still returned but the result is false.
            if (!repository.FamilyMappings.TryGetValue(familyInstance.GetFamilyId(), out mapping))
            {
                return false;
            }
            if (string.IsNullOrEmpty(mapping.ComponentId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Caps are not counted as fittings here.
        /// </summary>
        public static bool IsFitting(this FamilyInstance familyInstance)
        {
            return familyInstance.IsTee() || familyInstance.IsTransition() || familyInstance.IsElbow() || familyInstance.IsCross();
        }

        public static bool IsTee(this FamilyInstance familyInstance)
        {
            // A part typed Elbow with three connectors counts as a tee, as does any part typed Tee
            // whatever its connector count.
            if (familyInstance.MEPModel is MechanicalFitting mechanicalFitting && ((mechanicalFitting.PartType == PartType.Elbow && mechanicalFitting.ConnectorManager.Connectors.Size == 3) ||
                                        mechanicalFitting.PartType == PartType.Tee))
            {
                return true;
            }
            return false;
        }

        public static bool IsCross(this FamilyInstance familyInstance)
        {
            // A MultiPort part with exactly four connectors counts as a cross, as does any part
            // typed Cross.
            if (familyInstance.MEPModel is MechanicalFitting mechanicalFitting && ((mechanicalFitting.PartType == PartType.MultiPort && mechanicalFitting.ConnectorManager.Connectors.Size == 4) ||
                                        mechanicalFitting.PartType == PartType.Cross))
            {
                return true;
            }
            return false;
        }

        public static bool IsCap(this FamilyInstance familyInstance)
        {
            if (familyInstance.MEPModel is MechanicalFitting mechanicalFitting && mechanicalFitting.PartType == PartType.Cap)
            {
                return true;
            }
            return false;
        }

        public static bool IsTransition(this FamilyInstance familyInstance)
        {
            if (familyInstance.MEPModel is MechanicalFitting mechanicalFitting && mechanicalFitting.PartType == PartType.Transition)
            {
                return true;
            }
            return false;
        }
    }
}
