using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.DimensioningService.Extensions;
using CalHydraConnect.DimensioningService.RevitApiAbstraction;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Common.Utilities.Progress;

namespace CalHydraConnect.DimensioningService.InsulationServices
{
    /// <summary>
    /// Gives each calculated pipe the insulation thickness of its first section: its insulation is
    /// created with the document's first pipe insulation type, changed, or deleted for thickness 0.
    /// </summary>
    internal class PipeSystemsInsulationService
    {
        private readonly IDictionary<CadHandle, Component> _componentsDictionary;
        private readonly Dictionary<CadHandle, List<Section>> _cadHandleSectionDict;

        public PipeSystemsInsulationService(IDictionary<CadHandle, Component> componentsDictionary, Dictionary<CadHandle, List<Section>> cadHandleSectionDict)
        {
            _componentsDictionary = componentsDictionary;
            _cadHandleSectionDict = cadHandleSectionDict;
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Needs an open transaction. Returns false when a pipe needs insulation but the document
        /// has no insulation type.
        /// </summary>
        public bool AddInsulation(Document document, CalculationResult calculationResult, PipingSystem[] tradePipingSystems, HashSet<long> elementIdsToIgnore)
        {
            var result = true;
            var insulationType = new FilteredElementCollector(document).OfClass(typeof(PipeInsulationType)).FirstOrDefault();
            var pipes = tradePipingSystems.SelectMany(s => s.GetPipes()).Where(p => !elementIdsToIgnore.Contains(p.Id.GetValue())).ToArray();
            for (var i = 0; i < pipes.Length; i++)
            {
                ProgressChanged?.Invoke(this, new ProgressEventArgs(pipes.Length, i + 1, "Dämmung " + pipes[i].Id, true));

                var cadHandle = new CadHandle(pipes[i].Id.ToString());
                if (!_componentsDictionary.ContainsKey(cadHandle) || !_cadHandleSectionDict.TryGetValue(cadHandle, out var sections))
                {
                    continue;
                }

                var thickness = UnitUtils.ConvertToInternalUnits(sections.First().Daemmdicke, UnitTypeId.Millimeters);
                var insulation = InsulationLiningBase.GetInsulationIds(document, pipes[i].Id).Select(document.GetElement).OfType<PipeInsulation>().FirstOrDefault();
                if (thickness <= 0)
                {
                    if (insulation != null)
                    {
                        document.Delete(insulation.Id);
                    }
                }
                else if (insulation != null)
                {
                    insulation.Thickness = thickness;
                }
                else if (insulationType != null)
                {
                    PipeInsulation.Create(document, pipes[i].Id, insulationType.Id, thickness);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
    }
}
