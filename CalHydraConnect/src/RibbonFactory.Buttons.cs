using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace CalHydraConnect
{
    public partial class RibbonFactory
    {
        /// <summary>
        /// Adds a button that runs the command class named by commandName from the command
        /// assembly; without alwaysAvailable="true" the command is available only with a document.
        /// </summary>
        private void CreateButton(string imageDirectory, string commandAssembly, XElement item, RibbonPanel panel)
        {
            var buttonData = new PushButtonData(GetAttribute(item, ButtonNameAttribute), GetAttribute(item, DisplayNameAttribute),
                commandAssembly, GetAttribute(item, CommandNameAttribute))
            {
                ToolTip = GetAttribute(item, TooltipAttribute),
            };

            var image = GetAttribute(item, ImageAttribute);
            if (!string.IsNullOrEmpty(image))
            {
                buttonData.LargeImage = GetImage(imageDirectory, image);
            }

            if (GetAttribute(item, ButtonAlwaysAvailableAttribute) == "true")
            {
                buttonData.AvailabilityClassName = typeof(AlwaysAvailable).FullName;
            }

            panel.AddItem(buttonData);
        }

        public class AlwaysAvailable : IExternalCommandAvailability
        {
            public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
            {
                return true;
            }
        }
    }
}
