/*
 * Revit command that shows the shared MessagesToolView and then refreshes its message list. The
 * view lives in a static property that must be assigned beforehand.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using CalHydraConnect.Views.Messages;
using Dendrit.Api.CalHydra.IPC.MessageCollectionChanged;

namespace CalHydraConnect.Commands;

[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
public class ShowMessagesToolViewCommand : IExternalCommand
{
    public static MessagesToolView MessagesToolView { get; set; }

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        return ShowMessages(commandData.Application);
    }

    /// <summary>
    /// Static, so other code can open the messages view with only a UIApplication and no command
    /// data.
    /// </summary>
    public static Result ShowMessages(UIApplication uiApplication)
    {
        MessagesToolView.Show(uiApplication);
        // The cast selects the UpdateMessages overload that takes
        // MessageCollectionChangedEventArgs. The argument is null because no collection-change
        // event started this refresh.
        MessagesToolView.UpdateMessages((MessageCollectionChangedEventArgs)null);
        return Result.Succeeded;
    }
}
