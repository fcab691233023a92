/*
 * Transfers the CalHydra calculation result for the active trade into the open Revit document. It
 * fetches the result, then gets a valid pipe type mapping (possibly after a mapping dialog) and
 * the piping systems for the trade, and stops with Failed or Cancelled when any of these is
 * missing. It then runs RevitCalculationResultTransferService under a progress dialog, skipping
 * the given element ids, and hands the collected messages to the messages tool view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.UI;
using CalHydraConnect.Commands;
using CalHydraConnect.DimensioningService;
using CalHydraConnect.Properties;
using CalHydraConnect.Services.Dimensioning;
using CallHydraConnect.UpwConverter;
using Dendrit.Api.CalHydra;
using Dendrit.Common.UI.Progress;
using Dendrit.Common.Utilities.Progress;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.Services
{
    internal class Import2RevitService
    {
        /// <summary>
        /// Key under which the messages of each transfer run are handed to the messages tool view.
        /// </summary>
        public const string Import2RevitMessageCollectionId = "Import2Revit";

        public Result Execute(UIApplication uiApplication, CalHydraClient calHydraClient, HashSet<long> elementIdsToIgnore)
        {
            var trade = TradeSelector.Instance.ActiveTrade;
            var doc = uiApplication.ActiveUIDocument.Document;
            var calcResult = calHydraClient.GetCalculationResult(trade);
            // Writes back the trade read before the fetch; the setter returns early when the value
            // is unchanged, so change events fire only if the active trade differs after the call.
            TradeSelector.Instance.ActiveTrade = trade;
            if (calcResult == null || !calcResult.Sections.Any())
            {
                MessageBox.Show(Resources.Fehler_ImportAbbruchWeilKeinErgebnisVorliegt);
                return Result.Failed;
            }

            // The first attempt passes true. If no valid mapping results, the mapping dialog is
            // shown and a second attempt passes false, and failure at either step cancels.
            var pipeTypeMapping = calHydraClient.TryGetValidPipeTypeMapping(calcResult, true);
            if (pipeTypeMapping == null)
            {
                if (!calHydraClient.ShowPipeTypeMappingDialog(doc, trade))
                {
                    return Result.Cancelled;
                }

                pipeTypeMapping = calHydraClient.TryGetValidPipeTypeMapping(calcResult, false);
                if (pipeTypeMapping == null)
                {
                    return Result.Cancelled;
                }
            }

            // Only the piping systems of the active trade are handed to the transfer; a cancelled
            // pipe-system dialog cancels the transfer.
            var pipingSystems = calHydraClient.TryGetPipingSystemConverterItems(doc, trade)?.Select(i => i.PipingSystem).ToArray();
            if (pipingSystems == null)
            {
                return Result.Cancelled;
            }

            using (var progressDialog = new ProgressFactory(Ui.Properties.Resources.Import2RevitService_Execute_Übertragen___))
            {
                IMessageCollection messageCollection = new MessageCollection();
                
                var transferService = new RevitCalculationResultTransferService(
                    uiApplication,
                    trade,
                    pipingSystems,
                    calcResult,
                    pipeTypeMapping,
                    calHydraClient.LabelingTemplatesConfiguration.SelectedTemplate,
                    calHydraClient.ParameterMappingConfiguration.SelectedTemplate,
                    messageCollection, 
                    CalHydraClient.DocumentFilenameServices.GetLocalRevitFullFileName);
                // Progress reports from the transfer drive the dialog; an aborted transfer ends in
                // ProgressAbortException, which is reported and returns Cancelled.
                transferService.ProgressChanged += (s, e) => progressDialog.SetProgress(e);
                try
                {
                    transferService.TransferCalculationResultToRevit(elementIdsToIgnore);
                }
                catch (ProgressAbortException)
                {
                    MessageBox.Show(Resources.CC_Abbruch_Ergebnis_Übertragung, Resources.CC_Ergebnis_Übertragung_Meldungstitel, MessageBoxButton.OK, MessageBoxImage.Information);
                    return Result.Cancelled;
                }
                finally
                {
                    // Runs on success, on abort and on any other exception, so the messages
                    // collected up to that point reach the tool view in every case.
                    ShowMessagesToolViewCommand.MessagesToolView.UpdateMessages(Import2RevitMessageCollectionId, messageCollection);
                }
            }

            return Result.Succeeded;
        }
    }
}
