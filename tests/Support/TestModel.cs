/*
 * Builds a small piped model with its matching calculation result, for the transfer tests. The
 * constructor runs in a set order: pipe types and their fitting families first, since Fitting
 * finds its family by name, then the fittings and the valve, then the pipes that connect their
 * connector points, and finally the flex pipe and the roof area. Result refers to these elements
 * through CadHandles made by H, with a fitting's connector numbers as part numbers. Connectors and
 * Join read connectors in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Identifiers;

namespace CalHydraConnect.Tests.Support
{
    /// <summary>
    /// A small cold-water network in a stand-in document: p1 - tee - p2 - elbow - p3 - transition -
    /// p4 - valve - flex pipe, with the branch p5 at the tee, all pipes copper 10 mm and all fittings
    /// of steel; copper and steel pipe types whose
    /// routing preferences name fitting families of both materials.
    /// </summary>
    public class TestModel
    {
        public readonly Document Document;
        /// <summary>
        /// The document is reachable from here as the active UI document.
        /// </summary>
        public readonly UIApplication UiApplication = new UIApplication();
        public readonly PipingSystem System;
        public readonly PipeType Copper, Steel;
        public readonly Pipe P1, P2, P3, P4, P5;
        public readonly FamilyInstance Tee, Elbow, Transition, Valve;
        public readonly FlexPipe Flex;
        public readonly Area Roof;

        public TestModel(string path = @"C:\Projekte\Haus\Haus.rvt")
        {
            Document = new Document(path);
            UiApplication.ActiveUIDocument = new UIDocument(Document);
            System = new PipingSystem(Document, "Kaltwasser 1", PipeSystemType.DomesticColdWater);
            // Both pipe types add fitting families, so the document holds "Bogen", "T-Stück" and
            // "Übergang" in both "Kupfer" and "Stahl".
            Copper = PipeTypeWithFittings("Kupfer - Pressfittings", "Kupfer");
            Steel = PipeTypeWithFittings("Stahl - geschweißt", "Stahl");
            // The only pipe insulation type in the document.
            new PipeInsulationType(Document, "Mineralwolle");

            // The offsets place connectors 0.1 ft from the centre. The tee's connectors are -x, +x
            // and +y, numbered 1 to 3.
            Tee = Fitting(PartType.Tee, "T-Stück Stahl", new XYZ(5, 0, 0), new XYZ(-0.1, 0, 0), new XYZ(0.1, 0, 0), new XYZ(0, 0.1, 0));
            Elbow = Fitting(PartType.Elbow, "Bogen Stahl", new XYZ(10, 0, 0), new XYZ(-0.1, 0, 0), new XYZ(0, 0.1, 0));
            Transition = Fitting(PartType.Transition, "Übergang Stahl", new XYZ(10, 5, 0), new XYZ(0, -0.1, 0), new XYZ(0, 0.1, 0));
            var valveFamily = new Family(Document, "Kugelhahn", Category.GetCategory(Document, BuiltInCategory.OST_PipeAccessory));
            // The valve takes alternating direction and offset arguments, giving connector 1 (In)
            // below and connector 2 (Out) above its centre.
            Valve = Part(new FamilySymbol(valveFamily, "Kugelhahn DN20"), new MEPModel(), new XYZ(10, 10, 0), FlowDirectionType.In, new XYZ(0, -0.1, 0), FlowDirectionType.Out, new XYZ(0, 0.1, 0));
            Valve.AddParameter(new Parameter(new InternalDefinition("Durchfluss"), StorageType.Double, 0d, UnitTypeId.LitersPerSecond));

            // Every pipe end sits on a connector point of its neighbour, so the chain is
            // geometrically and logically connected.
            P1 = Pipe(new XYZ(0, 0, 0), Tee, 0);
            P2 = Pipe(Tee, 1, Elbow, 0);
            P3 = Pipe(Elbow, 1, Transition, 0);
            P4 = Pipe(Transition, 1, Valve, 0);
            // P5 starts at the tee's +y connector and ends free at (5,5,0).
            P5 = Pipe(Tee, 2, null, 0, new XYZ(5, 5, 0));
            // The flex pipe starts at the valve's outlet point (10,10.1,0) and is 20 mm wide.
            Flex = new FlexPipe(Document, System, new[] { new XYZ(10, 10.1, 0), new XYZ(10, 11, 0), new XYZ(11, 12, 0), new XYZ(12, 12, 0) }, 20 / 304.8);
            Join(Flex, 1, Valve, 1);

            Roof = new Area(Document, "Dach 1", "1", new[] { new XYZ(0, 0, 9), new XYZ(10, 0, 9), new XYZ(10, 10, 9) });
            Roof.AddParameter(new Parameter(new InternalDefinition("Regenwasserabfluss"), StorageType.Double, 0d, UnitTypeId.LitersPerSecond));
        }

        /// <summary>
        /// Part 0 gives the plain element id, and part n gives "id*n". The part numbers used in
        /// Result are the 1-based numbers that AddConnector gives the connectors, so H(Tee, 3)
        /// stands for the tee's third connector.
        /// </summary>
        public static CadHandle H(object element, int part = 0) => new CadHandle(part == 0 ? ((Element)element).Id.ToString() : $"{((Element)element).Id}*{part}");

        /// <summary>
        /// Copper 28 on p1, the tee, p2, the elbow and p3 (section 1) and steel 22 on p4 (section 2);
        /// p5 and the flex pipe 15; the valve gets the article of the shipped family "Absperrventil".
        /// </summary>
        public CalculationResult Result()
        {
            // Section 1 covers P1, P2, P3 and the tee and elbow connectors between them, at 28
            // with the "Kupfer" series and a velocity of 1.5 and insulation of 20.
            var s1 = new Section("TS1", 1, new[] { H(P1), H(Tee, 1), H(Tee, 2), H(P2), H(Elbow, 1), H(Elbow, 2), H(P3) }, 28, "Kupfer", Medium.PWC, "Verteilleitung")
                { Fliessgeschwindigkeit = 1.5, Daemmdicke = 20 };
            var s2 = new Section("TS2", 2, new[] { H(P4), H(Valve) }, 22, "Stahl", Medium.PWC, "Verteilleitung");
            // Section 3 is the branch: the tee's third connector, P5 and the flex pipe.
            var s3 = new Section("TS3", 3, new[] { H(Tee, 3), H(P5), H(Flex, 1) }, 15, "Kupfer", Medium.PWC, "Einzelzuleitung");
            var components = new List<Component>
            {
                new Rohr(H(P1), 28), new Rohr(H(P2), 28), new Rohr(H(P3), 28), new Rohr(H(P4), 22), new Rohr(H(P5), 15), new Rohr(H(Flex, 1), 15),
                new Rohr(H(Tee, 1), 28), new Rohr(H(Tee, 2), 28), new Rohr(H(Tee, 3), 15), new Rohr(H(Elbow, 1), 28), new Rohr(H(Elbow, 2), 25),
                new Armatur(H(Valve), 22, "Absperrventil") { ArticleNumber = new ArticleNumber("Absperrventil"), Berechnungsdurchfluss = 0.25 },
            };
            // The roof area is found by its UniqueId, not by its element id.
            return new CalculationResult(new[] { s1, s2, s3 }, components.ToArray(), new[] { new AreaResult(new CadHandle(Roof.UniqueId), 100, 2.5) });
        }

        private PipeType PipeTypeWithFittings(string name, string material)
        {
            var pipeType = new PipeType(Document, name);
            // Each routing group gets one rule for all sizes, which points at a family named after
            // the group and the material, such as "Bogen Kupfer".
            foreach (var (group, family) in new[] { (RoutingPreferenceRuleGroupType.Elbows, "Bogen"), (RoutingPreferenceRuleGroupType.Junctions, "T-Stück"), (RoutingPreferenceRuleGroupType.Transitions, "Übergang") })
            {
                var symbol = new FamilySymbol(new Family(Document, $"{family} {material}", Category.GetCategory(Document, BuiltInCategory.OST_PipeFitting)), "Standard");
                var rule = new RoutingPreferenceRule(symbol.Id, family);
                rule.AddCriterion(PrimarySizeCriterion.All());
                pipeType.RoutingPreferenceManager.AddRule(group, rule);
            }

            return pipeType;
        }

        private FamilyInstance Fitting(PartType partType, string familyName, XYZ center, params XYZ[] offsets)
        {
            // First throws if no family of this name exists, so both pipe types must be created
            // before any fitting.
            var symbol = new FilteredElementCollector(Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().First(s => s.FamilyName == familyName);
            var fitting = new FamilyInstance(symbol, center, new MechanicalFitting(partType));
            // One shared parameter per fitting drives the diameter of all its connectors, so
            // setting "Nenndurchmesser" resizes the whole fitting.
            var diameter = new ParameterElement(Document, new InternalDefinition("Nenndurchmesser"));
            fitting.AddParameter(new Parameter(diameter.GetDefinition(), StorageType.Double, 0.1, UnitTypeId.Millimeters));
            for (var i = 0; i < offsets.Length; i++)
            {
                // Connector numbers start at 1 and follow the order of the offsets.
                var connector = fitting.MEPModel.ConnectorManager.AddConnector(i + 1, center + offsets[i], FlowDirectionType.Bidirectional, System);
                ((MEPFamilyConnectorInfo)connector.GetMEPConnectorInfo()).Associate(BuiltInParameter.CONNECTOR_DIAMETER, diameter.Id);
            }

            return fitting;
        }

        public FamilyInstance Part(FamilySymbol symbol, MEPModel model, XYZ center, params object[] directionsAndOffsets)
        {
            var part = new FamilyInstance(symbol, center, model);
            // The arguments come in pairs of direction and offset, so an odd count fails with an
            // index error on the last pair.
            for (var i = 0; i < directionsAndOffsets.Length; i += 2)
            {
                part.MEPModel.ConnectorManager.AddConnector(i / 2 + 1, center + (XYZ)directionsAndOffsets[i + 1], (FlowDirectionType)directionsAndOffsets[i], System);
            }

            return part;
        }

        /// <summary>
        /// The pipe runs from a free start point to a connector of `to`.
        /// </summary>
        private Pipe Pipe(XYZ start, FamilyInstance to, int toIndex) => Pipe(null, 0, to, toIndex, start);

        private Pipe Pipe(FamilyInstance from, int fromIndex, FamilyInstance to, int toIndex, XYZ freeEnd = null)
        {
            // A missing neighbour on either side falls back to freeEnd, so each end uses freeEnd
            // unless a fitting is given.
            var a = from != null ? Connectors(from)[fromIndex].Origin : freeEnd;
            var b = to != null ? Connectors(to)[toIndex].Origin : freeEnd;
            // Every pipe starts as copper at 10 mm, so any change made by the transfer can be
            // seen.
            var pipe = new Pipe(Copper, System, a, b, 10 / 304.8);
            // These three parameters receive the label and the mapped section values in the
            // transfer tests. "Beschriftung" starts as "alt".
            pipe.AddParameter(new Parameter(new InternalDefinition("Beschriftung"), StorageType.String, "alt"));
            pipe.AddParameter(new Parameter(new InternalDefinition("Geschwindigkeit"), StorageType.Double, 0d, UnitTypeId.MetersPerSecond));
            pipe.AddParameter(new Parameter(new InternalDefinition("Nennweite"), StorageType.Integer, 0));
            // Pipe connector 0 is the start and connector 1 is the end.
            if (from != null) Join(pipe, 0, from, fromIndex);
            if (to != null) Join(pipe, 1, to, toIndex);
            return pipe;
        }

        /// <summary>
        /// Curves use their own connector manager and family instances use their MEP model's
        /// manager. Any other element type fails the cast.
        /// </summary>
        public static Connector[] Connectors(Element e)
            => ((e as MEPCurve)?.ConnectorManager ?? ((FamilyInstance)e).MEPModel.ConnectorManager).Connectors.Cast<Connector>().ToArray();

        /// <summary>
        /// Joins connector ai of a with connector bi of b, both counted from 0 in enumeration
        /// order.
        /// </summary>
        public static void Join(Element a, int ai, Element b, int bi) => Connectors(a)[ai].Join(Connectors(b)[bi]);
    }
}
