// Stand-in for NetRpcLib (more of it: the event the obstetrics screen reports to the simulator; plain stand-in
// of the simulator link's remote-call types).
namespace NetRpcLib
{
    /// <summary>An event reported to the simulator, by its id.</summary>
    public class EventValue
    {
        public string eventId;
    }
}
