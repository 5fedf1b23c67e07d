// 015 imports ObsaVex.Helpers, ObsaVex.Nlog and ObsaVex.Nlog.Contracts and uses nothing from them; a
// namespace needs a type to exist in the assembly.
namespace ObsaVex.Helpers
{
    internal static class NamespaceMarker
    {
    }
}

namespace ObsaVex.Nlog.Contracts
{
    internal static class NamespaceMarker
    {
    }
}
