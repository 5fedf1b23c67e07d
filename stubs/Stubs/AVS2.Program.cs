// Stand-in for AVS2 (the client of the debrief/recording system, a server): the debrief launcher only the
// instructor program (012) calls, beside AVS2.cs. Plain stand-in: the debrief application is not installed here,
// so a launch is only recorded.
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
