/*
 * Revit command that calls Show on the object returned by CalHydra() for this command's data, and
 * always reports success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using CalHydraConnect.Services;
using Autodesk.Revit.DB;
namespace CalHydraConnect.Commands;

[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
public class ShowCalHydraCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        commandData.CalHydra().Show();
        return Result.Succeeded;
    }

}
