// Stand-in for NetRpcLib (the remote-call types of the simulator link, a device/server link): the types only the
// instructor program (012) uses, beside NetRpcLib.cs. Plain stand-in: data types and enums.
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
