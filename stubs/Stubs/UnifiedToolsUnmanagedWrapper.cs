// Stand-in for UnifiedToolsUnmanagedWrapper, an outside library 014 only imports and never calls: plain stand-in, an empty
// namespace.
namespace UnifiedToolsUnmanagedWrapper
{
}
