/*
 * Describes a Revit area by its unique id, name, optional number and positions, and derives a
 * display label and a height value from them.
 */
namespace CalHydraConnect.Services.Contracts.Components.Revit
{
    using System.Collections.Generic;
    using System.Linq;
    using global::Dendrit.Api.Upw;
    #nullable enable

    public class RevitArea
    {
        public RevitArea(string uniqueId, string name, string? number, List<UpwPosition> positions)
        {
            this.UniqueId = uniqueId;
            this.Name = name;
            this.Number = number;
            this.Positions = positions;
        }
      
        public string UniqueId { get; }
        public string Name { get; }

        public string IndexAndName
        {
            get
            {
                if (this.Number != null)
                {
                    // Assumes Name ends with one separator character followed by Number, and cuts
                    // both off: Name "Bad 1.01" with Number "1.01" keeps 8 - 4 - 1 = 3 characters,
                    // "Bad", giving "1.01 - Bad"; a Name shorter than Number plus one character
                    // makes Substring throw.
                    string nameWithoutNumber = this.Name.Substring(0, this.Name.Length - this.Number.Length - 1);
                    return $"{this.Number} - {nameWithoutNumber}";
                }
                else
                {
                    return this.Name;
                }
            }
        }

        public string? Number { get; }
        
        public IReadOnlyList<UpwPosition> Positions { get; }

        /// <summary>
        /// Returns the arithmetic mean of the positions' Z values; an empty position list makes
        /// Average throw InvalidOperationException.
        /// </summary>
        public double GetZMin()
        {
            return this.Positions.Average(p => p.Z);
        }
    }
}
