// Stand-in for UnifiedTools_CS, an outside library 014 only imports and never calls: plain stand-in. The
// namespace needs a type to exist in the assembly, so it holds one empty internal class.
namespace UnifiedTools_CS
{
    internal static class NamespaceMarker
    {
    }
}
