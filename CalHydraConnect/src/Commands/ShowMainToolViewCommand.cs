/*
 * Revit command that shows the shared MainToolView, which is held in a static property set from
 * outside this class.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using CalHydraConnect.Views.MainView;

namespace CalHydraConnect.Commands;

[Transaction(TransactionMode.Manual)]
public class ShowMainToolViewCommand : IExternalCommand
{
    /// <summary>
    /// Must be assigned before the command runs; otherwise Execute throws NullReferenceException.
    /// </summary>
    public static MainToolView MainToolView { get; set; }


    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        MainToolView.Show(commandData.Application);
        return Result.Succeeded;
    }
}
