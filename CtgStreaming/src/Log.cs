using System;
using System.Diagnostics;

namespace CtgStreaming
{
    /// <summary>
    /// The library's log. Messages go to the trace listeners of the program that hosts it.
    /// </summary>
    public static class Log
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Error(Exception ex, string message)
        {
            Trace.TraceError(message + ": " + ex);
        }
    }
}
