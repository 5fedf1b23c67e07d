// Stand-in for NetClientLib (more of the simulator link): reporting events to the session log. Plain stand-in
// (server): the in-memory server keeps the events it was sent, in order.
using System.Collections.Generic;
using NetRpcLib;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>The event ids the server received, composite events with their sub-event ids after them.</summary>
        public readonly List<string> ReceivedEvents = new List<string>();

        public void eventOccurred(EventValue value)
        {
            lock (ReceivedEvents) { ReceivedEvents.Add(value.eventId); }
        }

        public void compositeEventsChecked(int eventKey, string eventId, EventKeyAndValues[] subEvents)
        {
            lock (ReceivedEvents)
            {
                ReceivedEvents.Add(eventId);
                foreach (EventKeyAndValues subEvent in subEvents)
                    ReceivedEvents.Add(subEvent.eventId + "=" + string.Join(",", subEvent.values));
            }
        }
    }
}
