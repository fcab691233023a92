using Autodesk.Revit.DB.Plumbing;
using Dendrit.Api.Upw;

namespace CallHydraConnect.UpwConverter
{
    /// <summary>
    /// A piping system of the model with the medium it is mapped to.
    /// </summary>
    public class PipingSystemConverterItem
    {
        public PipingSystemConverterItem(PipingSystem pipingSystem, UpwMedium upwMedium)
        {
            PipingSystem = pipingSystem;
            UpwMedium = upwMedium;
        }

        public PipingSystem PipingSystem { get; }
        public UpwMedium UpwMedium { get; }
    }
}
