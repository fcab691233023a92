/*
 * Immutable pair that links a piping system, by its name string, to the medium it is assigned to;
 * it is one entry of a stored mapping.
 */
using Dendrit.Api.Upw;
using Dendrit.Api.CalHydra;

namespace CalHydraConnect.Ui.PipeSystemMapping.Contracts
{
    public class PipeSystemMappingItem
    {
        public PipeSystemMappingItem(string pipingSystemId, UpwMedium upwMedium)
        {
            PipingSystemId = pipingSystemId;
            UpwMedium = upwMedium;
        }
        
        public string PipingSystemId { get; }
        public UpwMedium UpwMedium { get; }
    }
}
