/*
 * Names the commands and notifications the instructor application handles, as one enum with no
 * explicit values. Members are numbered implicitly from zero in declaration order, so reordering
 * or inserting a member changes the numbers of every member after it.
 */
namespace InstructorApplication; 

public enum EventEnum {
    StartNewSession,
    RestartSession,
    SaveTheme,
    ReloadSession,
    ToggleScenarioExecuterMode,
    GotoDebriefViewer,
    TransferMediaFiles,
    AutoLabReports,

    /// <summary>
    /// Blank lines only group members visually and numbering continues across them, so Exit follows
    /// AutoLabReports (7) as 8 and TimerWindow is 16.
    /// </summary>
    Exit,
    CommonActions_123,
    CommonActions_ABC,
    CommonActions_Custom,

    ResetLayout,
    SaveLayout,
    DefaultEventView,
    DynamicEventView,

    TimerWindow,
    PatientMonitorSetup,
    PatientMonitor,
    EFMPatientMonitor,
    ManualDefibMonitor,
    AEDMonitor,
    SimulationSetup,
    ProfileEditor,
    SimDesigner,
    ActionEditor,
    LaunchSessionViewer,
    ToggleVcaSpeak,
    ToggleVcaMute,
    VoiceConf,

    SpO2MonitorProbeSetup,
    ResetBloodCounter,
    FillPrimeFluidsWizard,
    CalibrateBP,
    CalibrateLungValves,
    CalibrateIVFlowMeter,
    ChangeIVCatheterFilter,

    CheckManikinStatistics,
    ShowResetServo,
    ManikinActiveInPause,

    MessagesHistory,
    MessagesConfigure,

    SimStoreBrowse,
    SimStoreOptions,
    SimStoreRegister,
    SimStoreSynchronize,
    SimStoreImport,

    SupportMaterial,
    Help,
    About,
    LicenseManager,

    TogglePaused,
    ToggleFullScreen,
    ExitFullScreen,
    ToggleMenu,

    ToogleAllowLayout,
    StartPause,
    EndSession,
    AddComment,
    FastForward,
    BackToLastLayout,
    LoadScenarioLayout,
    StartOrResume,
    Pause,
    EditingBeforeStarting,
    BrowseUserLayouts,
    BrowseFactoryLayouts,

    ShowDisabledMessages,

    AddVideoBookmark,

    ScenarioUnpacked,
    DebriefingFailed,
    DebriefingMissing,
    DebriefingConnectionRestored,

    ToggleDynamicEventView,
    ParamLoggerGUI,

    SimStore2020Browse,
    SimStore2020SupportMaterial,

    /// <summary>
    /// This block runs from ConfigGeneralUnits as 77 through ConfigCPRGuidelines as 89.
    /// </summary>
    ConfigGeneralUnits,
    ConfigGeneralClientControl,
    ConfigSoundVolumes,
    ConfigSimulatorHardware,
    ConfigSimulatorAgeGender,
    ConfigLayoutCurveSpeed,
    ConfigDefibrillatorSettings,
    ConfigGeneralAlarmSettings,
    ConfigVitalSigns,
    ConfigEFMMonitor,
    ConfigOverrideNames,
    ConfigUnitsDose,
    ConfigCPRGuidelines,

    /// <summary>
    /// EFMEditor is the last member, at 90, giving 91 members in all; the trailing comma is allowed
    /// and does not add a value.
    /// </summary>
    EFMEditor,
}
