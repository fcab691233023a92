// Stand-in for Autodesk's Revit UI API (RevitAPIUI.dll), written for this add-in: the host's
// dialogs, views and ribbon as far as the add-in calls them. There is no host window: a task
// dialog is written to the standard error output and answered with Close.
using System;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult
    {
        None,
        Ok,
        Cancel,
        Yes,
        No,
        Close,
    }

    public static class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.Error.WriteLine($"[{title}] {mainInstruction}");
            return TaskDialogResult.Close;
        }
    }
}
