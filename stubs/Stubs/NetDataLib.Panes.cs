// Stand-in for NetDataLib (the simulator link's data and warning library): members FensaRel's session and
// scenario panes call (issue 10). Plain stand-in: no warning behaviour is configured, so no priority is logged
// unless a test turns it on.
using System.Collections.Generic;

namespace NetDataLib
{
    public static partial class Log
    {
        public static void Error(string message)
        {
            System.Diagnostics.Trace.WriteLine("ERROR " + message);
        }
    }

    public partial class ClientWarningManager
    {
        public readonly WarningBehaviours warningBehaviours = new WarningBehaviours();
    }

    /// <summary>Which warning priorities are written to the local log.</summary>
    public class WarningBehaviours
    {
        public readonly HashSet<string> LoggedPriorities = new HashSet<string>();

        public bool LogWarning(string priority)
        {
            return LoggedPriorities.Contains(priority);
        }
    }
}
