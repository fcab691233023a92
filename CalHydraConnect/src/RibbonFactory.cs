/*
 * Builds Revit ribbon tabs and panels from an XML file that a TaggedTextTranslator loads and
 * translates first, using the RibbonTranslations files in the XML's folder. Each RibbonTab element
 * names either a custom tab or one of Revit's predefined tabs. Each Group element under it becomes
 * a panel, and each Button in a group is passed to CreateButton together with the image folder and
 * command assembly. The static Tabs and Groups caches are shared by every RibbonFactory instance,
 * so repeated calls reuse tabs and panels instead of creating them again.
 */
using Autodesk.Revit.UI;
using CalHydraConnect.Properties;
using Dendrit.Translation.Generic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media.Imaging;

namespace CalHydraConnect
{
    public partial class RibbonFactory
    {
        public const string TranslationFileBaseName = "RibbonTranslations";
        private const string ButtonNameAttribute = "buttonName";
        private const string ButtonAlwaysAvailableAttribute = "alwaysAvailable";
        private const string CommandNameAttribute = "commandName";
        private const string ButtonTag = "Button";
        private const string ComboBoxTag = "ComboBox";
        private const string DisplayNameAttribute = "displayName";
        private const string GroupTag = "Group";
        private const string ImageAttribute = "image";
        private const string NameAttribute = "Name";
        private const string RibbonTabTag = "RibbonTab";
        private const string TooltipAttribute = "toolTip";
        private const string PredinedTabIdAttribute = "PredinedTabId";

        /// <summary>
        /// Panels already obtained, keyed by "tab;group"; being static, the cache outlives a single
        /// CreateRibbon call.
        /// </summary>
        private static readonly Dictionary<string, RibbonPanel> Groups = new Dictionary<string, RibbonPanel>();
        /// <summary>
        /// Tab names already handled; predefined tabs are recorded here too, even though they are
        /// never created.
        /// </summary>
        private static readonly List<string> Tabs = new List<string>();

        public void CreateRibbon(UIControlledApplication application, string ribbonXmlFile, string imageDirectory, string commandAssembly, CultureInfo defaultCulture)
        {
            // XML lesen und dabei Übersetzung einbauen
            var translator = new TaggedTextTranslator(
                Path.Combine(Path.GetDirectoryName(ribbonXmlFile), TranslationFileBaseName),
                missingKeyResultOnlyWarning: false,
                preferredCulture: Resources.Culture, defaultCulture: defaultCulture);
            // The translated stream is disposed once the using block ends, so all XML parsing
            // stays inside it.
            using (var xmlStream = translator.LoadAndTranslate(ribbonXmlFile))
            {
            
            var doc = XElement.Load(xmlStream);

            foreach (var tabElement in doc.Elements(XName.Get(RibbonTabTag)))
            {
                string tabName;
                Tab? tab = null;

                var predinedTabIdAttribute = tabElement.Attribute(XName.Get(PredinedTabIdAttribute));
                if (predinedTabIdAttribute != null)
                {
                    // Parsing ignores case, so "addins" matches Tab.AddIns. An unknown value
                    // aborts ribbon creation with a message that lists every allowed name.
                    if (!Enum.TryParse(predinedTabIdAttribute.Value, true, out Tab t))
                    {
                        throw new InvalidDataException("Ungültiger Wert für das Attribut 'PredinedTabId'. Erlaubt sind nur: " +
                                                       string.Join(", ", Enum.GetNames(typeof(Tab))));
                    }
                    tab = t;
                    // The enum name serves as the tab key, so a predefined tab such as AddIns
                    // gives keys like "AddIns;Export".
                    tabName = tab.ToString();
                }
                else
                {
                    // Custom tabs must carry a Name attribute; without it, Attribute returns null
                    // and reading Value throws.
                    tabName = tabElement.Attribute(XName.Get(NameAttribute)).Value;
                }

                if (!Tabs.Contains(tabName))
                {
                    // Only custom tabs are created, because predefined Revit tabs already exist;
                    // the Tabs check keeps CreateRibbonTab from being called twice for the same
                    // name.
                    if (tab == null)
                    {
                        application.CreateRibbonTab(tabName);
                    }

                    Tabs.Add(tabName);
                }

                foreach (var element in tabElement.Elements(XName.Get(GroupTag)))
                {
                    var groupNameAttribute = element.Attribute(XName.Get(NameAttribute));
                    var groupName = groupNameAttribute.Value;
                    // The key includes the tab, so equal group names on different tabs, such as
                    // "A;Tools" and "B;Tools", stay separate panels.
                    var groupMapKey = tabName + ";" + groupName;
                    if (!Groups.TryGetValue(groupMapKey, out var ribbonPanel))
                    {
                        if (tab != null)
                        {
                            // An existing panel with the same name on the tab is reused before a
                            // new one is created.
                            ribbonPanel = application.GetRibbonPanels((Tab)tab).FirstOrDefault(p => p.Name == groupName) ?? application.CreateRibbonPanel((Tab)tab, groupName);
                        }
                        else
                        {
                            ribbonPanel = application.GetRibbonPanels(tabName).FirstOrDefault(p => p.Name == groupName) ?? application.CreateRibbonPanel(tabName, groupName);
                        }
                        Groups.Add(groupMapKey, ribbonPanel);
                    }

                    // Child elements other than Button and ComboBox are skipped without error.
                    foreach (var item in element.Elements())
                    {
                        if (item.Name == ButtonTag)
                        {
                            CreateButton(imageDirectory, commandAssembly, item, ribbonPanel);
                            continue;
                        }

                        if (item.Name == ComboBoxTag)
                        {
                            CreateComboBox(imageDirectory, item, ribbonPanel);
                            continue;
                        }
                    }
                }
            }
          }
        }

        private string GetAttribute(XElement element, string attributeName)
        {
            var attribute = element.Attribute(XName.Get(attributeName));
            // A missing attribute yields an empty string rather than null.
            return attribute != null ? attribute.Value : string.Empty;
        }

        private void CreateComboBox(string imageDirectory, XElement element, RibbonPanel ribbonPanel)
        {
            throw new NotImplementedException("Das Erzeugen einer ComboBox wird momentan nicht unterstützt.");
        }
        private BitmapImage GetImage(string imageDirectory, string imageName)
        {
            var image = Path.Combine(imageDirectory, imageName);
            return new BitmapImage(new Uri("file:///" + image));
        }
    }
}
