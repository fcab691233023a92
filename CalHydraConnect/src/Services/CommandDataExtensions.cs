using Autodesk.Revit.UI;

namespace CalHydraConnect.Services
{
    public static class CommandDataExtensions
    {
        /// <summary>
        /// The client of the active document.
        /// </summary>
        public static CalHydraClient CalHydra(this ExternalCommandData commandData)
        {
            return CalHydraClient.GetInstance(commandData.Application.ActiveUIDocument.Document);
        }
    }
}
