// Stand-in for NetRpcLib, the remote-call types of the simulator link (a device/server link): plain
// stand-in: the data the link carries, as far as the code names it.
namespace NetRpcLib
{
    /// <summary>The result handle of an asynchronous server call (014 names it in a using alias only).</summary>
    public class AsyncResult
    {
    }

    /// <summary>An event sent to the simulation.</summary>
    public partial class EventValue
    {
        public string eventId;
    }
}
