// Stand-in for UnifiedTools_CS, an outside library 014 only imports and never calls: plain stand-in, an empty
// namespace.
namespace UnifiedTools_CS
{
}
