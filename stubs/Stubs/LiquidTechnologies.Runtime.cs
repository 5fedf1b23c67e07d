// Stand-in for LiquidTechnologies.Runtime (the Liquid XML data-binding runtime, not on NuGet). Working
// replacement (logic). 001 only names the namespace in a using; the namespace needs one type to exist, so
// it holds the serialization context that the runtime's FromXml/ToXml calls take. Other parts add members.
namespace LiquidTechnologies.Runtime
{
    public class SerializationContext
    {
    }
}
