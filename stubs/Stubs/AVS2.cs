// Stand-in for AVS2, the client of the debrief/recording system (a server): plain stand-in. It holds
// the debrief status document and the session save path the client is given.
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
