namespace ObsaVex
{
    /// <summary>
    /// The licence level of the instructor application. The int value is what the server parameter
    /// "slc" carries and what the debrief application is started with.
    /// </summary>
    public enum LicenseType
    {
        None = 0,
        BasicIA = 1,
        FullIA = 2
    }

    /// <summary>
    /// The features a licence can switch on (see LicenseFeatures).
    /// </summary>
    public enum FeatureEnum
    {
        ConnectToSimViewServer,
        ConnectPatientMonitorToSession,
        SaveDebriefFile,
        ConnectToRemoteSessionViewer,
        SessionViewerCanRecordVideo,
        ConnectToManikin,
        ConnectToRemoteVirtualSimulationEngine,
        CTG,
        PatientMonitorConnectToLinkBox
    }
}
