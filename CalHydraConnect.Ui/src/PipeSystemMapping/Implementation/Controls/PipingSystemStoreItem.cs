/*
 * Piping system entry with a name and a type name used for grouping. It does not override Equals,
 * so comparisons elsewhere use reference identity.
 */
namespace CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls
{
    public class PipingSystemStoreItem
    {
        public PipingSystemStoreItem(string pipingSystemName, string pipingSystemTypeName)
        {
            PipingSystemName = pipingSystemName;
            PipingSystemTypeName = pipingSystemTypeName;
        }
        
        public string PipingSystemName { get; }
        public string PipingSystemTypeName { get; }
        
        public override string ToString()
        {
            // For example, name "S1" and type "Supply" display as "S1 (Supply)".
            return $"{PipingSystemName} ({PipingSystemTypeName})";
        }
    }
}
