// Stand-in for AvsParametersLib, an outside library 014 only imports and never calls: plain stand-in, an empty
// namespace.
namespace AvsParametersLib
{
}
