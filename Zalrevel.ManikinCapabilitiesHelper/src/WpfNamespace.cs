namespace Zalrevel.ManikinCapabilitiesHelper.Wpf
{
    /// <summary>
    /// 015's ThemeView_VM imports this namespace and uses nothing from it; a namespace needs a
    /// type to exist in the assembly.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
