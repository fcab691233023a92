/*
 * Exercises the add-in's Revit-facing services against the TestModel fixture: saving a project
 * into document storage and sidecar files, flipping fittings, quick fixes for messages, watching
 * the selection, loading label families, parameter templates, the medium-to-trade mapping and the
 * comparison of calculated and modelled sizes. Work that the add-in defers is driven by calling
 * RaiseIdling on a UIControlledApplication, so each assertion that follows such a call checks the
 * effect of that deferred work. Private fields of CalHydraClient are filled by reflection, so
 * SaveProject writes known mappings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using CalHydraConnect.QuickFixes;
using CalHydraConnect.Services;
using CalHydraConnect.Services.Dimensioning;
using CalHydraConnect.Services.FamilyMappings.Contract;
using CalHydraConnect.Services.Persistence;
using CalHydraConnect.Tests.Support;
using CalHydraConnect.Ui.Contracts;
using CalHydraConnect.Ui.PipeSystemMapping.Contracts;
using CallHydraConnect.UpwConverter.FamilyMappings.Implementation;
using Dendrit.Api.CalHydra;
using Dendrit.Api.Upw;
using Dendrit.Utils.Common.Messages;
using Xunit;

namespace CalHydraConnect.Tests.Addin
{
    public class AddinTests
    {
        /// <summary>
        /// Each call gets its own folder, named by a new GUID under the temp path, so tests never
        /// share files; the caller deletes it when done.
        /// </summary>
        private static string TempDirectory()
        {
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// Only fields declared on the object's runtime type are found with these flags; a wrong
        /// name makes GetField return null, and SetValue then throws a NullReferenceException.
        /// </summary>
        private static void Set(object target, string field, object value)
            => target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        [Fact]
        public void SavingWritesTheMappingsIntoTheDocumentAndTheFilesAndMigratesOldFolders()
        {
            var directory = TempDirectory();
            // An older year folder beside the model holds a pipe mapping file and a project file;
            // saving is expected to copy the project file into the 2026 folder, leave the original
            // in place and not carry the pipe mapping file over.
            var old = Directory.CreateDirectory(Path.Combine(directory, "Talrovel2024")).FullName;
            File.WriteAllText(Path.Combine(old, "Haus.rvt.pipeMapping"), "<alt />");
            File.WriteAllText(Path.Combine(old, "Haus.rvt.dencalc"), "<CalHydraProject />");
            // Giving the model a path puts its PathName in the temp folder, which is where the
            // year folders are looked for.
            var m = new TestModel(Path.Combine(directory, "Haus.rvt"));
            var client = CalHydraClient.GetInstance(m.Document);
            // No file of that name exists in the temp folder, so the mappings come only from the
            // UpdateMappings call below.
            var familyMappings = new FamilyMappingsController(m.Document, "fehlt", CalHydraClient.ComponentsMappingExtension);
            familyMappings.UpdateMappings(new[] { new FamilyMapping("Kugelhahn", "Absperrventil", new ConnectionMapping[0], new ParameterMapping[0]) });
            // These fields are replaced so that SaveProject writes exactly these mappings instead
            // of whatever the client loaded for the document.
            Set(client, "_familyMappingsController", familyMappings);
            Set(client, "_pipeSystemMapping", new PipeSystemMapping(new[] { new PipeSystemMappingItem("Kaltwasser 1", UpwMedium.ColdWater) }));
            Set(client, "_commonMapping", CommonMapping.CreateDefault());
            Set(client, "_pipeTypeMapping", PipeTypeMapping.CreateDefault());

            client.SaveProject(m.Document, m.Document.PathName);

            var folder = Path.Combine(directory, "Talrovel2026");
            Assert.True(File.Exists(Path.Combine(old, "Haus.rvt.dencalc")));
            Assert.True(File.Exists(Path.Combine(folder, "Haus.rvt.dencalc")));
            Assert.False(File.Exists(Path.Combine(folder, "Haus.rvt.pipeMapping")));
            // The pipe type mapping is written to a file; 7 is the item count that
            // PipeTypeMapping.CreateDefault gives, read back from that file.
            Assert.Equal(7, PipeTypeMapping.LoadFromFile(Path.Combine(folder, "Haus.rvt.pipeTypeMapping")).PipeTypeMappingItems.Length);
            // The pipe system, component and common mappings are stored in the document itself
            // under their extension keys.
            Assert.Contains("Kaltwasser 1", RevitPersistence.LoadXmlDoc(m.Document, CalHydraClient.PipeSystemMappingExtension).OuterXml);
            Assert.Contains("Absperrventil", RevitPersistence.LoadXmlDoc(m.Document, CalHydraClient.ComponentsMappingExtension).OuterXml);
            Assert.True(RevitPersistence.ExistsKey(m.Document, CalHydraClient.CommonMappingExtension));
            Directory.Delete(directory, true);
        }

        [Fact]
        public void FlippingATwoConnectorFittingReconnectsItCrosswise()
        {
            var m = new TestModel();
            // The connector origins are captured before the flip so the swap of positions can be
            // checked afterwards.
            var before = TestModel.Connectors(m.Elbow).Select(c => c.Origin).ToArray();

            Assert.True(MepModelFlipService.TryFlipElement(m.Document, m.Elbow));
            // P1 is a plain pipe, which the flip service refuses.
            Assert.False(MepModelFlipService.TryFlipElement(m.Document, m.P1));

            var after = TestModel.Connectors(m.Elbow);
            // Crosswise: before the flip the elbow's first connector meets P2 and its second meets
            // P3; afterwards the first meets P3 and the second meets P2, and the two origins have
            // traded places within 1e-9.
            Assert.True(after[0].IsConnectedTo(TestModel.Connectors(m.P3)[0]));
            Assert.True(after[1].IsConnectedTo(TestModel.Connectors(m.P2)[1]));
            Assert.True(after[0].Origin.IsAlmostEqualTo(before[1], 1e-9) && after[1].Origin.IsAlmostEqualTo(before[0], 1e-9));

            // The transition's connectors lie along its own Y axis; an instance without MEP model has none.
            Assert.True(MepModelFlipService.TryFlipElement(m.Document, m.Transition));
            Assert.True(TestModel.Connectors(m.Transition)[0].IsConnectedTo(TestModel.Connectors(m.P4)[0]));
            Assert.True(TestModel.Connectors(m.Transition)[1].IsConnectedTo(TestModel.Connectors(m.P3)[1]));
            // An instance created straight from the valve's symbol has no MEP model, so there is
            // nothing to flip.
            Assert.False(MepModelFlipService.TryFlipElement(m.Document, new FamilyInstance(m.Valve.Symbol, XYZ.Zero)));
        }

        [Fact]
        public void FamilyDocumentsGetNoClient()
        {
            // The second constructor argument marks the document as a family document.
            Assert.Null(CalHydraClient.CreateCalHydraClient(new Document(@"C:\Familien\Ventil.rfa", true), @"C:\Familien\Ventil.rfa"));
        }

        [Fact]
        public void MessagesOfferQuickFixesThatShowAndFlipTheirElements()
        {
            var m = new TestModel();
            var application = new UIControlledApplication(new ControlledApplication());
            // The UIApplication shares the model's active UI document, so the quick fixes select
            // and change elements of the model.
            var ui = new UIApplication(application) { ActiveUIDocument = m.UiApplication.ActiveUIDocument };
            var message = new Message(MessageSeverity.Error, "gegen die Fließrichtung", new[] { m.Elbow.Id.ToString() }, MessageCodes.FlowDirection);
            var fixes = new RevitQuickFixFactory(ui).CreateQuickFixes(message).ToArray();
            // Ordering by type name makes the check independent of the order the factory returns
            // the fixes in.
            Assert.Equal(new[] { typeof(FlipQuickFix), typeof(ShowElementsQuickFix) }, fixes.Select(f => f.GetType()).OrderBy(t => t.Name));

            fixes.OfType<ShowElementsQuickFix>().Single().Fix(message);
            fixes.OfType<FlipQuickFix>().Single().Fix(message);
            // Right after Fix the elbow is still wired as before: both fixes only take effect when
            // the application raises Idling.
            Assert.True(TestModel.Connectors(m.Elbow)[0].IsConnectedTo(TestModel.Connectors(m.P2)[1]));
            application.RaiseIdling(ui);

            // After Idling the show fix has selected the elbow and the flip has reconnected it to
            // P3.
            Assert.Equal(new[] { m.Elbow.Id }, ui.ActiveUIDocument.Selection.GetElementIds());
            Assert.True(TestModel.Connectors(m.Elbow)[0].IsConnectedTo(TestModel.Connectors(m.P3)[0]));
            // An open-end warning yields a single quick fix.
            Assert.Single(new RevitQuickFixFactory(ui).CreateQuickFixes(new Message(MessageSeverity.Warning, "offen", new[] { "1" }, MessageCodes.OpenEnd)));
        }

        [Fact]
        public void SelectionWatcherReportsAChangedSelection()
        {
            var m = new TestModel();
            var application = new UIControlledApplication(new ControlledApplication());
            var ui = new UIApplication(application) { ActiveUIDocument = m.UiApplication.ActiveUIDocument };
            // Init ties the watcher to this application's Idling event, which is when it compares
            // the selection.
            SelectionChangedWatcher.Init(application);
            var changes = 0;
            SelectionChangedWatcher.Instance.SelectionChanged += (s, e) => changes++;

            // The first Idling sees an empty selection and reports nothing, and the second Idling
            // after P1 (514) sees no change; the three changes are selecting P1, switching to P2
            // and clearing.
            application.RaiseIdling(ui);
            ui.ActiveUIDocument.Selection.SetElementIds(new[] { m.P1.Id });
            application.RaiseIdling(ui);
            application.RaiseIdling(ui);
            ui.ActiveUIDocument.Selection.SetElementIds(new[] { m.P2.Id });
            application.RaiseIdling(ui);
            ui.ActiveUIDocument.Selection.SetElementIds(new ElementId[0]);
            application.RaiseIdling(ui);

            Assert.Equal(3, changes);
            Assert.Empty(SelectionChangedWatcher.Instance.SelectedElements);
        }

        [Fact]
        public void LabelFamiliesLoadFromTheirFolder()
        {
            var m = new TestModel();
            LoadLabelFamiliesService.LoadLabelFamilies(m.UiApplication);
            // Single also asserts that the family was loaded exactly once.
            var family = new FilteredElementCollector(m.Document).OfClass(typeof(Family)).Cast<Family>().Single(f => f.Name == "Rohrbeschriftung");
            Assert.Equal(BuiltInCategory.OST_PipeTags, family.Category.BuiltInCategory);
        }

        [Fact]
        public void ParameterMappingsComeFromTheProjectElseFromTheTemplates()
        {
            var empty = TempDirectory();
            var own = TempDirectory();
            File.WriteAllText(Path.Combine(own, "Eigene.paramMapping"), "<Template Name=\"Eigene\" />");

            // An empty folder gets a Default template written to disk and returns it; a folder
            // with its own template returns only that one, with no Default added.
            Assert.Equal(new[] { "Default" }, CcParameterMapping.LoadParameterMappingDataFromDirectory(empty).Templates.Select(t => t.DisplayName));
            Assert.True(File.Exists(Path.Combine(empty, "Default.paramMapping")));
            Assert.Equal(new[] { "Eigene" }, CcParameterMapping.LoadParameterMappingDataFromDirectory(own).Templates.Select(t => t.DisplayName));
            Directory.Delete(empty, true);
            Directory.Delete(own, true);
        }

        [Fact]
        public void MediaMapToTrades()
        {
            // Storm water has no medium of its own and maps to OtherMedium, which has no trade, so
            // GetTrade throws for it.
            Assert.Equal(new[] { UpwMedium.ColdWater, UpwMedium.SanitaryWaste, UpwMedium.HeatingWater, UpwMedium.OtherMedium },
                new[] { PipeSystemType.DomesticColdWater, PipeSystemType.Sanitary, PipeSystemType.SupplyHydronic, PipeSystemType.Storm }.Select(t => t.GetMedium()));
            Assert.Equal(new[] { CalHydraTrade.PlumbingWater, CalHydraTrade.PlumbingWater, CalHydraTrade.WasteWater, CalHydraTrade.WasteWater, CalHydraTrade.Heating, CalHydraTrade.Heating },
                new[] { UpwMedium.HotWater, UpwMedium.FireExtinguishingWater, UpwMedium.RainWater, UpwMedium.GreyWaterSecondary, UpwMedium.HeatingReturnWater, UpwMedium.NaturalGas }.Select(u => u.GetTrade()));
            Assert.Throws<InvalidOperationException>(() => UpwMedium.OtherMedium.GetTrade());
        }

        [Fact]
        public void ResultsCompareCalculatedAndModelledSizes()
        {
            var m = new TestModel();
            // Each tuple holds the section id, the calculated nominal size and the modelled one;
            // the model's pipes give 10 in all three sections.
            var items = SectionComparingService.Compare(m.Document, m.Result());
            Assert.Equal(new[] { ("TS1", 28, (int?)10), ("TS2", 22, 10), ("TS3", 15, 10) }, items.Select(i => (i.SectionId, i.CalhydraNennweite, i.RevitNennweite)));
            // The third section collects the tee, P5 and the flex pipe, in that order.
            Assert.Equal(new[] { m.Tee.Id.Value, m.P5.Id.Value, m.Flex.Id.Value }, items[2].ElementIds);
        }
    }
}
