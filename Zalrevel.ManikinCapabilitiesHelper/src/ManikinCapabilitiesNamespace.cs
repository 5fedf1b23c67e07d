namespace ManikinCapabilitiesHelperCsNet.ManikinCapabilities
{
    /// <summary>
    /// 014's SessionManager imports this namespace and uses nothing from it; a namespace needs a
    /// type to exist in the assembly.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
