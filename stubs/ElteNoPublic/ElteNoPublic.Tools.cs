// Stand-in for the outside library ElteNoPublic (more of it: which program is running; plain stand-in).
// FensaRel is hosted by the instructor application, never by the patient monitor.
namespace ElteNoPublic.Tools
{
    public static class Tools
    {
        public static bool IsInstructorApplication
        {
            get { return true; }
        }

        public static bool IsPatientMonitor
        {
            get { return false; }
        }
    }
}

namespace ElteNoPublic.Tools
{
    public static partial class Log
    {
        /// <summary>An information entry about an exception that was handled.</summary>
        public static void Info(System.Exception exception, string message, params object[] args) => Write("INFO", exception, message, args);
    }
}
