/*
 * Describes a Revit family by id and type, with its connections and parameters held as arrays.
 * RevitFamilyParameter decides through HasMatchingUnit whether a unit fits it, and a parameter
 * with no listed units matches only a null or empty unit.
 */
namespace CalHydraConnect.Services.Contracts.Components.Revit
{
    using System.Collections.Generic;
    using System.Linq;

    public class RevitFamily
    {
        public string Id { get; }
        public string FamilyType { get; }
        public RevitFamilyConnection[] Connections { get; }
        public RevitFamilyParameter[] Parameters { get; }

        public RevitFamily(string id, string familyType, IEnumerable<RevitFamilyConnection> connections, IEnumerable<RevitFamilyParameter> parameters)
        {
            this.Id = id;
            this.FamilyType = familyType;
            // Array arguments are kept as the same instance, and other sequences are copied with
            // ToArray.
            this.Connections = connections as RevitFamilyConnection[] ?? connections.ToArray();
            this.Parameters = parameters as RevitFamilyParameter[] ?? parameters.ToArray();
        }

        public override string ToString()
        {
            string connectionString = string.Join(";", this.Connections.Select(c => c.ToString()));
            string parameterString = string.Join(";", this.Parameters.Select(c => c.ToString()));
            // Parameters appear only as the length of their joined text, not as the text itself:
            // parameters "A" and "BC" join to "A;BC" and print as 4.
            return $"'{this.Id}'-({this.FamilyType})-{connectionString}-{parameterString.Length}";
        }
    }

    public class RevitFamilyConnection
    {
        public string Id { get; }
        public string AssignedFlowDirection { get; }
        public string Medium { get; }

        public RevitFamilyConnection(string id, string assignedFlowDirection, string medium)
        {
            this.Id = id;
            this.AssignedFlowDirection = assignedFlowDirection;
            this.Medium = medium;
        }

        public override string ToString()
        {
            return $"{this.Id}-{this.Medium}-{this.AssignedFlowDirection}";
        }
    }

    public class RevitFamilyParameter
    {
        public RevitFamilyParameter(string id, IEnumerable<string> matchingDendritUnits, bool isProjectParameter)
        {
            this.Id = id;
            // The units are copied into a private list at construction, so later changes to the
            // passed sequence do not affect matching.
            this._matchingDendritUnits = matchingDendritUnits.ToList();
            this.IsProjectParameter = isProjectParameter;
        }

        public string Id { get; }
        private readonly List<string> _matchingDendritUnits;

        public bool HasMatchingUnit(string unit)
        {
            // A parameter without units accepts exactly a null or empty unit: no units with ""
            // gives true, and no units with "m" gives false.
            if (!this._matchingDendritUnits.Any() && string.IsNullOrEmpty(unit))
            {
                return true;
            }

            // With units listed, this is an exact, case-sensitive list lookup, so a null or empty
            // unit matches only if such an entry was supplied.
            return this._matchingDendritUnits.Contains(unit);
        }

        public bool IsProjectParameter { get; }

        /// <summary>
        /// Falls back to an empty string, so ToString never returns null.
        /// </summary>
        public override string ToString() => this.Id ?? "";
    }
}
