// Stand-in for the outside library LLEAP.ScenarioCloud (the scenario cloud client; plain stand-in). Only its
// log, which the obstetrics screens write to, is called from issue 9's area.
using System.Diagnostics;

namespace LLEAP.ScenarioCloud
{
    public static class Log
    {
        public static void Info(string message)
        {
            Trace.WriteLine("INFO: " + message);
        }
    }
}
