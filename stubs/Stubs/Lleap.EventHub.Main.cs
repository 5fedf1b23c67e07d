// Stand-in for Lleap.EventHub.Main (the event-hub main library): the instructor program (012) imports the namespace
// (MainWindowLib) but uses none of its types. Plain stand-in: an internal placeholder, so that the import resolves
// (an empty namespace is not visible to another assembly).
namespace Lleap.EventHub.Main
{
    internal class NamespacePlaceholder
    {
    }
}
