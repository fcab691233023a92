/*
 * Registers creators for two quick-fix types with the base factory. Every FlipQuickFix it creates
 * shares one transaction handler and the Revit external event built around it, while
 * ShowElementsQuickFix receives the UI application.
 */
using Autodesk.Revit.UI;
using CalHydraConnect.QuickFixes;
using CalHydraConnect.Transactions;
using Dendrit.Ui.Messages.QuickFixes;

namespace CalHydraConnect.QuickFixes
{
    internal class RevitQuickFixFactory : QuickFixFactory
    {
        public RevitQuickFixFactory(UIApplication uiApplication)
        {
            TransactionEventHandler eventHandler = new();
            ExternalEvent externalEvent = ExternalEvent.Create(eventHandler);

            RegisterQuickFixCreator(typeof(ShowElementsQuickFix), () => new ShowElementsQuickFix(uiApplication));
            RegisterQuickFixCreator(typeof(FlipQuickFix), () => new FlipQuickFix(eventHandler, externalEvent));
        }
    }
}
