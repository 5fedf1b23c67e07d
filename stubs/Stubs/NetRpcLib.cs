// Stand-in for NetRpcLib, the remote-call types of the simulator link (a device/server link): plain
// stand-in: the data the link carries, as far as the code names it.
// Stand-in for NetRpcLib (more of it): the event, drug and RFID records FensaRel's events panel sends and
// reads. Plain stand-in (server link): fields only.
// Stand-in for NetRpcLib (more of it): the sub-event record of a composite event. Plain stand-in (server link).
// Stand-in for NetRpcLib (the simulator link's remote-call data classes): the patient-state classes FensaRel's
// theme view reads and writes, and the patient cases of the scenario list. Plain stand-in (server
// data): fields only.
// Stand-in for NetRpcLib (the remote-call types of the simulator link, a device/server link): the types only the
// instructor program (012) uses, beside NetRpcLib.cs. Plain stand-in: data types and enums.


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

namespace NetRpcLib
{
    /// <summary>One response value a patient state sets.</summary>
    public class ParameterSettingInfo
    {
        public string parameterEnumName;
        public string value;
        public int setDelaySeconds;
        public int setTrendDurationSeconds;
        public string setTrendTypeEnumName;
        public string setTypeEnumName;
    }

    /// <summary>A patient state of a theme with everything it starts.</summary>
    public class ExtendedStateInfo
    {
        public int id;
        public string displayName;
        public string description;
        public bool isActive;
        public bool useInOnTheFly;
        public int transitionTime;
        public string transitionTypeEnum;
        public int defaultNrShocksToEnterState;
        public int defaultShockThreshold;
        public bool setAllOtherParamsToDefault;
        public ParameterSettingInfo[] paramsWithValues = new ParameterSettingInfo[0];
        public string[] mediaShown = new string[0];
        public string[] vocalSoundsPlayed = new string[0];
        public string[] trendsStarted = new string[0];
        public string[] handlersStarted = new string[0];
    }

    /// <summary>A patient case of the simulator's patient library.</summary>
    public class PatientDescription
    {
        public string id;
        public string name;
        public string shortDescription;
        public string group;
        public string licenseDescription;
        public string binaryFileName;
        public string introduction;
        public string generalLearningObjectives;
        public string specificLearningObjectives;
    }

    /// <summary>A patient state of the running theme, as the state list shows it.</summary>
    public class StateInfo
    {
        public int id;
        public string displayName;
        public string description;
        public bool isActive;
    }
}

namespace NetRpcLib
{
    /// <summary>A named argument of a log entry sent to the server.</summary>
    public class LogArgument
    {
        public string name;
        public string value;
    }

    /// <summary>The state of the debrief system as the server reports it ("SAPS_debriefingSystem_MissingOrLost").</summary>
    public enum DebriefingState
    {
        Ok = 0,
        Missing = 1,
        Lost = 2
    }
}

namespace NetRpcLib.Wcf
{
    /// <summary>The mode the server runs the session in.</summary>
    public enum ExecutionMode
    {
        Scenario,
        PatientCase,
        Manual
    }
}

namespace NetRpcLib.Sessions
{
    /// <summary>Placeholder: the program imports this namespace (MainWindowLib) but uses none of its types, and an
    /// empty namespace is not visible to another assembly.</summary>
    internal class NamespacePlaceholder
    {
    }
}
