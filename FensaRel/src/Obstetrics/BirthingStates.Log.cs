using System.Collections.Generic;
using System.Linq;
using FensaRel.LogView;

namespace FensaRel.Obstetrics
{
    public partial class BirthingStates
    {
        /// <summary>
        /// A batch of session-log entries: the delivery events among them (baby, placenta,
        /// instrument) update the states. Returns whether any state changed.
        /// </summary>
        public bool OnLogChange(List<LogElementBase_VM> events, bool isDelivering, bool isContinuousPushing, bool isShoulderDystocia, bool isBreech)
        {
            return OnEventsLogged(events.OfType<LogElementEvent_VM>().Select(e => e.EventId));
        }
    }
}
