/*
 * Sizes the elbow fittings of a piping system from calculated components. For each elbow not in
 * the ignore set, two CAD handles are built from the element id and both are resolved to
 * components. The one with the larger nominal diameter decides the size. Depending on the two
 * constructor flags, that diameter is written to the fitting's connector parameter, and the
 * fitting type is switched using the elbow routing rules of the pipe type mapped to that
 * component's material. Failures only lower the returned flag; the loop continues.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Extensions;
using CalHydraConnect.DimensioningService.Extensions;
using CalHydraConnect.DimensioningService.RevitApiAbstraction;
using CalHydraConnect.Services;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.DimensioningService.DimensioningServices
{
	class ElbowDimensioningService : DimensioningService
	{
		private readonly bool _adjustPipeDimensions;
		private readonly bool _adjustPipeTypes;
		/// <summary>
		/// Numeric element ids; elbows listed here are left untouched.
		/// </summary>
		private readonly HashSet<long> _elementIdsToIgnore;
		private readonly IMessageCollection _messageCollection;
		private readonly Dictionary<CadHandle, string> _cadHandleWerkstoffDict;
		private readonly Dictionary<string, PipeType> _calHydraToRevitPipeTypeDict;
		/// <summary>
		/// Calculated components keyed by CAD handle; an elbow needs entries for both of its
		/// handles to be processed.
		/// </summary>
		private readonly IDictionary<CadHandle, Component> _componentsDictionary;
		private readonly Document _document;

		public override string ZuDimensionierenderBauteilTyp => "Winkel";

		public ElbowDimensioningService(Document document, IDictionary<CadHandle, Component> componentsDictionary,
			Dictionary<string, PipeType> calHydraToRevitPipeTypeDict, Dictionary<CadHandle, string> cadHandleWerkstoffDict,
			bool adjustPipeDimensions, bool adjustPipeTypes, HashSet<long> elementIdsToIgnore, IMessageCollection messageCollection)
		{
			_document = document;
			_componentsDictionary = componentsDictionary;
			_calHydraToRevitPipeTypeDict = calHydraToRevitPipeTypeDict;
			_cadHandleWerkstoffDict = cadHandleWerkstoffDict;
			_adjustPipeDimensions = adjustPipeDimensions;
			_adjustPipeTypes = adjustPipeTypes;
			_elementIdsToIgnore = elementIdsToIgnore;
			_messageCollection = messageCollection;
		}

		public override bool Execute(PipingSystem pipingSystem)
		{
			// ToArray evaluates the elbow filter once, before any type changes in the loop.
			var fittingFamilyInstances = pipingSystem
				.GetFamilyInstances()
				.Where(fi => fi.MEPModel is MechanicalFitting fitting &&
				             fitting.PartType == PartType.Elbow)
				.ToArray();

			var result = true;

			foreach (var fitting in fittingFamilyInstances)
			{
				if (_elementIdsToIgnore.Contains(fitting.Id.GetValue()))
					continue;

				// Keys are the element id string plus a suffix; for example, id 12345 gives
				// 12345*1 and 12345*2.
				var idStr = fitting.Id.ToString();
				var key1 = idStr + "*1";
				var key2 = idStr + "*2";

				var componentTuples = new[] { new CadHandle(key1), new CadHandle(key2) }
					.Select(x => new
					{
						Component = x.TryConvertToComponent(_componentsDictionary),
						CadHandle = x
					})
					.ToArray();

				// Elbows missing either component are skipped and do not count as failures.
				if (componentTuples.Any(x => x.Component == null))
					continue;

				// The larger nominal diameter wins, for example 20 and 25 picks the 25 component.
				// On a tie the *1 handle is kept, because OrderByDescending is stable.
				var mostDominantComponent = componentTuples
					.OrderByDescending(x => x.Component.Nennweite)
					.First();

				var nennweite = mostDominantComponent.Component.Nennweite;

				if (_adjustPipeDimensions)
				{
					// Diameter is tried first. Otherwise the radius parameter gets half the value,
					// so nennweite 20 mm sets a 10 mm radius. Both are converted to Revit internal
					// feet.
					var diameterParameter = GetAssociatedParameter(fitting, BuiltInParameter.CONNECTOR_DIAMETER);
					if (diameterParameter != null)
					{
						var diameterInternal = UnitUtils.ConvertToInternalUnits(nennweite, UnitTypeId.Millimeters);
						if (!diameterParameter.Set(diameterInternal))
							result = false;
					}
					else
					{
						var radiusParameter =
							GetAssociatedParameter(fitting, BuiltInParameter.CONNECTOR_RADIUS);
						var radiusInternal = UnitUtils.ConvertToInternalUnits(nennweite / 2d, UnitTypeId.Millimeters);
						// A missing radius parameter counts as a failure, unlike a missing
						// component.
						if (radiusParameter == null || !radiusParameter.Set(radiusInternal))
							result = false;
					}
				}

				// Uses the dominant component's handle so the material lookup matches the chosen
				// diameter.
				if (_adjustPipeTypes &&
				    !SetPipeTypeToFamilyInstance(_document, _cadHandleWerkstoffDict, _calHydraToRevitPipeTypeDict,
					    mostDominantComponent.CadHandle, fitting, RoutingPreferenceRuleGroupType.Elbows, nennweite))
				{
					result = false;
				}
			}

			return result;
		}
	}
}
