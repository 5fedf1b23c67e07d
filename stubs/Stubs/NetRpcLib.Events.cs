// Stand-in for NetRpcLib (more of it): the sub-event record of a composite event. Plain stand-in (server link).
namespace NetRpcLib
{
    /// <summary>A sub-event sent with a composite event: its key, id and values.</summary>
    public class EventKeyAndValues
    {
        public uint eventKey;
        public string eventId;
        public string[] values;
    }
}
