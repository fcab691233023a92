/*
 * Revit command that asks for a numeric element id in a modal dialog. If the id names an element
 * in the active document, it selects that element and shows it in the view. A zero id or an id
 * with no matching element returns Failed.
 */
using System;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalHydraConnect.RevitApiAbstraction;

namespace CalHydraConnect.Commands;

[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
public class ShowIdCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var form = new ShowIdWindow();
        // Owning the WPF dialog by the process main window keeps it in front of Revit while it is
        // modal.
        var ptrWin = new IntPtr(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle.ToInt32());
        var helper = new WindowInteropHelper(form) { Owner = ptrWin };
        form.ShowDialog();
        // Zero comes from a cancelled dialog or from text that is not an integer, because
        // ShowIdWindow leaves Id at 0 in both cases.
        if (form.Id == 0) return Result.Failed;
        var document = commandData.Application.ActiveUIDocument;
        var elementId = RevitApiAbstraction.RevitApiAbstraction.CreateElementId(form.Id);
        if (document.Document.GetElement(elementId) == null) return Result.Failed;
        document.Selection.SetElementIds(new[] { ElementId.InvalidElementId });
        document.Selection.SetElementIds(new[] { elementId });
        document.ShowElements(new[] { elementId });
        return Result.Succeeded;
    }

}
