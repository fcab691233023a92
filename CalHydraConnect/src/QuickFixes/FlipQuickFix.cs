using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalHydraConnect.Properties;
using CalHydraConnect.Services;
using CalHydraConnect.Transactions;
using Dendrit.Ui.Messages.QuickFixes;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.QuickFixes
{
    /// <summary>
    /// Turns the elements of a message that are built in against the flow; the flip runs through
    /// the external event, in the host's API context.
    /// </summary>
    internal class FlipQuickFix : QuickFix
    {
        private readonly TransactionEventHandler _eventHandler;
        private readonly ExternalEvent _externalEvent;

        public FlipQuickFix(TransactionEventHandler eventHandler, ExternalEvent externalEvent)
        {
            _eventHandler = eventHandler;
            _externalEvent = externalEvent;
        }

        public override string Title => Resources.QuickFix_Umdrehen;

        public override bool CanFix(Message message)
        {
            return message.Code == MessageCodes.FlowDirection && message.ElementIds.Any();
        }

        public override void Fix(Message message)
        {
            _eventHandler.Enqueue(app =>
            {
                var document = app.ActiveUIDocument.Document;
                foreach (var id in message.ElementIds.Where(id => long.TryParse(id, out _)))
                {
                    var element = document.GetElement(new ElementId(long.Parse(id)));
                    if (element != null)
                    {
                        MepModelFlipService.TryFlipElement(document, element);
                    }
                }
            });
            _externalEvent.Raise();
        }
    }
}
