// Stand-in for NetRpcLib (more of it): the event records the simulator link sends to the session log. Plain
// stand-in (server link).
namespace NetRpcLib
{
    /// <summary>An event that occurred, by its id.</summary>
    public class EventValue
    {
        public string eventId;
    }

    /// <summary>A sub-event sent with a composite event: its key, id and values.</summary>
    public class EventKeyAndValues
    {
        public int eventKey;
        public string eventId;
        public string[] values;
    }
}
