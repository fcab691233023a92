/*
 * Checks the transfer of a calculation result back into a Revit model built by TestModel. Service
 * wires one fresh TestModel into the transfer service with a fixed labeling template and parameter
 * mapping. Each test toggles the parts of the transfer through the PipeTypeMapping flags and reads
 * the changed elements back. Lengths come back in feet and are turned into millimetres by Mm.
 * Every test expects the document to be left with no open transaction, whether the transfer
 * finishes or is aborted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.DimensioningService;
using CalHydraConnect.Services.Dimensioning;
using CalHydraConnect.Tests.Support;
using Dendrit.Api.CalHydra;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Common.Utilities.Progress;
using Dendrit.Labeling.Data;
using Dendrit.Labeling.Data.Types;
using Dendrit.Utils.Common.Messages;
using Xunit;

namespace CalHydraConnect.Tests.Dimensioning
{
    public class TransferTests
    {
        /// <summary>
        /// Maps the two Revit pipe type names that TestModel creates to the pipe series "Kupfer"
        /// and "Stahl" named by the result sections.
        /// </summary>
        private static readonly PipeTypeMappingItem[] Items = { new PipeTypeMappingItem("Kupfer - Pressfittings", "Kupfer"), new PipeTypeMappingItem("Stahl - geschweißt", "Stahl") };

        private static RevitCalculationResultTransferService Service(TestModel m, PipeTypeMapping mapping)
        {
            // The label for a Section is written into the pipe parameter "Beschriftung" by filling
            // the placeholders, so section 1 (28, "Kupfer") gives "DN 28 Kupfer".
            var template = new Template<LabelingSetting>("Standard", new[] { new LabelingSetting(typeof(Section).FullName, "Beschriftung", "DN {Nennweite} {Rohrfolge}") });
            // Each setting maps a result property onto a Revit parameter that TestModel adds: a
            // Section's velocity and nominal size go onto the pipe's "Geschwindigkeit" and
            // "Nennweite", and a fitting's design flow goes onto the valve's "Durchfluss".
            var parameterMapping = new Template<ParameterMappingSetting>("Default", new[]
            {
                new ParameterMappingSetting(typeof(Section).FullName, "Teilstrecke.Werte.PWC.Verteilleitung", "Fliessgeschwindigkeit", "Geschwindigkeit"),
                new ParameterMappingSetting(typeof(Section).FullName, "Teilstrecke.Werte.PWC.Verteilleitung", "Nennweite", "Nennweite"),
                new ParameterMappingSetting(typeof(Armatur).FullName, "Armatur", "Berechnungsdurchfluss", "Durchfluss"),
            });
            // The result and system come from the same TestModel, so the element handles in the
            // result resolve to elements of m.Document.
            return new RevitCalculationResultTransferService(m.UiApplication, CalHydraTrade.PlumbingWater, new[] { m.System }, m.Result(), mapping,
                template, parameterMapping, new MessageCollection(), d => d.PathName);
        }

        /// <summary>
        /// Revit lengths are in feet; 1 ft is 304.8 mm, so a diameter of 28/304.8 ft gives 28.
        /// Rounding to six places absorbs floating-point noise so exact equality works.
        /// </summary>
        private static double Mm(double feet) => Math.Round(feet * 304.8, 6);

        [Fact]
        public void TransferSetsSizesAndTypesPerSectionAndSkipsIgnoredIds()
        {
            var m = new TestModel();
            // Flags in constructor order: ExchangeComponents, AdjustPipeDimensions,
            // AdjustPipeTypes, AdjustPipeInsulations, DoLabeling, DoParameterTransfer. Only sizes
            // and pipe types are switched on here.
            var mapping = new PipeTypeMapping(Items, false, true, true, false, false, false, "Default");

            // P2's id is passed as ignored, so P2 keeps its 10 mm even though section 1 asks for
            // 28.
            Assert.True(Service(m, mapping).TransferCalculationResultToRevit(new HashSet<long> { m.P2.Id.Value }));

            // P1 and P3 take section 1 (28), P4 section 2 (22) and P5 section 3 (15).
            Assert.Equal(new[] { 28d, 10, 28, 22, 15 }, new[] { m.P1, m.P2, m.P3, m.P4, m.P5 }.Select(p => Mm(p.Diameter)));
            // P4 gets the steel type because section 2 names "Stahl"; P2 is already copper in
            // TestModel, so it stays copper.
            Assert.Equal(new[] { m.Copper, m.Copper, m.Copper, m.Steel }, new[] { m.P1, m.P2, m.P3, m.P4 }.Select(p => p.PipeType));
            Assert.Equal(15, Mm(m.Flex.Diameter));
            // The elbow's connector diameters are tied to its "Nenndurchmesser" parameter. Its two
            // handles in the result carry 28 and 25, and the test expects 28.
            Assert.Equal(28, Mm(m.Elbow.LookupParameter("Nenndurchmesser").AsDouble()));
            // The fittings switch to the copper families that the copper pipe type's routing
            // preferences name, the transition included, although it leads into the steel pipe P4.
            Assert.Equal(new[] { "T-Stück Kupfer", "Bogen Kupfer", "Übergang Kupfer" }, new[] { m.Tee, m.Elbow, m.Transition }.Select(f => f.Symbol.FamilyName));
            // TestModel sets this label to "alt". The expected value shows that the old label is
            // not kept, even with labeling switched off.
            Assert.Equal("", m.P1.LookupParameter("Beschriftung").AsString());
            // The transfer must have closed its transaction when it returns.
            Assert.False(m.Document.IsModifiable);
        }

        [Fact]
        public void OptionsSwitchThePartsOnAndOff()
        {
            var off = new TestModel();
            // Only labeling is on, so sizes, types, fittings, parameters and insulation must stay
            // as TestModel built them.
            Service(off, new PipeTypeMapping(Items, false, false, false, false, true, false, "Default")).TransferCalculationResultToRevit(new HashSet<long>());
            Assert.Equal(10, Mm(off.P1.Diameter));
            Assert.Equal("Bogen Stahl", off.Elbow.Symbol.FamilyName);
            Assert.Equal("Kugelhahn", off.Valve.Symbol.FamilyName);
            Assert.Equal(0, off.P1.LookupParameter("Geschwindigkeit").AsDouble());
            Assert.Empty(new FilteredElementCollector(off.Document).OfClass(typeof(PipeInsulation)));

            var on = new TestModel();
            Assert.True(Service(on, new PipeTypeMapping(Items, true, true, true, true, true, true, "Default")).TransferCalculationResultToRevit(new HashSet<long>()));
            Assert.Equal("Absperrventil", on.Valve.Symbol.FamilyName);
            var insulations = new FilteredElementCollector(on.Document).OfClass(typeof(PipeInsulation)).Cast<PipeInsulation>();
            // Only section 1 has an insulation thickness (20), so only its pipes P1, P2 and P3 get
            // insulation, in host order.
            Assert.Equal(new[] { (on.P1.Id, 20d), (on.P2.Id, 20d), (on.P3.Id, 20d) }, insulations.Select(i => (i.HostElementId, Mm(i.Thickness))));
            Assert.Equal("DN 28 Kupfer", on.P1.LookupParameter("Beschriftung").AsString());
            // 1.5 m/s in Revit's internal feet per second is 1.5 / 0.3048.
            Assert.Equal(1.5 / 0.3048, on.P1.LookupParameter("Geschwindigkeit").AsDouble(), 9);
            Assert.Equal(28, on.P1.LookupParameter("Nennweite").AsInteger());
            // The design flow 0.25 l/s is 0.00025 m³/s, which is stored as cubic feet per second.
            Assert.Equal(0.00025 / Math.Pow(0.3048, 3), on.Valve.LookupParameter("Durchfluss").AsDouble(), 9);
            // The roof area is not in the parameter mapping, but its area result (2.5 l/s) is
            // still expected on "Regenwasserabfluss" in internal units.
            Assert.Equal(0.0025 / Math.Pow(0.3048, 3), on.Roof.LookupParameter("Regenwasserabfluss").AsDouble(), 9);
        }

        [Fact]
        public void AnAbortRollsTheWholeTransferBack()
        {
            var m = new TestModel();
            var service = Service(m, new PipeTypeMapping(Items, false, true, true, true, true, true, "Default"));
            // An exception thrown from the progress handler escapes the transfer, so it stands in
            // for a user cancel at a chosen step.
            service.ProgressChanged += (s, e) =>
            {
                // The abort comes after the pipe steps, so the assertions below show that those
                // earlier changes were rolled back as well.
                if (e.Message == "Dimensioniere Reduzierstücke") throw new ProgressAbortException();
            };

            Assert.Throws<ProgressAbortException>(() => service.TransferCalculationResultToRevit(new HashSet<long>()));

            Assert.Equal(10, Mm(m.P1.Diameter));
            Assert.Equal(m.Copper, m.P4.PipeType);
            Assert.Equal("T-Stück Stahl", m.Tee.Symbol.FamilyName);
            Assert.False(m.Document.IsModifiable);
        }
    }
}
