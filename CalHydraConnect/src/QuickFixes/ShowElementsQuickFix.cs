using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalHydraConnect.Properties;
using Dendrit.Ui.Messages.QuickFixes;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.QuickFixes
{
    /// <summary>
    /// Selects the elements of a message in the active document and shows them.
    /// </summary>
    internal class ShowElementsQuickFix : QuickFix
    {
        private readonly UIApplication _uiApplication;

        public ShowElementsQuickFix(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
        }

        public override string Title => Resources.QuickFix_ElementeAnzeigen;

        public override bool CanFix(Message message)
        {
            return message.ElementIds.Any();
        }

        public override void Fix(Message message)
        {
            var uiDocument = _uiApplication.ActiveUIDocument;
            var elementIds = message.ElementIds
                .Select(id => long.TryParse(id, out var value) ? new ElementId(value) : ElementId.InvalidElementId)
                .Where(id => uiDocument.Document.GetElement(id) != null)
                .ToList();
            uiDocument.Selection.SetElementIds(elementIds);
            uiDocument.ShowElements(elementIds);
        }
    }
}
