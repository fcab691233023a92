/*
 * Tests the conversion of the TestModel's piping into the UPW exchange format: pipe segments and
 * mapped components, cancelling through the family mapping selector, rooms built from areas, the
 * parameter list in component units, default family mappings and which mapping store wins. The
 * static constructor points the component catalogue and the default mapping lookup at the backend
 * used by CatalogueTests, so tests that reach the backend depend on it. The Selector stands in for
 * the dialog that asks the user for mappings: it records which families it was asked about and
 * returns its Answer.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.DimensioningService.ParameterTransferServices;
using CalHydraConnect.Services.Contracts.Components.Dendrit;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.FamilyMappings.Contract;
using CalHydraConnect.Services.Persistence;
using CalHydraConnect.Tests.Services;
using CalHydraConnect.Tests.Support;
using CalHydraConnect.Ui.AreaMapping.Contracts;
using CalHydraConnect.Ui.Controls.MainView;
using CallHydraConnect.UpwConverter;
using CallHydraConnect.UpwConverter.Extensions;
using CallHydraConnect.UpwConverter.FamilyMappings.Implementation;
using CallHydraConnect.UpwConverter.Services;
using Dendrit.Api.CalHydra;
using Dendrit.Api.Upw;
using Dendrit.Common.XmlSerialization;
using Xunit;

namespace CalHydraConnect.Tests.Converter
{
    public class UpwConverterTests
    {
        /// <summary>
        /// An Answer left null stands for a cancelled dialog, which makes GetUpwDocument return
        /// null.
        /// </summary>
        private class Selector : IFamilyMappingsSelector
        {
            public FamilyMapping[] Answer;
            public List<string> AskedFor = new List<string>();

            public IEnumerable<FamilyMapping> SelectFamilyMappings(IEnumerable<RevitFamily> families, IEnumerable<FamilyMapping> inputMappings)
            {
                AskedFor.AddRange(families.Select(f => f.Id));
                return Answer;
            }
        }

        private static readonly FamilyMapping ValveMapping = new FamilyMapping("Kugelhahn", "Absperrventil",
            new[] { new ConnectionMapping("1", "Eingang"), new ConnectionMapping("2", "Ausgang") }, new[] { new ParameterMapping("Kvs-Wert", "Kvs"), new ParameterMapping("Zeta", "Zeta") });

        /// <summary>
        /// Runs once before the first test of the class and sets process-wide state: the retriever
        /// singleton and the backend URL used for default mappings.
        /// </summary>
        static UpwConverterTests()
        {
            DendritComponentsRetriever.CreateSingleton(CatalogueTests.BackendUrl, new CultureInfo("de"));
            DefaultMappingsRetriever.BackendUrl = CatalogueTests.BackendUrl;
        }

        /// <summary>
        /// The named file does not exist; the last argument is the key under which mappings are
        /// stored in the document.
        /// </summary>
        private static FamilyMappingsController Controller(TestModel m) => new FamilyMappingsController(m.Document, "fehlt.componentsMapping", ".componentsMapping");

        [Fact]
        public void NetworkBecomesPipeSegmentsAndMappedComponents()
        {
            var m = new TestModel();
            // A cross fitting at (5, 5, 0) with four bidirectional connectors, each given as a
            // flow direction followed by an offset, added to the system alongside the fixture's
            // parts.
            var cross = m.Part(new FamilySymbol(new Family(m.Document, "Kreuzstück", Category.GetCategory(m.Document, BuiltInCategory.OST_PipeFitting)), "Standard"),
                new MechanicalFitting(PartType.Cross), new XYZ(5, 5, 0), FlowDirectionType.Bidirectional, new XYZ(0, -0.1, 0), FlowDirectionType.Bidirectional, new XYZ(0, 0.1, 0),
                FlowDirectionType.Bidirectional, new XYZ(-0.1, 0, 0), FlowDirectionType.Bidirectional, new XYZ(0, 0, 0));
            var selector = new Selector { Answer = new[] { ValveMapping } };

            var document = new UpwConverter(Controller(m), selector).GetUpwDocument(m.Document, new[] { new PipingSystemConverterItem(m.System, UpwMedium.ColdWater) },
                new UpwRoom[0], CalHydraTrade.PlumbingWater, RoomImportMode.None);

            string Id(Element e, int part = 0) => TestModel.H(e, part).Value;
            // Only the valve family is offered to the selector; pipes and fittings are converted
            // without a family mapping.
            Assert.Equal(new[] { "Kugelhahn" }, selector.AskedFor);
            // Each pipe gives one component; the flex pipe and the fittings give one per part,
            // named with a part index, while the transition and the valve give one each.
            Assert.Equal(new[] { Id(m.P1), Id(m.P2), Id(m.P3), Id(m.P4), Id(m.P5), Id(m.Flex, 1), Id(m.Flex, 2), Id(m.Flex, 3), Id(m.Transition), Id(m.Elbow, 1), Id(m.Elbow, 2),
                    Id(m.Tee, 1), Id(m.Tee, 2), Id(m.Tee, 3), Id(cross, 1), Id(cross, 2), Id(cross, 3), Id(m.Valve) }.OrderBy(i => i),
                document.Components.Select(c => c.Id).OrderBy(i => i));
            // Everything but the valve becomes a cold-water pipe segment.
            Assert.All(document.Components.Where(c => c.Id != Id(m.Valve)), c => Assert.Equal(("PipeSegment", UpwMedium.ColdWater), (c.Type, c.Medium)));

            var valve = document.Components.Single(c => c.Id == Id(m.Valve));
            var p4 = document.Components.Single(c => c.Id == Id(m.P4));
            var flex1 = document.Components.Single(c => c.Id == Id(m.Flex, 1));
            Assert.Equal("Absperrventil", valve.Type);
            Assert.Equal(new[] { "Eingang", "Ausgang" }, valve.Connections.Select(c => c.Id));
            // The valve sits between P4 and the first flex part: its inlet lies at P4's second
            // connection and its outlet at the flex part's first.
            Assert.Equal(p4.Connections[1].Position, valve.Connections[0].Position);
            Assert.Equal(flex1.Connections[0].Position, valve.Connections[1].Position);
            // 1.524 is 5 ft in metres and 0.0305 is 0.1 ft (0.03048 m) rounded, so positions
            // arrive converted from feet to metres.
            Assert.Equal(new UpwPosition(1.524, 0.0305, 0), document.Components.Single(c => c.Id == Id(m.Tee, 3)).Connections[0].Position);
            Assert.Empty(document.Rooms);
        }

        [Fact]
        public void CancellingTheSelectorCancelsTheConversion()
        {
            var m = new TestModel();
            // The Selector has no Answer, so the conversion stops and returns null.
            Assert.Null(new UpwConverter(Controller(m), new Selector()).GetUpwDocument(m.Document, new[] { new PipingSystemConverterItem(m.System, UpwMedium.ColdWater) },
                new UpwRoom[0], CalHydraTrade.PlumbingWater, RoomImportMode.Mep));
        }

        [Fact]
        public void RoomsFollowTheAreaMappingAndTheRoomImportMode()
        {
            var m = new TestModel();
            var yard = new Area(m.Document, "Hof 2", "2", new[] { new XYZ(0, 0, 0), new XYZ(1, 0, 0), new XYZ(1, 1, 0) });
            var hall = new Area(m.Document, "Halle 3", "3", new[] { new XYZ(0, 0, 0), new XYZ(2, 0, 0), new XYZ(2, 2, 0) });
            var areas = AreaService.GetAllRevitAreas(m.Document, CalHydraTrade.WasteWater);
            // The roof goes in the first list and the yard in the second; the hall is in neither
            // list.
            var rooms = UpwRoomBuilder.BuildUpwRooms(areas, new AreaMapping(new[] { m.Roof.UniqueId }, new[] { yard.UniqueId }, "Dach"));
            // Names are the area number, a dash and the name without its trailing number ("Hof 2"
            // with number 2 gives "2 - Hof"); the roof becomes a roof area, the yard an open area
            // and the unlisted hall a room.
            Assert.Equal(new[] { ("1 - Dach", UpwRoomType.RoofArea), ("2 - Hof", UpwRoomType.OpenArea), ("3 - Halle", UpwRoomType.Room) }, rooms.Select(r => (r.Name, r.Type)));
            // 3.048 m and 2.7432 m are 10 ft and 9 ft at 0.3048 m per foot.
            Assert.Equal(new UpwPosition(3.048, 0, 2.7432), rooms[0].Boundary[1]);

            var controller = Controller(m);
            // With the valve already mapped the selector is not needed, so its null Answer does
            // not cancel these conversions.
            controller.UpdateMappings(new[] { ValveMapping });
            var items = new[] { new PipingSystemConverterItem(m.System, UpwMedium.ColdWater) };
            // Architecture mode passes all three rooms through, while None drops them.
            Assert.Equal(3, new UpwConverter(controller, new Selector()).GetUpwDocument(m.Document, items, rooms, CalHydraTrade.PlumbingWater, RoomImportMode.Architecture).Rooms.Length);
            Assert.Empty(new UpwConverter(controller, new Selector()).GetUpwDocument(m.Document, items, rooms, CalHydraTrade.PlumbingWater, RoomImportMode.None).Rooms);
        }

        [Fact]
        public void ParameterListCarriesMappedValuesInComponentUnits()
        {
            var m = new TestModel();
            // Kvs-Wert is an instance parameter stored in internal units for a flow given in m³/h;
            // Zeta below sits on the type and has no unit.
            m.Valve.AddParameter(new Parameter(new InternalDefinition("Kvs-Wert"), StorageType.Double, UnitUtils.ConvertToInternalUnits(6.3, UnitTypeId.CubicMetersPerHour), UnitTypeId.CubicMetersPerHour));
            m.Valve.Symbol.AddParameter(new Parameter(new InternalDefinition("Zeta"), StorageType.Double, 0.4));
            var controller = Controller(m);
            controller.UpdateMappings(new[] { ValveMapping });
            var components = new[] { new UpwComponent(m.Valve.Id.ToString(), "Absperrventil", UpwMedium.ColdWater, new UpwConnection[0]), new UpwComponent(m.P1.Id.ToString(), "PipeSegment", UpwMedium.ColdWater, new UpwConnection[0]) };

            // The pipe has no family mapping, so it contributes no parameters.
            var list = new ParameterListConverter(controller, components, m.Document, new UnitsConversionService()).GetParameterList();

            // Parameter ids are the mapped component names, not the family parameter names.
            Assert.Equal(new[] { (m.Valve.Id.ToString(), "Kvs"), (m.Valve.Id.ToString(), "Zeta") }, list.Select(p => (p.ComponentId, p.ParameterId)));
            // The Kvs value comes back in m³/h; a precision of 9 decimals allows for the round
            // trip through internal units.
            Assert.Equal(6.3, (double)list[0].Value, 9);
            Assert.Equal(0.4, list[1].Value);
        }

        [Fact]
        public void DefaultMappingsComeFromFamilyDataTheCapRuleAndTheBackend()
        {
            var m = new TestModel();
            // A null part type makes a plumbing fixture with a plain MEP model, otherwise a
            // fitting of that part type; every part is placed at (20, 20, 0) with the given
            // direction and offset pairs.
            FamilyInstance Part(string family, PartType? partType, params object[] connectors)
            {
                var category = Category.GetCategory(m.Document, partType == null ? BuiltInCategory.OST_PlumbingFixtures : BuiltInCategory.OST_PipeFitting);
                var model = partType == null ? new MEPModel() : new MechanicalFitting(partType.Value);
                return m.Part(new FamilySymbol(new Family(m.Document, family, category), "Standard"), model, new XYZ(20, 20, 0), connectors);
            }

            var pump = Part("Pumpe mit Daten", null, FlowDirectionType.In, new XYZ(-1, 0, 0), FlowDirectionType.Out, new XYZ(1, 0, 0));
            // The type parameter names the component directly, and the connector descriptions name
            // its connections.
            pump.Symbol.AddParameter(new Parameter(new InternalDefinition("UpwComponentId"), StorageType.String, "Pumpe"));
            TestModel.Connectors(pump)[0].Description = "Saugseite";
            TestModel.Connectors(pump)[1].Description = "Druckseite";
            var cap = Part("Kappe", PartType.Cap, FlowDirectionType.Bidirectional, new XYZ(-1, 0, 0));
            var basin = Part("Waschtisch 60", null, FlowDirectionType.Out, new XYZ(0, -1, 0), FlowDirectionType.In, new XYZ(0, 0, 1), FlowDirectionType.In, new XYZ(0, 1, 0));
            var basinConnectors = TestModel.Connectors(basin);
            // The basin's first two connectors belong to a sanitary and a hot-water system; the
            // third has none.
            basinConnectors[0].MEPSystem = new PipingSystem(m.Document, "Schmutzwasser 1", PipeSystemType.Sanitary);
            basinConnectors[1].MEPSystem = new PipingSystem(m.Document, "Warmwasser 1", PipeSystemType.DomesticHotWater);
            var unknown = Part("Unbekanntes Teil", null, FlowDirectionType.In, new XYZ(1, 0, 0));
            var controller = Controller(m);

            // The basin is passed twice yet yields one key, and the unknown part gets no mapping.
            controller.AddDefaultMappings(new[] { pump, cap, basin, basin, unknown }.Select(f => new FamilyInstanceWrapper(f)));

            Assert.Equal(new[] { "Kappe", "Pumpe mit Daten", "Waschtisch 60" }, controller.FamilyMappings.Keys.OrderBy(k => k));
            // Splitting once at the first " => " drops the family name and keeps the component
            // type and its connection list.
            Assert.Equal("Pumpe: 1 => Saugseite; 2 => Druckseite", controller.FamilyMappings["Pumpe mit Daten"].ToString().Split(" => ", 2)[1]);
            // A cap with a single connector gets its mapping by rule.
            Assert.Equal("ANSCHLUSSTEIL_PWC: 1 => Anschluss", controller.FamilyMappings["Kappe"].ToString().Split(" => ", 2)[1]);
            // The basin's type and connection names come from the backend.
            Assert.Equal("Waschtisch: 1 => Ablauf; 2 => PWH; 3 => PWC", controller.FamilyMappings["Waschtisch 60"].ToString().Split(" => ", 2)[1]);
        }

        [Fact]
        public void MappingsOfTheDocumentWinOverTheFile()
        {
            var m = new TestModel();
            var serializer = new ObjectSerializer(typeof(FamilyMappings), typeof(FamilyMapping), typeof(ConnectionMapping), typeof(ParameterMapping));
            // The mapping is stored in the document under the same key the controller reads.
            RevitPersistence.SaveXmlDoc(m.Document, ".componentsMapping", serializer.SerializeObjectToXmlDocument(new FamilyMappings(new[] { ValveMapping })));
            // GetTempFileName creates an empty file, so the file exists but holds no mappings.
            var file = System.IO.Path.GetTempFileName();

            var controller = new FamilyMappingsController(m.Document, file, ".componentsMapping");

            // The document's valve mapping is the only one loaded, connection and parameter
            // mappings included.
            Assert.Equal("Kugelhahn => Absperrventil: 1 => Eingang; 2 => Ausgang", controller.FamilyMappings.Single().Value.ToString());
            Assert.Equal(new[] { "Kvs-Wert", "Zeta" }, controller.FamilyMappings["Kugelhahn"].ParameterMappings.Select(p => p.FamilyParameterId));
            System.IO.File.Delete(file);
        }
    }
}
