using System.Collections.Generic;
using CallHydraConnect.UpwConverter.Extensions;

namespace CallHydraConnect.UpwConverter.FamilyMappings.Implementation
{
    /// <summary>
    /// Wrapped parts are equal when they belong to the same family, the key of the mappings.
    /// </summary>
    public class FamilyInstanceWrapperEqualFamilyComparer : IEqualityComparer<FamilyInstanceWrapper>
    {
        public bool Equals(FamilyInstanceWrapper x, FamilyInstanceWrapper y)
        {
            return x?.FamilyInstance.GetFamilyId() == y?.FamilyInstance.GetFamilyId();
        }

        public int GetHashCode(FamilyInstanceWrapper obj)
        {
            return obj.FamilyInstance.GetFamilyId().GetHashCode();
        }
    }
}
