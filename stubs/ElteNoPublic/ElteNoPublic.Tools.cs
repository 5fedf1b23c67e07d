// Stand-in for the outside library ElteNoPublic (more of it: which program is running; plain stand-in).
// FensaRel is hosted by the instructor application, never by the patient monitor.
namespace ElteNoPublic.Tools
{
    public static partial class Tools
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
