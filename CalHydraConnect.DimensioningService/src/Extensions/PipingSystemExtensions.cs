/*
 * Lists the pipes, flex pipes and family instances of a piping system. They come either from its
 * PipingNetwork or, when Globals.Instance.UseCache is set, from static dictionaries keyed by
 * system id. Each dictionary is rebuilt from a document-wide collector only when its Clear flag in
 * Globals is true, and the flag is then reset. Callers must therefore set that flag before the
 * first cached call and whenever the model changes. Cached lists are returned as stored, and a
 * system absent from a dictionary yields an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Dendrit.Utils.Common;

namespace CalHydraConnect.DimensioningService.Extensions
{
	public static class PipingSystemExtensions
	{
		/// <summary>
		/// Static, so shared by every call and every system until the next rebuild.
		/// </summary>
		private static Dictionary<ElementId, List<Pipe>> _pipeSystemDict;

		private static Dictionary<ElementId, List<FlexPipe>> _flexPipeSystemDict;

		private static Dictionary<ElementId, List<FamilyInstance>> _familyInstanceDict;

		public static IEnumerable<Pipe> GetPipes(this PipingSystem pipingSystem)
		{
			// Without the cache, only pipes whose MEPSystem id equals this system's id are kept.
			return Globals.Instance.UseCache
				? pipingSystem.GetPipesFromCache()
				: pipingSystem.PipingNetwork.OfType<Pipe>()
					.Where(p => p.MEPSystem?.Id == pipingSystem.Id);
		}

		public static IEnumerable<FlexPipe> GetFlexPipes(this PipingSystem pipingSystem)
		{
			return Globals.Instance.UseCache
				? pipingSystem.GetFlexPipesFromCache()
				: pipingSystem.PipingNetwork.OfType<FlexPipe>()
					.Where(p => p.MEPSystem?.Id == pipingSystem.Id);
		}

		public static IEnumerable<FamilyInstance> GetFamilyInstances(this PipingSystem pipingSystem)
		{
			// Uncached, every family instance in the network is returned without a system check,
			// unlike GetPipingSystemFamilyInstances.
			return Globals.Instance.UseCache
				? pipingSystem.GetFamilyInstancesFromCache()
				: pipingSystem.PipingNetwork.OfType<FamilyInstance>();
		}

		/// <summary>
		/// Uncached, keeps instances with at least one connector in this system; the cached path
		/// returns the same per-system list as GetFamilyInstances.
		/// </summary>
		public static IEnumerable<FamilyInstance> GetPipingSystemFamilyInstances(this PipingSystem pipingSystem)
		{
			return Globals.Instance.UseCache
				? pipingSystem.GetFamilyInstancesFromCache()
				: pipingSystem.PipingNetwork.OfType<FamilyInstance>()
					.Where(fi =>
						fi.MEPModel?.ConnectorManager?.Connectors?.OfType<Connector>()
							.Any(c => c.MEPSystem?.Id == pipingSystem.Id) == true);
		}

		public static IEnumerable<Pipe> GetPipesFromCache(this PipingSystem pipingSystem)
		{
			// The flag is reset first so later calls reuse the rebuilt dictionary.
			if (Globals.Instance.ClearPipeSystemDict)
			{
				Globals.Instance.ClearPipeSystemDict = false;
				_pipeSystemDict = new Dictionary<ElementId, List<Pipe>>();

				var pipes = new FilteredElementCollector(pipingSystem.Document)
					.OfClass(typeof(Pipe))
					.Cast<Pipe>();

				foreach (var pipe in pipes)
				{
					// Pipes not assigned to any system are not cached.
					if (pipe.MEPSystem == null)
						continue;

					var id = pipe.MEPSystem.Id;

					if (!_pipeSystemDict.TryGetValue(id, out List<Pipe> pipesForSystem))
					{
						var list = new List<Pipe> { pipe };
						_pipeSystemDict.Add(id, list);
					}
					else
					{
						pipesForSystem.Add(pipe);
					}
				}
			}

			// Systems with no pipes have no entry, hence the empty fallback.
			return _pipeSystemDict.TryGetValue(pipingSystem.Id, out List<Pipe> systemPipes) ? systemPipes : Enumerable.Empty<Pipe>();
		}

		public static IEnumerable<FlexPipe> GetFlexPipesFromCache(this PipingSystem pipingSystem)
		{
			if (Globals.Instance.ClearFlexPipeSystemDict)
			{
				Globals.Instance.ClearFlexPipeSystemDict = false;
				_flexPipeSystemDict = new Dictionary<ElementId, List<FlexPipe>>();

				var pipes = new FilteredElementCollector(pipingSystem.Document)
					.OfClass(typeof(FlexPipe))
					.Cast<FlexPipe>();

				foreach (var pipe in pipes)
				{
					if (pipe.MEPSystem == null)
						continue;

					var id = pipe.MEPSystem.Id;

					if (!_flexPipeSystemDict.TryGetValue(id, out var pipesForSystem))
					{
						var list = new List<FlexPipe> { pipe };
						_flexPipeSystemDict.Add(id, list);
					}
					else
					{
						pipesForSystem.Add(pipe);
					}
				}
			}

			return _flexPipeSystemDict.TryGetValue(pipingSystem.Id, out var systemPipes) ? systemPipes : Enumerable.Empty<FlexPipe>();
		}

		/// <summary>
		/// Each family instance is stored under at most one system, tracked by addedFiIds, even
		/// when its connectors belong to several systems.
		/// </summary>
		public static IEnumerable<FamilyInstance> GetFamilyInstancesFromCache(this PipingSystem pipingSystem)
		{
			if (Globals.Instance.ClearFamilyInstanceDict)
			{
				Globals.Instance.ClearFamilyInstanceDict = false;
				_familyInstanceDict = new Dictionary<ElementId, List<FamilyInstance>>();
				var addedFiIds = new HashSet<ElementId>();

				var familyInstances = new FilteredElementCollector(pipingSystem.Document)
					.OfClass(typeof(FamilyInstance))
					.Cast<FamilyInstance>();

				foreach (var fi in familyInstances)
				{
					var connectors = fi.MEPModel?.ConnectorManager?.Connectors;
					if (connectors == null)
						continue;

					var connectorSystemIds = connectors
						.Cast<Connector>()
						.Where(connector => connector.MEPSystem != null)
						.Select(connector => connector.MEPSystem.Id)
						.ToList();
					// Systems that appear on more than one of the instance's connectors come
					// first, so the instance goes to such a system. For example, a tee with two
					// connectors on system A and one on B is stored under A. Ties keep connector
					// order.
					var orderedConnectorSystemIds = connectorSystemIds
						.OrderByDescending(x => connectorSystemIds.Count(y => y == x) > 1);
					foreach (var id in orderedConnectorSystemIds)
					{
						// A system seen for the first time always gets an entry, left empty if the
						// instance is already placed, so later instances can be appended.
						if (!_familyInstanceDict.TryGetValue(id, out var fisForSystem))
						{
							var list = new List<FamilyInstance>();
							if (!addedFiIds.Contains(fi.Id))
							{
								list.Add(fi);
								addedFiIds.Add(fi.Id);
							}

							_familyInstanceDict.Add(id, list);
						}
						else if (addedFiIds.Add(fi.Id))
						{
							// addedFiIds.Add returns false for an instance already placed, which
							// keeps it out of a second system's list.
							fisForSystem.Add(fi);
						}
					}
				}
			}

			return _familyInstanceDict.TryGetValue(pipingSystem.Id, out var fis) ? fis : Enumerable.Empty<FamilyInstance>();
		}
	}
}
