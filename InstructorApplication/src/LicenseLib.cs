using ObsaVex;

namespace InstructorApplication
{
    /// <summary>
    /// The licences of this station (ObsaVex.LicenseManager, which reads the licence store) and the licence the
    /// sessions started from here run under.
    /// </summary>
    static class LicenseLib
    {
        static LicenseManager licenseManager;

        /// <summary>Created on first use; not a Zalrevel-domain instructor computer.</summary>
        public static LicenseManager LicenseManager
        {
            get { return licenseManager ?? ( licenseManager = new LicenseManager( false ) ); }
        }

        /// <summary>
        /// Sets the session licence to the licence this station holds; called before the client connects to the
        /// server, as the session licence must be set before a session starts.
        /// </summary>
        public static void CheckAndSetSessionLicense()
        {
            SessionManager.get().SetSessionLicense( LicenseManager.LicenseType );
        }
    }
}
