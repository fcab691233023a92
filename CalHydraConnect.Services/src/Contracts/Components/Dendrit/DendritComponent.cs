/*
 * Holds read-only descriptions of a component and its connections, built from constructor
 * arguments. DendritComponentConnection normalizes its inputs while it is built, so a "Neutral"
 * direction, a single "self" or "all" layer and a blank name never reach its properties.
 * DendritComponent stores its values as given, except that it turns the connection sequence into
 * an array.
 */
namespace CalHydraConnect.Services.Contracts.Components.Dendrit
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;

    /// <summary>
    /// The debugger shows the private DebuggerDisplay text, which lists category, name, id and
    /// every connection, while ToString gives only the id.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay}")]

    public class DendritComponent
    {
        public string Id { get; }
        public string Name { get; }
        public string Category { get; }
        public bool HasSelfConnection { get; }

        public DendritComponentConnection[] Connections { get; }

        public DendritComponent(string id, string name, string category, IEnumerable<DendritComponentConnection> connections, bool hasSelfConnection)
        {
            this.Id = id;
            this.Name = name;
            this.Category = category;
            // An array argument is kept as the same instance, so later changes the caller makes to
            // it show here; any other sequence is copied once with ToArray, and a null sequence
            // makes ToArray throw.
            this.Connections = connections as DendritComponentConnection[] ?? connections.ToArray();
            this.HasSelfConnection = hasSelfConnection;
        }

        public override string ToString()
        {
            return this.Id;
        }

        private string DebuggerDisplay
        {
            get
            {
                string connectionString = string.Join("; ", this.Connections.Select(c => c.ToString()));
                return $"'{this.Category}/{this.Name}' ({this.Id}): {connectionString}";
            }
        }
    }

    public class DendritComponentConnection
    {
        public string Id { get; }
        public string Direction { get; }

        public string[] Layers { get; }
        public string Name { get; }

        public DendritComponentConnection(string id, string direction, string[] layers, string name)
        {
            this.Id = id;

            // The comparison is exact and case-sensitive, so only "Neutral" is rewritten and a
            // value such as "neutral" is kept as it is.
            if (direction == "Neutral")
            {
                direction = "Bidirectional";
            }
            this.Direction = direction;

            // Only a one-element array is rewritten: ["all"] becomes ["Neutral"], while ["all",
            // "KW"] or a null array is stored unchanged.
            if (layers != null && layers.Length == 1)
            {
                string singleLayer = layers.Single();
                if (singleLayer == "self" || singleLayer == "all")
                {
                    layers = new string[] { "Neutral" };
                }
            }
            this.Layers = layers;

            // A null or empty name falls back to the id, so Name is non-empty whenever id is.
            this.Name = string.IsNullOrEmpty(name) ? id : name;
        }

        public override string ToString()
        {
            // Null layers give an empty tail, e.g. "c1-Bidirectional-".
            string layersString = this.Layers != null ? string.Join(",", this.Layers) : string.Empty;
            return $"{this.Id}-{this.Direction}-{layersString}";
        }
    }
}
