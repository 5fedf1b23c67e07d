// Stand-in for NetClientLib (more of the simulator link): composite events sent to the session log. Plain
// stand-in (server): the entries go to the same SessionLog as eventOccurred's.
using NetRpcLib;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        public void compositeEventsChecked(uint eventKey, string eventId, EventKeyAndValues[] subEvents)
        {
            lock (SessionLog)
            {
                SessionLog.Add(eventId);
                foreach (EventKeyAndValues subEvent in subEvents)
                    SessionLog.Add(subEvent.eventId + "=" + string.Join(",", subEvent.values));
            }
        }
    }
}
