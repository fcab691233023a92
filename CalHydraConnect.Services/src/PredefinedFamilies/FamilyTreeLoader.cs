/*
 * Locates and reads the predefined family tree for a CalHydra trade from files beside the
 * executing assembly. The trade's Dendrit text names both the tree file,
 * FamilyTrees/<text>Tree.xml, and the folder FamilyTrees/<text>, where the trade's RFA files are
 * looked up. The tree file passes through a TaggedTextTranslator before XmlSerializer reads it
 * into a FamilyTree.
 */
namespace CalHydraConnect.Services.PredefinedFamilies
{
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Xml.Serialization;
    using Dendrit.Api.CalHydra;
    using Dendrit.Translation.Generic;
    using Services.Extensions;

    public static class FamilyTreeLoader
    {
        public static FamilyTree ReadFamilyTree(CalHydraTrade trade)
        {
            string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dendritTrade = trade.ToDendritTrade();
            string familyTreeFile = Path.Combine(assemblyDirectory, "FamilyTrees", dendritTrade + "Tree.xml");
            // A missing tree file is not an error: the caller gets an empty FamilyTree whose name,
            // file and children are all null.
            if (!File.Exists(familyTreeFile))
            {
                // no predef family tree file
                return new FamilyTree();
            }

            return ReadFromFile(familyTreeFile);
        }

        private static FamilyTree ReadFromFile(string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(FamilyTree));
            FamilyTree result = null;
            string translationPath = Path.Combine(Path.GetDirectoryName(fileName), "TreeTranslations");
            // Translations come from the TreeTranslations folder beside the tree file, and the
            // current UI culture and a German culture are passed to the translator.
            TaggedTextTranslator taggedTextTranslator = new TaggedTextTranslator(translationPath, false, CultureInfo.CurrentUICulture, new CultureInfo("de"));
            // The translated stream is disposed once deserialization ends; content that does not
            // fit FamilyTree makes Deserialize throw InvalidOperationException.
            using (Stream file = taggedTextTranslator.LoadAndTranslate(fileName))
            {
                result = (FamilyTree)xmlSerializer.Deserialize(file);
            }

            return result;
        }

        public static string GetFullRfaFileName(CalHydraTrade trade, string rfaFileName)
        {
            string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dendritTrade = trade.ToDendritTrade();
            // If rfaFileName is a rooted path, Path.Combine returns it unchanged.
            return Path.Combine(assemblyDirectory, "FamilyTrees", dendritTrade, rfaFileName);
        }
    }
}
