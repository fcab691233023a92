/*
 * Writes a CalHydra calculation result back into the active Revit document. It builds lookup
 * tables from the result's sections and components, hands them to replacement, dimensioning,
 * insulation, labeling and parameter-transfer services, and runs those services in a fixed order
 * inside one Revit transaction. Pipes, flex pipes, elbows and junctions are dimensioned for every
 * piping system before transitions get a second pass, and each pass has its own sub-transaction.
 * All progress goes out through one ProgressChanged event, and any exception rolls back the whole
 * transaction before it is rethrown.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using CalHydraConnect.DimensioningService.DimensioningServices;
using CalHydraConnect.DimensioningService.InsulationServices;
using CalHydraConnect.DimensioningService.LabelingServices;
using CalHydraConnect.DimensioningService.ParameterTransferServices;
using CalHydraConnect.DimensioningService.ReplacementServices;
using CalHydraConnect.DimensioningService.Utils;
using CalHydraConnect.Services.Dimensioning;
using Dendrit.Api.CalHydra;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Extensions;
using Dendrit.Common.Utilities.Progress;
using Dendrit.Labeling.Data;
using Dendrit.Utils.Common.Messages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalHydraConnect.DimensioningService
{
    public class RevitCalculationResultTransferService
    {
        private readonly ILabelingTemplate _beschriftungsVorlage;
        private readonly Document _doc;
        /// <summary>
        /// Its flags decide which steps run: AdjustPipeTypes, AdjustPipeDimensions,
        /// ExchangeComponents, AdjustPipeInsulations, DoLabeling and DoParameterTransfer.
        /// </summary>
        private readonly PipeTypeMapping _pipeTypeMapping;
        private readonly IParameterMapping _selectedParameterMapping;
        /// <summary>
        /// Passed unchanged to LabelingService.Execute.
        /// </summary>
        private readonly Func<Document, string> _getLocalRevitFullFileName;
        private readonly CalculationResult _tradeCalculationResult;
        /// <summary>
        /// May be any enumerable, so TransferCalculationResultToRevit copies it to an array once
        /// and reuses that array for every step.
        /// </summary>
        private readonly IEnumerable<PipingSystem> _tradePipingSystems;
        private readonly UIApplication _uiApplication;
        private readonly CalHydraTrade _trade;

        public RevitCalculationResultTransferService(UIApplication uiApplication, CalHydraTrade trade,
            IEnumerable<PipingSystem> tradePipingSystems, CalculationResult tradeCalculationResult,
            PipeTypeMapping pipeTypeMapping, ILabelingTemplate beschriftungsVorlage,
            IParameterMapping selectedParameterMapping, IMessageCollection messageCollection,
            Func<Document, string> getLocalRevitFullFileName)
        {
            _uiApplication = uiApplication;
            _trade = trade;
            // The document is fixed at construction, so the active document at that moment is the
            // one written to, even if the user switches documents later.
            _doc = uiApplication.ActiveUIDocument.Document;
            _uiApplication = uiApplication;
            _tradePipingSystems = tradePipingSystems;
            _tradeCalculationResult = tradeCalculationResult;
            _pipeTypeMapping = pipeTypeMapping;
            _beschriftungsVorlage = beschriftungsVorlage;
            _selectedParameterMapping = selectedParameterMapping;
            _getLocalRevitFullFileName = getLocalRevitFullFileName;
            this.MessageCollection = messageCollection;
        }

        /// <summary>
        /// The same collection is handed to every service created here, so all of their messages
        /// gather in one place.
        /// </summary>
        public IMessageCollection MessageCollection { get; }

        /// <summary>
        /// Nested progress is reported with the enclosing top-level step's arguments, which carry
        /// the nested state as sub-progress.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Returns false if a dimensioning pass or the insulation step reports failure, but the
        /// remaining steps still run and the transaction is still committed. Elements in
        /// elementIdsToIgnore are passed to every service that accepts them.
        /// </summary>
        public bool TransferCalculationResultToRevit(HashSet<long> elementIdsToIgnore)
        {
            var result = true;

            // The cast reuses an existing array; any other sequence is enumerated only once here.
            var tradePipingSystems = _tradePipingSystems as PipingSystem[] ?? _tradePipingSystems.ToArray();
            var allSections = _tradeCalculationResult.Sections;
            var componentsDictionary = _tradeCalculationResult.GetComponentsDictionary();

            // Pipe type and material lookups are only needed when pipe types are adjusted;
            // otherwise the services receive null.
            var pipeTypeDictionary = _pipeTypeMapping.AdjustPipeTypes
                ? DimensioningTools.CreatePipeTypeDictionary(_doc, _pipeTypeMapping.PipeTypeMappingItems)
                : null;

            var materialDictionary = _pipeTypeMapping.AdjustPipeTypes ? DimensioningTools.CreateWerkstoffDictionary(allSections) : null;

            // Always built, because the transition, insulation and parameter-transfer steps all
            // look up sections by CAD handle.
            var sectionDictionary = DimensioningTools.CreateSectionDictionary(allSections);

            var pipeAccessoryService =
                new PipeAccessoriesReplacementService(_doc, componentsDictionary, elementIdsToIgnore, MessageCollection);

            var pipeDimensioningService = new PipeDimensioningService(componentsDictionary, pipeTypeDictionary, materialDictionary
                , _pipeTypeMapping.AdjustPipeDimensions, _pipeTypeMapping.AdjustPipeTypes, elementIdsToIgnore,
                MessageCollection);
            var flexPipeDimensioningService = new FlexPipeDimensioningService(componentsDictionary,
                _pipeTypeMapping.AdjustPipeDimensions, elementIdsToIgnore, MessageCollection);
            var elbowDimensioningService = new ElbowDimensioningService(_doc, componentsDictionary, pipeTypeDictionary, materialDictionary
                , _pipeTypeMapping.AdjustPipeDimensions, _pipeTypeMapping.AdjustPipeTypes, elementIdsToIgnore,
                MessageCollection);
            var junctionDimensioningService = new JunctionDimensioningService(_doc, componentsDictionary, pipeTypeDictionary, materialDictionary,
                _pipeTypeMapping.AdjustPipeTypes, elementIdsToIgnore, MessageCollection);
            var transitionDimensioningService = new TransitionDimensioningService(_doc, pipeTypeDictionary, materialDictionary,
                sectionDictionary, _pipeTypeMapping.AdjustPipeTypes, elementIdsToIgnore, MessageCollection);

            // Transitions are left out of this first pass and run in a separate pass after it.
            var dimensioningServices = new DimensioningServices.DimensioningService[]
            {
                pipeDimensioningService, flexPipeDimensioningService, elbowDimensioningService, junctionDimensioningService
            };

            // Stays null unless components are exchanged, and null skips the replacement step
            // inside the transaction.
            PipeAccessoriesReplacementService.FamilyInfo[] requiredFamilies = null;
            if (_pipeTypeMapping.ExchangeComponents)
            {
                // Runs before the main transaction starts.
                requiredFamilies = pipeAccessoryService.LoadRequiredFamilies();
            }

            // When labeling is off, existing label parameters are cleared before the transaction
            // opens, so a later rollback does not undo the clearing.
            if (!_pipeTypeMapping.DoLabeling)
            {
                var labelingService = new LabelingService();
                labelingService.ClearLabelParameters(_uiApplication);
            }

            using (var transaction = new Transaction(_doc, "mainTransaction"))
            {
                transaction.Start();
                // Step indices 0 to 6 are reported against this total.
                const int totalStepProgress = 6;
                ProgressEventArgs progress;
                try
                {
                    progress = OnProgressChanged(totalStepProgress, 0, "Rohrzubehör anpassen");

                    if (requiredFamilies != null)
                    {
                        pipeAccessoryService.ReplacePipeAccessories(requiredFamilies);
                    }

                    progress = OnProgressChanged(totalStepProgress, 1, "Dimensioniere Rohre, Winkel, T-Stücke");

                    // A failed pass only clears the result flag; the following steps still run.
                    if (!ExecuteDimensioningServices(_doc, tradePipingSystems, dimensioningServices, progress))
                    {
                        result = false;
                    }

                    DimensioningServices.DimensioningService[] dimensioningServicesWithTransitions =
                        {transitionDimensioningService};

                    progress = OnProgressChanged(totalStepProgress, 2, "Dimensioniere Reduzierstücke");
                    // Runs only after the first pass has finished for every piping system.
                    if (!ExecuteDimensioningServices(_doc, tradePipingSystems, dimensioningServicesWithTransitions,
                            progress))
                    {
                        result = false;
                    }

                    var insulationService = new PipeSystemsInsulationService(componentsDictionary,
                        sectionDictionary);
                    // The lambda captures the variable progress, not its current value, so once
                    // step 3 reassigns it the insulation's sub-progress is attached to that step.
                    insulationService.ProgressChanged += (s, e) =>
                    {
                        progress.SetSubProgress(e);
                        ProgressChanged?.Invoke(this, progress);
                    };

                    if (_pipeTypeMapping.AdjustPipeInsulations)
                    {
                        progress = OnProgressChanged(totalStepProgress, 3, "Dimensioniere Dämmungen");

                        if (!insulationService.AddInsulation(_doc, _tradeCalculationResult, tradePipingSystems,
                                elementIdsToIgnore))
                        {
                            result = false;
                        }
                    }

                    var labelingService = new LabelingService();
                    if (_pipeTypeMapping.DoLabeling)
                    {
                        labelingService.Execute(_uiApplication, tradePipingSystems, componentsDictionary, _tradeCalculationResult,
                            _beschriftungsVorlage, _getLocalRevitFullFileName);
                    }

                    progress = OnProgressChanged(totalStepProgress, 5, "Aktualisiere Beschriftungsparameter");

                    if (_pipeTypeMapping.DoParameterTransfer)
                    {
                        var parameterTransferService = new ParameterTransferService();
                        parameterTransferService.Execute(_uiApplication, tradePipingSystems, componentsDictionary, sectionDictionary,
                            _selectedParameterMapping, elementIdsToIgnore);
                        var areaTransferService = new AreaTransferService();
                        areaTransferService.Execute(_doc, _trade, _tradeCalculationResult);
                    }

                    progress = OnProgressChanged(totalStepProgress, 6, "Dimensionierung abgeschlossen");

                    // Committed only after every step has run without an exception.
                    transaction.Commit();
                }
                catch
                {
                    // Rolls back everything, including committed sub-transactions, and rethrows
                    // the original exception.
                    transaction.RollBack();
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Without a parent, creates top-level progress, raises it and returns it. With a parent,
        /// creates a child under it and raises the event with the parent, so listeners always
        /// receive the top-level object. The child is returned for deeper nesting. For example,
        /// step 1 with four systems at system 2 creates child (4, 2) and raises step 1's arguments.
        /// </summary>
        protected ProgressEventArgs OnProgressChanged(int total, int current, string message,
            ProgressEventArgs parentProgress = null)
        {
            var progress = parentProgress == null
                ? new ProgressEventArgs(total, current, message, true)
                : parentProgress.CreateSubProgress(total, current, message, true);
            ProgressChanged?.Invoke(this, parentProgress ?? progress);
            return progress;
        }

        private bool ExecuteDimensioningServices(
            Document doc
            , PipingSystem[] tradePipingSystems
            , DimensioningServices.DimensioningService[] dimensioningServices, ProgressEventArgs parentProgress)
        {
            // One sub-transaction per pass, nested in the caller's main transaction; an exception
            // rolls back just this pass before it is rethrown.
            using var subTransaction = new SubTransaction(doc);
            subTransaction.Start();
            try
            {
                var result = true;
                var overallPipingSystemsCount = tradePipingSystems.Length;
                var pipingSystemCounter = 0;
                foreach (var tradePipingSystem in tradePipingSystems)
                {
                    // The pre-increment makes the first system report 1 of N and the last system N
                    // of N.
                    var tradePipingSystemProgress = OnProgressChanged(overallPipingSystemsCount,
                        ++pipingSystemCounter, "Dimensioniere " + tradePipingSystem.SystemType, parentProgress);

                    foreach (var dimensioningService in dimensioningServices)
                    {
                        // The handler reports to this system's progress and is removed again after
                        // the service ran, so the next system does not add a second one.
                        EventHandler<ProgressEventArgs> progressHandler = (s, e) =>
                        {
                            tradePipingSystemProgress.SetSubProgress(e);
                            ProgressChanged?.Invoke(this, parentProgress);
                        };
                        dimensioningService.ProgressChanged += progressHandler;

                        // A failing service only clears the result; the other services and systems
                        // still run.
                        if (!dimensioningService.Execute(tradePipingSystem))
                        {
                            result = false;
                        }

                        dimensioningService.ProgressChanged -= progressHandler;
                    }
                }

                subTransaction.Commit();
                return result;
            }
            catch
            {
                subTransaction.RollBack();
                throw;
            }
        }
    }
}
