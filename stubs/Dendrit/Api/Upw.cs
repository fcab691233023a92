// Stand-in for the company library (Dendrit.Api.Upw): the network document handed to the
// calculation program. Components are joined where their connections share a position.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Dendrit.Api.Upw
{
    /// <summary>The medium of a network part; the description is its German name.</summary>
    public enum UpwMedium
    {
        [Description("Undefiniert")]
        Undefined,

        [Description("Trinkwasser kalt")]
        ColdWater,

        [Description("Trinkwasser warm")]
        HotWater,

        [Description("Zirkulation")]
        HotWaterCirculation,

        [Description("Mieterversorgung kalt")]
        TenantSupplyColdWater,

        [Description("Mieterversorgung warm")]
        TenantSupplyHotWater,

        [Description("Befeuchtungswasser")]
        HumidificationWater,

        [Description("Bauwasser")]
        ConstructionWater,

        [Description("Kühlwasser")]
        CoolingWater,

        [Description("Löschwasser")]
        FireExtinguishingWater,

        [Description("Sondermedium")]
        Special,

        [Description("Schmutzwasser")]
        SanitaryWaste,

        [Description("Abwasser")]
        WasteWater,

        [Description("Häusliches Abwasser")]
        WastewaterDomestic,

        [Description("Industrieabwasser")]
        WastewaterIndustrial,

        [Description("Lüftungsleitung")]
        SanitaryVent,

        [Description("Regenwasser")]
        RainWater,

        [Description("Kondensat")]
        CondensateWater,

        [Description("Brauchwasser")]
        IndustrialWater,

        [Description("Seewasser")]
        LakeWater,

        [Description("Flusswasser")]
        RiverWater,

        [Description("Meerwasser")]
        SeaWater,

        [Description("Schwarz- und Grauwasser")]
        BlackAndGreyWater,

        [Description("Schwarzwasser")]
        BlackWater,

        [Description("Grauwasser")]
        GreyWater,

        [Description("Sonstige Entwässerung")]
        OtherDrainage,

        [Description("Schwarz- und Grauwasser (Nebenleitung)")]
        BlackAndGreyWaterSecondary,

        [Description("Schwarzwasser (Nebenleitung)")]
        BlackWaterSecondary,

        [Description("Grauwasser (Nebenleitung)")]
        GreyWaterSecondary,

        [Description("Sonstige Entwässerung (Nebenleitung)")]
        OtherDrainageSecondary,

        [Description("Kondensatentwässerung")]
        CondensateDrainage,

        [Description("Regenentwässerung")]
        PluvialDrainage,

        [Description("Ablaufwasser")]
        DrainableWater,

        [Description("Heizungswasser Vorlauf")]
        HeatingWater,

        [Description("Heizungswasser Rücklauf")]
        HeatingReturnWater,

        [Description("Kaltwasser Kälte")]
        ChilledWater,

        [Description("Kühlwasser Kondensator")]
        CondenserWater,

        [Description("Erdgas")]
        NaturalGas,

        [Description("Propan")]
        Propane,

        [Description("Butan")]
        Butane,

        [Description("Sonstiges")]
        Other,

        [Description("Anderes Medium")]
        OtherMedium,
    }

    /// <summary>A point of the network; two positions with the same coordinates are equal.</summary>
    public class UpwPosition : IEquatable<UpwPosition>
    {
        public UpwPosition(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public bool Equals(UpwPosition other) => other is not null && X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => Equals(obj as UpwPosition);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}; {1}; {2})", X, Y, Z);
    }

    public class UpwConnection
    {
        public UpwConnection(string id, UpwPosition position)
        {
            Id = id;
            Position = position;
        }

        public string Id { get; }
        public UpwPosition Position { get; }
    }

    /// <summary>A network part: Type is "PipeSegment" or the id of a catalogue component.</summary>
    public class UpwComponent
    {
        public UpwComponent(string id, string type, UpwMedium medium, UpwConnection[] connections)
        {
            Id = id;
            Type = type;
            Medium = medium;
            Connections = connections;
        }

        public string Id { get; }
        public string Type { get; }
        public UpwMedium Medium { get; }
        public UpwConnection[] Connections { get; }
    }

    public enum UpwRoomType
    {
        Room,
        RoofArea,
        OpenArea,
    }

    public class UpwRoom
    {
        public UpwRoom(string id, string name, UpwRoomType type, UpwPosition[] boundary)
        {
            Id = id;
            Name = name;
            Type = type;
            Boundary = boundary;
        }

        public string Id { get; }
        public string Name { get; }
        public UpwRoomType Type { get; }
        public UpwPosition[] Boundary { get; }
    }

    public class UpwDocument
    {
        public UpwDocument(UpwComponent[] components, UpwRoom[] rooms)
        {
            Components = components;
            Rooms = rooms;
        }

        public UpwComponent[] Components { get; }
        public UpwRoom[] Rooms { get; }
    }

    /// <summary>A value of a component parameter, in the unit of the component.</summary>
    public class UpwParameter
    {
        public UpwParameter(string componentId, string parameterId, object value)
        {
            ComponentId = componentId;
            ParameterId = parameterId;
            Value = value;
        }

        public string ComponentId { get; }
        public string ParameterId { get; }
        public object Value { get; }
    }
}
