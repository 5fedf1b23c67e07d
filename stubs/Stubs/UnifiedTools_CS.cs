// Stand-in for UnifiedTools_CS, an outside library 014 only imports and never calls: plain stand-in. The
// namespace needs a type to exist in the assembly, so it holds one empty internal class.
// Stand-in for UnifiedTools_CS (the maker's Windows helpers): the long-file-name helpers FensaRel's scenario
// information pane calls. Working replacement (logic): plain file calls (this runtime has no path
// length limit to work around).


namespace UnifiedTools_CS
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnifiedTools_CS
{
    public static class WindowsLongFilenames
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);

        public static void Copy(string source, string destination) => System.IO.File.Copy(source, destination, true);
    }
}
