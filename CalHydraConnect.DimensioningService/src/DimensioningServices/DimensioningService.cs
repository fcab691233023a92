/*
 * Abstract base for services that adjust Revit pipe fittings using calculated hydraulic
 * components. Subclasses implement Execute for one piping system and can report progress through
 * ProgressChanged. The shared helpers do two jobs. One finds the family parameter that drives a
 * fitting's end connector. The other switches a fitting to another type: it walks a pipe type's
 * routing preference rules, finds those whose primary size range covers a nominal diameter in
 * millimetres, and changes the instance to a valid type of the rule's family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Extensions;
using Dendrit.Common.Utilities.Progress;
using Dendrit.Utils.Common.Messages;
using CalHydraConnect.Services;
using CalHydraConnect.DimensioningService.Utils;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;

namespace CalHydraConnect.DimensioningService.DimensioningServices
{
	abstract class DimensioningService
	{
		/// <summary>
		/// Label for the kind of component a subclass sizes; the elbow service returns a fixed
		/// string.
		/// </summary>
		public abstract string ZuDimensionierenderBauteilTyp { get; }

		public event EventHandler<ProgressEventArgs> ProgressChanged;

		/// <summary>
		/// The elbow subclass keeps going after a failed fitting and returns false if any fitting
		/// could not be fully adjusted.
		/// </summary>
		public abstract bool Execute(PipingSystem pipingSystem);

		protected void OnProgressChanged(ProgressEventArgs args)
			=> ProgressChanged?.Invoke(this, args);

		/// <summary>
		/// Resolves the instance parameter bound to a connector property such as diameter or
		/// radius. It takes the first End connector, reads its family connector info, maps the
		/// built-in parameter to the associated family parameter id and looks that up as a
		/// ParameterElement. Any step that finds nothing returns null, so callers can try another
		/// parameter.
		/// </summary>
		protected Parameter GetAssociatedParameter(FamilyInstance familyInstance, BuiltInParameter connectorParameter)
		{
			// MEPModel is null for instances without MEP data; only End connectors are considered.
			var connector = familyInstance.MEPModel?.ConnectorManager.Connectors.Cast<Connector>()
				.FirstOrDefault(x => x.ConnectorType == ConnectorType.End);
			if (connector == null)
				return null;
			if (!(connector.GetMEPConnectorInfo() is MEPFamilyConnectorInfo info))
				return null;

			var parameterid = info.GetAssociateFamilyParameterId(new ElementId(connectorParameter));
			// InvalidElementId means the connector property is not driven by any family parameter.
			if (parameterid == ElementId.InvalidElementId)
				return null;

			if (!(familyInstance.Document.GetElement(parameterid) is ParameterElement parameter))
				return null;

			var definition = parameter.GetDefinition();

			return familyInstance.get_Parameter(definition);
		}

		/// <summary>
		/// Returns false when no material (werkstoff) is recorded for the handle; otherwise defers
		/// to the material overload.
		/// </summary>
		protected bool SetPipeTypeToFamilyInstance(Document document,
			Dictionary<CadHandle, string> cadHandleWerkstoffDict,
			Dictionary<string, PipeType> calHydraToRevitPipeTypeDict, CadHandle cadHandle,
			FamilyInstance familyInstance, RoutingPreferenceRuleGroupType routingPreferenceRuleGroupType, int nennweite)
		{
			return cadHandleWerkstoffDict.TryGetValue(cadHandle, out var werkstoff) &&
				SetPipeTypeToFamilyInstance(document, calHydraToRevitPipeTypeDict, werkstoff, familyInstance,
					routingPreferenceRuleGroupType, nennweite);
		}

		/// <summary>
		/// Returns true when the material has no mapped pipe type or no rule matches. Rules are
		/// tried in index order and the first successful type change ends the search. A matching
		/// rule whose family cannot be applied sets result to false, and this stays false even if a
		/// later rule succeeds.
		/// </summary>
		protected bool SetPipeTypeToFamilyInstance(Document document,
			Dictionary<string, PipeType> calHydraToRevitPipeTypeDict, string werkstoff,
			FamilyInstance familyInstance, RoutingPreferenceRuleGroupType routingPreferenceRuleGroupType, int nennweite)
		{
			var result = true;
			if (calHydraToRevitPipeTypeDict.TryGetValue(werkstoff, out var pipeType))
			{
				var routingPreferenceRuleManager = pipeType.RoutingPreferenceManager;
				var numberOfRules = routingPreferenceRuleManager.GetNumberOfRules(routingPreferenceRuleGroupType);
				for (var i = 0; i != numberOfRules; i++)
				{
					//get first valid preference rule
					var rule = routingPreferenceRuleManager.GetRule(routingPreferenceRuleGroupType, i);
					// Rules whose part is not a FamilySymbol are skipped.
					if (document.GetElement(rule.MEPPartId) is FamilySymbol ruleFamilySymbol)
					{
						var familyName = ruleFamilySymbol.FamilyName;

						if (GetIsRuleForNennweite(nennweite, rule))
						{
							if (ChangeTypeId(document, familyInstance, familyName))
								break;
							else
								result = false;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Only the first criterion is checked, and only when it is a PrimarySizeCriterion. Sizes
		/// are converted from feet to millimetres and the range is half-open; for example, a rule
		/// from 15 to 22 mm accepts 15 and 20 but not 22.
		/// </summary>
		private bool GetIsRuleForNennweite(int nennweite, RoutingPreferenceRule routingRule)
		{
			if (!(routingRule.GetCriterion(0) is PrimarySizeCriterion sizeCriterion))
			{
				return false;
			}

			// Bounds at or beyond ±1e30 are treated as an unbounded rule that matches any size.
			if (sizeCriterion.MinimumSize <= -1e30 && sizeCriterion.MaximumSize >= 1e30)
			{
				return true;
			}

			var minimumSize = sizeCriterion.MinimumSize * DimensioningTools.MillimetersPerFoot;
			var maximumSize = sizeCriterion.MaximumSize * DimensioningTools.MillimetersPerFoot;

			return (nennweite >= minimumSize && nennweite < maximumSize);
		}

		/// <summary>
		/// Returns false if the current type cannot be read or no valid type belongs to the family.
		/// Otherwise it switches to the first matching type in GetValidTypes order.
		/// </summary>
		private bool ChangeTypeId(Document document, FamilyInstance familyInstance, string familyName)
		{
			if (!(document.GetElement(familyInstance.GetTypeId()) is ElementType currentElementType))
				return false;

			var result = true;
			var validTypesIds = familyInstance.GetValidTypes();
			ElementId newTypeId = null;

			foreach (var typeId in validTypesIds)
			{
				if (document.GetElement(typeId) is ElementType elementType &&
				    elementType.FamilyName == familyName)
				{
					newTypeId = typeId;
					break;
				}
			}

			if (newTypeId != null)
				familyInstance.ChangeTypeId(newTypeId);
			else
				result = false;

			return result;
		}
	}
}
