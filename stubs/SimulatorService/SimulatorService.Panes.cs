// Stand-in for SimulatorService (compiled into FensaRel): namespaces FensaRel's input-dialog panel imports and
// takes nothing from. Plain stand-in: each holds one empty internal class.
namespace SimulatorService.DataClasses
{
    internal static class NamespaceMarker
    {
    }
}

namespace SimulatorService.SimulatorChanges
{
    internal static class NamespaceMarker
    {
    }
}

namespace SimulatorService.Tools
{
    internal static class NamespaceMarker
    {
    }
}
