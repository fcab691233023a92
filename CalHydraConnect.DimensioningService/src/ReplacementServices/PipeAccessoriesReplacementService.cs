using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using CalHydraConnect.DimensioningService.RevitApiAbstraction;
using CalHydraConnect.Services.PredefinedFamilies;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Extensions;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.DimensioningService.ReplacementServices
{
    /// <summary>
    /// Exchanges the pipe accessories of the model for the articles the calculation chose: an
    /// accessory whose calculated component names an article gets the type of the family of that
    /// name. Families missing in the document are loaded first from the predefined families.
    /// </summary>
    internal class PipeAccessoriesReplacementService
    {
        private readonly Document _document;
        private readonly IDictionary<CadHandle, Component> _componentsDictionary;
        private readonly HashSet<long> _elementIdsToIgnore;
        private readonly IMessageCollection _messageCollection;

        public PipeAccessoriesReplacementService(Document document, IDictionary<CadHandle, Component> componentsDictionary,
            HashSet<long> elementIdsToIgnore, IMessageCollection messageCollection)
        {
            _document = document;
            _componentsDictionary = componentsDictionary;
            _elementIdsToIgnore = elementIdsToIgnore;
            _messageCollection = messageCollection;
        }

        /// <summary>
        /// The family type that stands for one article.
        /// </summary>
        public class FamilyInfo
        {
            public FamilyInfo(string articleNumber, FamilySymbol familySymbol)
            {
                ArticleNumber = articleNumber;
                FamilySymbol = familySymbol;
            }

            public string ArticleNumber { get; }
            public FamilySymbol FamilySymbol { get; }
        }

        /// <summary>
        /// Finds or loads a family for every article of the accessories. Each family is loaded in
        /// its own transaction, so this must run while no transaction is open; an article without
        /// a family file is reported and left out.
        /// </summary>
        public FamilyInfo[] LoadRequiredFamilies()
        {
            var result = new List<FamilyInfo>();
            var accessories = GetAccessories();
            foreach (var articleNumber in accessories.Select(a => a.ArticleNumber).Distinct())
            {
                var familySymbol = FindFamilySymbol(articleNumber);
                var familyFile = familySymbol == null ? FindFamilyFile(articleNumber) : null;
                if (familyFile != null)
                {
                    using (var transaction = new Transaction(_document, "Load " + articleNumber))
                    {
                        transaction.Start();
                        _document.LoadFamily(familyFile, null, out _);
                        transaction.Commit();
                    }

                    familySymbol = FindFamilySymbol(articleNumber);
                }

                if (familySymbol == null)
                {
                    _messageCollection.Add(new Message(MessageSeverity.Warning,
                        $"Für den Artikel '{articleNumber}' wurde keine Familie gefunden.",
                        accessories.Where(a => a.ArticleNumber == articleNumber).Select(a => a.FamilyInstance.Id.ToString())));
                    continue;
                }

                result.Add(new FamilyInfo(articleNumber, familySymbol));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Changes each accessory to the family type of its article; needs an open transaction.
        /// </summary>
        public void ReplacePipeAccessories(FamilyInfo[] requiredFamilies)
        {
            foreach (var accessory in GetAccessories())
            {
                var familyInfo = requiredFamilies.FirstOrDefault(f => f.ArticleNumber == accessory.ArticleNumber);
                if (familyInfo != null && accessory.FamilyInstance.GetTypeId() != familyInfo.FamilySymbol.Id)
                {
                    accessory.FamilyInstance.ChangeTypeId(familyInfo.FamilySymbol.Id);
                }
            }
        }

        /// <summary>
        /// The pipe accessories not to be ignored whose calculated component names an article.
        /// </summary>
        private IEnumerable<(FamilyInstance FamilyInstance, string ArticleNumber)> GetAccessories()
        {
            return new FilteredElementCollector(_document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(fi => fi.Category?.BuiltInCategory == BuiltInCategory.OST_PipeAccessory && !_elementIdsToIgnore.Contains(fi.Id.GetValue()))
                .Select(fi => (FamilyInstance: fi, ArticleNumber: (new CadHandle(fi.Id.ToString()).TryConvertToComponent(_componentsDictionary) as Armatur)?.ArticleNumber?.Value))
                .Where(a => !string.IsNullOrEmpty(a.ArticleNumber))
                .ToArray();
        }

        private FamilySymbol FindFamilySymbol(string articleNumber)
        {
            return new FilteredElementCollector(_document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .FirstOrDefault(s => s.FamilyName == articleNumber);
        }

        /// <summary>
        /// The file "article.rfa" among the predefined families of all trades.
        /// </summary>
        private static string FindFamilyFile(string articleNumber)
        {
            var familyTrees = Path.Combine(Path.GetDirectoryName(typeof(FamilyTreeLoader).Assembly.Location), "FamilyTrees");
            return Directory.Exists(familyTrees)
                ? Directory.EnumerateFiles(familyTrees, articleNumber + ".rfa", SearchOption.AllDirectories).FirstOrDefault()
                : null;
        }
    }
}
