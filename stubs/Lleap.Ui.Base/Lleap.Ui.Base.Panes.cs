// Stand-in for Lleap.Ui.Base (the maker's UI base library): namespaces FensaRel's session and scenario panes
// import and take nothing from. Plain stand-in: each holds one empty internal class.
namespace Lleap.Ui.Base.Bases.Converters
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lleap.Ui.Base.Bases.Logic
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lleap.Ui.Base.Bases.ViewModels
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lleap.Ui.Base.Helper
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lleap.Ui.Base.Controls
{
    internal static class NamespaceMarker
    {
    }
}
