// Stand-in for ElteNoPublic (the maker's shared UI library): namespaces FensaRel's session and scenario panes
// import and take nothing from (issue 10). Plain stand-in: a namespace needs a type to exist in the assembly.
namespace ElteNoPublic.Resources
{
    internal static class NamespaceMarker
    {
    }
}
