// Stand-in for AVS2, the client of the debrief/recording system (a server): plain stand-in. It holds
// the debrief status document and the session save path the client is given.
// Stand-in for AVS2 (the client of the debrief/recording system, a server): the debrief launcher only the
// instructor program (012) calls, beside AVS2.cs. Plain stand-in: the debrief application is not installed here,
// so a launch is only recorded.


namespace AVS2
{
    /// <summary>The debrief system's status, sent as XML in a server parameter.</summary>
    public class SimViewStatus
    {
    }

    public static class Client
    {
        public static string SessionSavePath { get; set; }
    }
}

namespace AVS2
{
    public static class Debrief
    {
        /// <summary>The last launch: session id, session licence, debrief host, local or not.</summary>
        public static object[] LastLaunch { get; private set; }

        public static void startDebriefApp(string sessionId, int sessionLicense, string hostName, bool local)
        {
            LastLaunch = new object[] { sessionId, sessionLicense, hostName, local };
        }
    }
}
