/*
 * Area record with get-only properties, a derived display label and the mean height of its
 * positions.
 */
using System.Collections.Generic;
using System.Linq;
using Dendrit.Api.Upw;

namespace CalHydraConnect.Ui.AreaMapping.Contracts
{
    public class RevitArea
    {
        public RevitArea(string uniqueId, string name, string number, List<UpwPosition> positions)
        {
            UniqueId = uniqueId;
            Name = name;
            Number = number;
            Positions = positions;
        }

        public string UniqueId { get; }

        public string Name { get; }
        public string IndexAndName
        {
            get
            {
                if (Number == null)
                {
                    return Name;
                }
                // Drops the number and one separator from the end of Name, e.g. Name "Hall 12"
                // with Number "12" gives Substring(0, 4) = "Hall", so "12 - Hall".
                var namePart = Name.Substring(0, Name.Length - Number.Length - 1);
                return Number + " - " + namePart;
            }
        }

        public string? Number { get; }
        public double GetZMin()
        {
            // Mean of all Z values; Enumerable.Average throws on an empty list.
            return Positions.Average(p => p.Z);
        }

        public IReadOnlyList<UpwPosition> Positions { get; }
    }
}
