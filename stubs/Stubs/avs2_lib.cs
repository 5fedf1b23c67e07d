// Stand-in for avs2_lib (parameter and range types of the debrief/recording system's library): the instructor
// program (012) imports its namespaces avs2_lib.Parameters and avs2_lib.IntRanges but uses none of their types.
// Plain stand-in: one internal placeholder per namespace, so that the imports resolve (an empty namespace is not
// visible to another assembly).
namespace avs2_lib.Parameters
{
    internal class NamespacePlaceholder
    {
    }
}

namespace avs2_lib.IntRanges
{
    internal class NamespacePlaceholder
    {
    }
}
