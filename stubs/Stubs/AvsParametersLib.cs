// Stand-in for AvsParametersLib, an outside library 014 only imports and never calls: plain stand-in. The
// namespace needs a type to exist in the assembly, so it holds one empty internal class.
namespace AvsParametersLib
{
    internal static class NamespaceMarker
    {
    }
}
