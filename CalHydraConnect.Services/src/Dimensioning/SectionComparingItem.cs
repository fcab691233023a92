/*
 * Pairs one section, identified by id and number, with the Revit element ids that belong to it and
 * with its CalHydra and Revit Nennweite values so the two can be compared.
 */
namespace CalHydraConnect.Services.Dimensioning
{
    using System.Collections.Generic;

    public class SectionComparingItem
    {
        public SectionComparingItem(
            string sectionId, 
            int sectionNumber, 
            HashSet<long> elementIds, 
            int calhydraNennweite, 
            int? revitNennweite)
        {
            this.SectionId = sectionId;
            this.SectionNumber = sectionNumber;
            this.ElementIds = elementIds;
            this.CalhydraNennweite = calhydraNennweite;
            this.RevitNennweite = revitNennweite;
        }

        public string SectionId { get; }
        public int SectionNumber { get; }
        public int CalhydraNennweite { get; }
        /// <summary>
        /// Nullable, unlike CalhydraNennweite, so the Revit side can be missing.
        /// </summary>
        public int? RevitNennweite { get; }
        public HashSet<long> ElementIds { get; }
    }
}
