// Stand-in for NetRpcLib, the remote-call types of the simulator link (a device/server link): plain
// stand-in. Only the names the code imports are here.
namespace NetRpcLib
{
    /// <summary>The result handle of an asynchronous server call (014 names it in a using alias only).</summary>
    public class AsyncResult
    {
    }
}
