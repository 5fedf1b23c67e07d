using System;
using NetDataLib;

namespace ObsaVex
{
    /// <summary>
    /// The PC's own wireless access point for the manikin (a Ralink adapter in access-point mode): its settings are
    /// read from the adapter's registry entries when the instructor program starts.
    /// </summary>
    public static class WLan
    {
        /// <summary>The access point's settings; null when the PC has no Ralink access-point adapter.</summary>
        public static RalinkAPSettingsSubSet AccessPointSettings { get; private set; }

        public static void configureWLAN()
        {
            try
            {
                if (RalinkAPSettingsSubSet.GetDriverDesc() == null)
                    return;
                RalinkAPSettingsSubSet settings = new RalinkAPSettingsSubSet();
                settings.ReadSettingsFromRegistry();
                AccessPointSettings = settings;
            }
            catch (Exception e)
            {
                // The adapter's registry key is opened for writing, which needs administrator rights.
                ClientWarningManager.get().reportException(e);
            }
        }
    }
}
