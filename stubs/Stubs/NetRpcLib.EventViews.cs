// Stand-in for NetRpcLib (more of it): the event, drug and RFID records FensaRel's events panel sends and
// reads. Plain stand-in (server link): fields only.
namespace NetRpcLib
{
    public partial class EventValue
    {
        public string[] values;
    }

    /// <summary>A drug given, as the events panel reports it.</summary>
    public class UnifiedDrugAdministration
    {
        public string drugEvent;
        public string route;
        public string concAndUnitAsRegistered;
        public string doseAndUnitAsRegistered;
        public double isoDose;
        public int capTotalSeconds;
    }

    /// <summary>The RFID tag the simulator last read, with the volume it measured.</summary>
    public class PendingRFID
    {
        public string rfid;
        public double measuredVolume;
    }
}
