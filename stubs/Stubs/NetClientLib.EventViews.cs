// Stand-in for NetClientLib (more of the simulator link): the events view the server holds, and the events
// and drugs the events panel reports. Plain stand-in (server): the view is the text the server was given
// (none until then), reports go to the same SessionLog as eventOccurred's, and no RFID tag is read.
using NetRpcLib;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>The events view of the running scenario, as the server would send it.</summary>
        public string EventsViewXml;

        public string getEventsViewAsXML()
        {
            return EventsViewXml;
        }

        public void eventChecked(uint eventKey, EventValue eventValue)
        {
            eventOccurred(eventValue);
        }

        public void drugEventOccurred(UnifiedDrugAdministration drug)
        {
            SessionLog.Add(drug.drugEvent + "=" + drug.route + "," + drug.isoDose.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void drugEventChecked(uint eventKey, UnifiedDrugAdministration drug)
        {
            drugEventOccurred(drug);
        }

        public PendingRFID getCurrentRFIDTag()
        {
            return new PendingRFID();
        }
    }
}
