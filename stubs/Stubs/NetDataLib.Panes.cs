// Stand-in for NetDataLib (the simulator link's data and warning library): members FensaRel's session and
// scenario panes call (issue 10). Plain stand-in: a log line goes to the trace.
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
}
