// Stand-in for UnifiedToolsUnmanagedWrapper, an outside library 014 only imports and never calls: plain stand-in. The
// namespace needs a type to exist in the assembly, so it holds one empty internal class.
namespace UnifiedToolsUnmanagedWrapper
{
    internal static class NamespaceMarker
    {
    }
}
