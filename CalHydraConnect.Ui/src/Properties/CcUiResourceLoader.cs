using System.Resources;

namespace CalHydraConnect.Ui.Properties
{
    /// <summary>
    /// Hands this assembly's texts to the enum display attributes, e.g.
    /// [EnumDescription("MappingStatusOk", typeof(CcUiResourceLoader))].
    /// </summary>
    public static class CcUiResourceLoader
    {
        public static ResourceManager ResourceManager => Resources.ResourceManager;
    }
}
