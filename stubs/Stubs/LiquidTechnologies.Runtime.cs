// Stand-in for LiquidTechnologies.Runtime, the runtime of the Liquid XML data binding (an outside
// package that is not served): plain stand-in. 014 only imports the namespace.
namespace LiquidTechnologies.Runtime
{
}
