// Stand-in for NetClientLib (more of the simulator link): composite events and instructor feedback sent to the session log. Plain
// stand-in (server): the entries go to the same SessionLog as eventOccurred's.
using NetRpcLib;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        public void compositeEventsChecked(int eventKey, string eventId, EventKeyAndValues[] subEvents)
        {
            SessionLog.Add(eventId);
            foreach (EventKeyAndValues subEvent in subEvents)
                SessionLog.Add(subEvent.eventId + "=" + string.Join(",", subEvent.values));
        }

        /// <summary>Instructor feedback for the session log; {name} placeholders are filled from the arguments.</summary>
        public void logInstructorFeedback(string text, LogArgument[] arguments)
        {
            foreach (LogArgument argument in arguments)
                text = text.Replace("{" + argument.name + "}", argument.value);
            SessionLog.Add(text);
        }
    }
}
