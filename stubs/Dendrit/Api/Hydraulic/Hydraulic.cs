// Stand-in for the company library (Dendrit.Api.Hydraulic): the calculation result of a trade. A
// section (Teilstrecke) is a run of network parts with one nominal size and pipe series; each
// calculated part is a component, found by the CAD handle (the id) it was imported with.
using System;
using System.Collections.Generic;
using System.Linq;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Identifiers;
using Dendrit.Api.Hydraulic.Utility;

namespace Dendrit.Api.Hydraulic.Cad
{
    public class CadHandle : IEquatable<CadHandle>
    {
        public CadHandle(string value) => Value = value;

        public string Value { get; }

        public bool Equals(CadHandle other) => other is not null && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as CadHandle);

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        public override string ToString() => Value;
    }
}

namespace Dendrit.Api.Hydraulic.Identifiers
{
    public class ArticleNumber
    {
        public ArticleNumber(string value) => Value = value;

        public string Value { get; }

        public override string ToString() => Value;
    }

    public class ManufacturerId
    {
        public ManufacturerId(string value) => Value = value;

        public string Value { get; }

        public override string ToString() => Value;
    }
}

namespace Dendrit.Api.Hydraulic.Utility
{
    /// <summary>The unit of a result value and the format it is shown with.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ValueDescription : Attribute
    {
        public ValueDescription(string unit, string valueFormat = null)
        {
            Unit = unit;
            ValueFormat = valueFormat;
        }

        public string Unit { get; }
        public string ValueFormat { get; }
    }
}

namespace Dendrit.Api.Hydraulic.Common
{
    /// <summary>The medium of a section; '_' stands for '-' in the names used by mappings.</summary>
    public enum Medium
    {
        Undefiniert,
        PWC,
        PWH,
        PWH_C,
        SW,
        RW,
        HW_VL,
        HW_RL,
    }

    public class Section
    {
        public Section(string id, int number, CadHandle[] cadHandles, int nennweite, string rohrfolge, Medium medium, string teilstreckentyp)
        {
            Id = id;
            Number = number;
            CadHandles = cadHandles;
            Nennweite = nennweite;
            Rohrfolge = rohrfolge;
            Medium = medium;
            Teilstreckentyp = teilstreckentyp;
        }

        public string Id { get; }
        public int Number { get; }
        public CadHandle[] CadHandles { get; }

        /// <summary>Nominal size in millimetres.</summary>
        [ValueDescription("mm")]
        public int Nennweite { get; }

        public string Rohrfolge { get; }
        public Medium Medium { get; }
        public string Teilstreckentyp { get; }

        [ValueDescription("l/s", "0.00")]
        public double Spitzendurchfluss { get; set; }

        [ValueDescription("m/s", "0.00")]
        public double Fliessgeschwindigkeit { get; set; }

        [ValueDescription("hPa/m", "0.00")]
        public double Rohrreibungsdruckgefaelle { get; set; }

        /// <summary>Thickness of the insulation the section needs; 0 for none.</summary>
        [ValueDescription("mm")]
        public double Daemmdicke { get; set; }
    }

    /// <summary>The result for an area (roof or open area) imported as a room, found by its unique id.</summary>
    public class AreaResult
    {
        public AreaResult(CadHandle cadHandle, double flaeche, double regenwasserabfluss)
        {
            CadHandle = cadHandle;
            Flaeche = flaeche;
            Regenwasserabfluss = regenwasserabfluss;
        }

        public CadHandle CadHandle { get; }

        [ValueDescription("m²", "0.00")]
        public double Flaeche { get; }

        [ValueDescription("l/s", "0.00")]
        public double Regenwasserabfluss { get; }
    }

    public class CalculationResult
    {
        public CalculationResult(Section[] sections, Component[] components, AreaResult[] areas = null)
        {
            Sections = sections;
            Components = components;
            Areas = areas ?? new AreaResult[0];
        }

        public Section[] Sections { get; }
        public Component[] Components { get; }
        public AreaResult[] Areas { get; }
    }
}

namespace Dendrit.Api.Hydraulic.Common.Components.Allgemein
{
    /// <summary>The result of one calculated network part.</summary>
    public class Component
    {
        public Component(CadHandle cadHandle, int nennweite)
        {
            CadHandle = cadHandle;
            Nennweite = nennweite;
        }

        public CadHandle CadHandle { get; }

        [ValueDescription("mm")]
        public int Nennweite { get; }

        [ValueDescription("hPa", "0.00")]
        public double Druckverlust { get; set; }
    }

    /// <summary>A calculated pipe segment.</summary>
    public class Rohr : Component
    {
        public Rohr(CadHandle cadHandle, int nennweite) : base(cadHandle, nennweite)
        {
        }

        [ValueDescription("m", "0.00")]
        public double Laenge { get; set; }
    }

    /// <summary>A calculated valve, fitting or consumer with its catalogue article.</summary>
    public class Armatur : Component
    {
        public Armatur(CadHandle cadHandle, int nennweite, string componentId) : base(cadHandle, nennweite)
        {
            ComponentId = componentId;
        }

        public string ComponentId { get; }
        public ArticleNumber ArticleNumber { get; set; }
        public ManufacturerId ManufacturerId { get; set; }

        [ValueDescription("l/s", "0.00")]
        public double Berechnungsdurchfluss { get; set; }
    }
}

namespace Dendrit.Api.Hydraulic.Extensions
{
    public static class CalculationResultExtensions
    {
        public static IDictionary<CadHandle, Component> GetComponentsDictionary(this Dendrit.Api.Hydraulic.Common.CalculationResult result)
            => result.Components.ToDictionary(c => c.CadHandle);

        /// <summary>The component calculated for the handle, or null.</summary>
        public static Component TryConvertToComponent(this CadHandle cadHandle, IDictionary<CadHandle, Component> components)
            => components.TryGetValue(cadHandle, out var component) ? component : null;
    }
}
