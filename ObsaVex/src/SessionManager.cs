/*
 * Keeps the client-side state of one simulation session as a process-wide singleton and mirrors it
 * to the server through named parameters. ConnectionObtained must run once a net client exists: it
 * creates the mirrored parameters and hooks their listeners, and until then the start methods
 * throw and most members see null parameters. Start and restart methods pause the simulation and
 * upload the scenario, theme or patient files along with the running profile and layouts. They
 * then ask the server to start and record the run, simulation id and license. Server-side changes
 * come back through listeners that raise this class's events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using ManikinCapabilitiesHelperCsNet;
using AVS2;
using NetDataLib;
using NetParamLibCS;
using zipManager = SapsMonitorNS.zipManager;
using Log = NetDataLib.Log;
using Newtonsoft.Json;
using Zalrevel.ScenarioFileLib;
using SapsMonitorNS;
using Zalrevel.ManikinCapabilitiesHelper;
using Simbox.Client;
using SapsCommonResources;
using ManikinCapabilitiesHelperCsNet.ManikinCapabilities;

namespace ObsaVex
{
    public class SessionManager
    {
        public delegate void SessionStateHandler(bool sessionIsOngoing);
        public delegate void BoolEventHandler(bool value);

        /// <summary>
        /// Static, so listeners can subscribe without holding the instance; BroadcastState raises
        /// it with ongoingSessionExist whenever the master id or the debrief flag changes on the
        /// server.
        /// </summary>
        public static event SessionStateHandler SessionStateUpdated;

        /// <summary>
        /// Static cache of the last parsed debriefing status, replaced by every call to
        /// updateDebriefStatusFromString and set to null when the status string is empty.
        /// </summary>
        static AVS2.SimViewStatus _lastStatus = null;
        public delegate void DebriefingStatusDelegate(AVS2.SimViewStatus status);
        public event DebriefingStatusDelegate DebriefingStatusUpdated;

        /// <summary>
        /// startScenario and switchTheme cast the server's integer result straight to this enum, so
        /// values map by position: 0 Started, 1 FailedToStart, 2 NotAllowedToStart, 3
        /// RequiresHigherVersion. Reordering members changes what a server reply means.
        /// </summary>
        public enum ScenarioStartResult
        {
            Started,
            FailedToStart,
            NotAllowedToStart,
            RequiresHigherVersion
        }

        /// <summary>
        /// Handlers receive true only while a master id is set and the server is not in debriefing;
        /// see ongoingSessionExist.
        /// </summary>
        private void BroadcastState()
        {
            if (SessionStateUpdated != null)
            {
                SessionStateUpdated(ongoingSessionExist());
            }
        }

        /// <summary>
        /// Holds the shared context groups as JSON text of a string-to-string map; an empty or
        /// one-character value is read as an empty map.
        /// </summary>
        ParameterDocValue<string> iotSharedContextGroups;
        public event Action<Dictionary<string, string>> IoTSharedContextGroupsChanged;

        static private SessionManager mInstance = null;
        /// <summary>
        /// Evaluated once when the type is first used, so a patient monitor process and an
        /// instructor process on the same server use different list names.
        /// </summary>
        public static String ParameterListName = GetApplicationParameterListName("UT");
        private ParameterDocValue<bool> mClientConfigReadyDoc = null;
        /// <summary>
        /// Mirrors the server's master id; a non-empty value means some client owns a running
        /// session.
        /// </summary>
        private ParameterDocValue<string> mMasterExist = null;
        /// <summary>
        /// Its listener copies each new server value into mLastSimulationId and resets per-session
        /// bookkeeping.
        /// </summary>
        private ParameterDocValue<int> mSimulationID = null;
        private ParameterDocValue<int> executerVersion = null;
        /// <summary>
        /// Simulation clock in seconds; getSimulationTime reads it and returns 0 while it is null.
        /// </summary>
        private ParameterVariableInteger secondsVariable = null;
        /// <summary>
        /// Also serves as the connected flag: the start methods throw while it is null, which means
        /// ConnectionObtained has not run yet.
        /// </summary>
        private ParameterDocEventBool mPauseSimulationDoc = null;
        private ParameterDocValue<int> manikinTypeAsInt = null;
        /// <summary>
        /// The server value 1 or 101 counts as on-the-fly; this class itself only ever writes 101
        /// or 0.
        /// </summary>
        private ParameterDocValue<int> isOnTheFly = null;
        /// <summary>
        /// License as an integer on the server; SessionLicense converts it back to LicenseType.
        /// </summary>
        private ParameterDocValue<int> sessionLicense = null;
        private ParameterDocValue<int> isDebriefConnected = null;
        private ParameterDocValue<string> debriefSystemName = null;
        /// <summary>
        /// True while the server is in debriefing, which ongoingSessionExist treats as no session
        /// running.
        /// </summary>
        private ParameterDocEventBool debriefState = null;
        /// <summary>
        /// This field and the next four are created only when the process is not the patient
        /// monitor, so they stay null in the monitor.
        /// </summary>
        private ParameterDocValue<bool> disableDebriefUpload = null;
        private ParameterDocValue<string> sessionLanguage = null;
        private ParameterDocEventBool resetDebriefParameter = null;
        private ParameterDocValue<string> debriefingStatusParameter = null;
        private ParameterDocValue<string> stopScenarioReason = null;
        private ParameterDocValue<string> shutdownRequest = null;
        private ParameterDocValue<string> currentSimStoreScenarioId = null;
        /// <summary>
        /// Simulation id captured after the latest start or restart, or pushed by the server
        /// through simulationIdChanged.
        /// </summary>
        private int mLastSimulationId = 0;
        /// <summary>
        /// Set after this client successfully asks for a new session and cleared by the next master
        /// id change, so it bridges the gap before the server names a master.
        /// </summary>
        private bool mIsStartingNewSession = false;
        /// <summary>
        /// Cleared when the server reports a new simulation id and after a theme is saved through
        /// the dialog.
        /// </summary>
        public List<string> UnsavedEditedStates = new List<string>();

        public string mSelectedScenarioAtLogin;

        /// <summary>
        /// The file the session was started from; restartScenario and reloadScenario go back to it
        /// even after switchTheme or a theme save has changed CurrentSessionFilePath.
        /// </summary>
        private string CurrentSessionOrigFilePath = "";
        private string CurrentSessionFilePath = "";
        private string CurrentUserActionPath = "";
        public string PatientMonitorEFMMode = "";
        /// <summary>
        /// Fallback copy of sessionSavedTime, so a failed save can restore the previous value.
        /// </summary>
        private int lastSessionSavedTime = 0;
        private int sessionSavedTime = 0;
        /// <summary>
        /// Null until ConnectingToVirtualManikin is called; IsVirtualManikin reads null as true.
        /// </summary>
        private bool? isVirtualManikin = null;

        private string currentPatientId = "";

        bool anyReporterRoleHasInstructorRights = false;
        public delegate void ReporterRoleHandler(List<uint> roles);
        public ReporterRoleHandler ReporterRolesUpdated;

        /// <summary>
        /// Replaced, not copied, by SetReporterRolesUsed, so the list is the caller's own instance.
        /// </summary>
        private List<uint> reporterRolesUsed = new List<uint>();
        /// <summary>
        /// Starts true except in the patient monitor; while it is true, ReporterRolesUsed returns
        /// null.
        /// </summary>
        private bool isWaitingForReporterRoles = true;

        /// <summary>
        /// Held locally until ApplySessionLicense writes it to the server after a start or restart.
        /// </summary>
        private LicenseType overwriteSessionLicense = LicenseType.None;
        public event Action<LicenseType> SessionLicenseChanged;
        public event BoolEventHandler ClientConfigReadyUpdated;

        /// <summary>
        /// The same server flag as ClientConfigReadyUpdated, given as a status.
        /// </summary>
        public enum ConfigPerformedStatus
        {
            ConfigCompleted,
            ConfigNotCompleted
        }
        public delegate void ConfigPerformedStatusHandler(ConfigPerformedStatus status);
        public event ConfigPerformedStatusHandler ClientConfigPerformedUpdated;
        /// <summary>
        /// Local value that wins over the server flag until the server's on-the-fly value changes,
        /// which resets it to null.
        /// </summary>
        bool? overrideIsOnTheFly;

        /// <summary>
        /// Any positive server value counts as connected; before ConnectionObtained this is false.
        /// </summary>
        public bool IsDebriefConnected => isDebriefConnected != null && isDebriefConnected.paramValue > 0;

        public string DebriefSystemName
        {
            get
            {
                // Returns an empty string before the parameter has been created.
                return debriefSystemName == null ? "" : debriefSystemName.paramValue;
            }
        }
        /// <summary>
        /// Sent when a session has ended and shows the reason.
        /// </summary>
        public void SetStopScenarioReason(string val)
        {
            // Writes the reason to the server parameter and then drops the session stopwatch; the
            // parameter is created only outside the patient monitor.
            stopScenarioReason.paramValue = val;
            ReportSessionEnded();
        }

        /// <summary>
        /// The field initializer uses UnknownManikin, but the constructor replaces it with Unknown,
        /// the value the other checks in this class compare against.
        /// </summary>
        private ManikinNameEnum manikinType = ManikinNameEnum.UnknownManikin;
        private string manikinFirmWareVersion = string.Empty;
        private string manikinProtocolVersion = string.Empty;

        public bool IsGeneratingEFM = false;

        public bool IsPerformingManualFastForward = false;

        public AVS2.SimViewStatus LastDebriefingStatus => _lastStatus;

        public string GetCurrentSessionFilePath()
        {
            return CurrentSessionFilePath;
        }

        public string GetCurrentPatientID()
        {
            return currentPatientId;
        }

        public string GetCurrentUserActionPath()
        {
            return CurrentUserActionPath;
        }

        public int SessionSavedTime
        {
            get { return sessionSavedTime; }
        }

        public bool IsVirtualManikin
        {
            // Until ConnectingToVirtualManikin is called, the manikin counts as virtual, which
            // makes manikinTypeChanged turn on all optional capabilities.
            get { return isVirtualManikin ?? true; }
        }

        /// <summary>
        /// True if any of the reporter roles can allow instructor actions.
        /// </summary>
        public bool AnyReporterRoleHasInstructorRights
        {
            get { return anyReporterRoleHasInstructorRights; }
        }

        /// <summary>
        /// True if any reporter role can be used.
        /// </summary>
        public bool AnyReporterRoleUsed
        {
            get { return reporterRolesUsed.Count > 0; }
        }

        /// <summary>
        /// Stores the caller's list and ends the waiting state. ReporterRolesUpdated fires only if
        /// the class was still waiting, so replacing roles a second time raises nothing.
        /// </summary>
        public void SetReporterRolesUsed(List<uint> _reporterRolesUsed, bool anyHasInstructorRights)
        {
            anyReporterRoleHasInstructorRights = anyHasInstructorRights;
            reporterRolesUsed = _reporterRolesUsed;
            IsWaitingForReporterRoles = false;
        }

        /// <summary>
        /// Same effect as SetReporterRolesUsed with an empty list and no instructor rights.
        /// </summary>
        public void ClearReporterRolesUsed()
        {
            anyReporterRoleHasInstructorRights = false;
            reporterRolesUsed = new List<uint>();
            IsWaitingForReporterRoles = false;
        }

        public bool IsWaitingForReporterRoles
        {
            get { return isWaitingForReporterRoles; }
            set
            {
                // Only a real change raises ReporterRolesUpdated; handlers get null while waiting
                // and the current list once waiting ends.
                if (value != isWaitingForReporterRoles)
                {
                    isWaitingForReporterRoles = value;
                    if (ReporterRolesUpdated != null)
                    {
                        ReporterRolesUpdated(isWaitingForReporterRoles ? null : reporterRolesUsed);
                    }
                }
            }
        }

        public List<uint> ReporterRolesUsed
        {
            get
            {
                // Callers must handle null, which means the roles are not known yet.
                return isWaitingForReporterRoles ? null : reporterRolesUsed;
            }
        }

        /// <summary>
        /// Example: allowed {2, 5} with roles used {5} gives true; allowed {2} with roles used {3}
        /// gives false; allowed {2} with no roles used gives false; allowed {} gives true whatever
        /// is used. The waiting flag is not consulted, so an unknown role list behaves like an
        /// empty one.
        /// </summary>
        public bool ShowForReporterRole(List<uint> reporterRolesAllowed)
        {
            // if there are none allowed roles, return true for any role used
            // return false if any roles are used, but we are not in a role
            // return true if any roles used match any of the allowed roles

            if (reporterRolesAllowed.Count > 0 && reporterRolesUsed.Count > 0)
            {
                foreach (uint allowedRole in reporterRolesAllowed)
                {
                    foreach (uint roleUsed in reporterRolesUsed)
                    {
                        if (allowedRole == roleUsed)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            // Reached when at least one list is empty: true only if nothing is restricted.
            return reporterRolesAllowed.Count == 0 ? true : false;
        }

        public bool allowSimplifiedVentilationReporting()
        {
            // Since && binds tighter than ||, this reads as "type is not in the excluded list" OR
            // "baby or newborn with CPR feedback switched off". Simulator3G and SimNewB3G are
            // excluded by the first part but can still qualify through the second.
            return manikinType != ManikinNameEnum.Unknown &&
                   manikinType != ManikinNameEnum.SimMan &&
                   manikinType != ManikinNameEnum.SimBaby &&
                   manikinType != ManikinNameEnum.SimNewB &&
                   manikinType != ManikinNameEnum.SimPad &&
                   manikinType != ManikinNameEnum.Simman3G &&
                   manikinType != ManikinNameEnum.Little_CPR &&
                   manikinType != ManikinNameEnum.Simulator3G &&
                    manikinType != ManikinNameEnum.SimNewB3G ||
                   (IsBabyOrNewborn() && IsQCPRDisabled());
        }

        public bool allowSimplifiedCompressionReporting()
        {
            // Same shape as the ventilation check, with a longer exclusion list that also covers
            // the BLS and CPR training types; the trailing || clause can again re-admit
            // Simulator3G and SimNewB3G.
            return manikinType != ManikinNameEnum.Unknown &&
                   manikinType != ManikinNameEnum.SimMan &&
                   manikinType != ManikinNameEnum.Simbaby &&
                   manikinType != ManikinNameEnum.SimBaby &&
                   manikinType != ManikinNameEnum.SimNewB &&
                   manikinType != ManikinNameEnum.SimPad &&
                   manikinType != ManikinNameEnum.Simman3G &&
                   manikinType != ManikinNameEnum.Simulator3G &&
                   manikinType != ManikinNameEnum.SimNewB3G &&
                   manikinType != ManikinNameEnum.Ambu_BabyBLS &&
                   manikinType != ManikinNameEnum.Ambu_JuniorBLS &&
                   manikinType != ManikinNameEnum.AdultBLS &&
                   manikinType != ManikinNameEnum.Ambu_B_Zalrevel &&
                   manikinType != ManikinNameEnum.Little_CPR ||
                   (IsBabyOrNewborn() && IsQCPRDisabled());
        }

        private bool IsBabyOrNewborn()
        {
            // The four types treated as infant or newborn for the CPR feedback checks.
            switch (manikinType)
            {
                case ManikinNameEnum.Simbaby:
                case ManikinNameEnum.SimBabyClassic:
                case ManikinNameEnum.Simulator3G:
                case ManikinNameEnum.SimNewB3G:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A server setting of -1 counts as feedback switched off. The newborn setting is checked
        /// only for SimNewB3G and the baby setting only for Simulator3G, so Simbaby and
        /// SimBabyClassic always give false here.
        /// </summary>
        private bool IsQCPRDisabled()
        {
            if (!IsBabyOrNewborn())
                return false;

            if (NetClientLib.NetClientManager.sGet().easyGetInt("CPRfeedbackNewborn", "") == -1
                && this.manikinType == ManikinNameEnum.SimNewB3G)
                return true;

            if (NetClientLib.NetClientManager.sGet().easyGetInt("CPRfeedbackBaby", "") == -1
                && this.manikinType == ManikinNameEnum.Simulator3G)
                return true;
            
            return false;
        }

        public void ConnectingToVirtualManikin(bool isVirtual)
        {
            // Decides which capability path manikinTypeChanged takes, so call it before
            // ConnectionObtained for it to affect the first sync.
            isVirtualManikin = isVirtual;
        }

        public ManikinNameEnum ManikinType
        {
            get { return manikinType; }
            set
            {
                // Before connection only the local field changes; ConnectionObtained then pushes a
                // known type to the server.
                manikinType = value;
                if (manikinTypeAsInt != null)
                {
                    manikinTypeAsInt.paramValue = ManikinTypeManager.GetManikinIntFromType(value);
                }
            }
        }

        /// <summary>
        /// True for a birthing manikin: one the capabilities give the pregnancy responses (labour
        /// contractions) to.
        /// </summary>
        public bool ManikinIsPregnant
        {
            get
            {
                // The pregnancy check goes through the capabilities model for the current type,
                // not through a fixed list of manikin types.
                return ManikinCapabilitiesModel.@get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.ZalrevelResponsePregnantDeliverInXContractions, manikinType);
            }
        }

        public string ManikinFirmWareVersion
        {
            get { return manikinFirmWareVersion; }
            set
            {
                if (value != manikinFirmWareVersion)
                {
                    manikinFirmWareVersion = value;
                }
            }
        }

        public string ManikinProtocolVersion
        {
            get
            {
                return manikinProtocolVersion;
            }
            set
            {
                if (value != manikinProtocolVersion)
                {
                    manikinProtocolVersion = value;
                }
            }
        }

        /// <summary>
        /// Last scenario or theme passed to copyScenarioToServer, exposed through ScenarioFilePath.
        /// </summary>
        String _scenarioFilePath = "";

        private string _sessionStartedType = "";
        private string _sessionStartedFilename = "";
        /// <summary>
        /// Replaced with a running stopwatch by ReportSessionStarted and set to null by
        /// ReportSessionEnded.
        /// </summary>
        private Stopwatch _sessionStartedWatch = new Stopwatch();
        private Dictionary<string, bool> _reportedSDKParameters = new Dictionary<string, bool>();

        private SessionManager()
        {
            manikinType = ManikinNameEnum.Unknown;
            // The patient monitor does not wait for reporter roles, so ReporterRolesUsed returns
            // its empty list there from the start.
            isWaitingForReporterRoles = !isPatientMonitor();
            ManikinFirmWareVersion = string.Empty;
        }

        public static SessionManager @get()
        {
            // Lazy creation on first call; every later call returns the same instance.
            if (mInstance == null)
                mInstance = new SessionManager();

            return mInstance;
        }

        public static SessionManager Instance => @get();

        /// <summary>
        /// Set by the patient monitor when it is connected straight to the link box rather than to
        /// a session.
        /// </summary>
        public static bool IsPatientMonitorConnectedDirectlyToLinkbox { get; set; }

        /// <summary>
        /// Call this before client has connected to server - must set the session license before starting a session.
        /// </summary>
        public void SetSessionLicense(LicenseType overwriteSessionLicense)
        {
            // Not sent here; ApplySessionLicense writes it to the server after each successful
            // start or restart.
            this.overwriteSessionLicense = overwriteSessionLicense;
        }

        public LicenseType GetLocalSessionLicense()
        {
            // Returns the locally set value, which can differ from SessionLicense, the server's
            // current value.
            return overwriteSessionLicense;
        }

        private void ApplySessionLicense()
        {
            // Requires ConnectionObtained to have created the parameter.
            sessionLicense.paramValue = (int)overwriteSessionLicense;
        }

        public LicenseType SessionLicense
        {
            get
            {
                LicenseType temp;

                // The integer is converted through its text form. Any integer text parses, so a
                // number with no named LicenseType member is still returned as that number; None
                // comes back only when parsing fails.
                if (Enum.TryParse(sessionLicense.paramValue.ToString(), out temp))
                    return temp;

                return LicenseType.None;
            }
        }

        private void SessionLicenseChangedHandler(object sender, EventArgs args)
        {
            // Raised for every server change of the license parameter, carrying the parsed value.
            if (SessionLicenseChanged != null)
                SessionLicenseChanged(SessionLicense);
        }

        /// <summary>
        /// Publishes the same server flag in two forms, a bool and a ConfigPerformedStatus;
        /// ConnectionObtained also calls it directly to send out the initial state.
        /// </summary>
        private void ClientConfigReadyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ClientConfigReadyUpdated != null && mClientConfigReadyDoc != null)
                ClientConfigReadyUpdated(mClientConfigReadyDoc.paramValue);
            if (ClientConfigPerformedUpdated != null && mClientConfigReadyDoc != null)
                ClientConfigPerformedUpdated(mClientConfigReadyDoc.paramValue ? ConfigPerformedStatus.ConfigCompleted : ConfigPerformedStatus.ConfigNotCompleted);
        }

        public bool IsConfigReady()
        {
            // False before connection and whenever the parameter could not be created.
            return (mClientConfigReadyDoc != null && mClientConfigReadyDoc.paramValue);
        }
        public void SetConfigReady()
        {
            // Requires the config parameter to exist; its listener then raises both config events.
            mClientConfigReadyDoc.paramValue = true;
        }

        public static bool IsPM()
        {
            // Case-insensitive match on the whole entry assembly name, which includes version and
            // culture text, so any "monitor" in it counts.
            return Assembly.GetEntryAssembly().GetName().FullName.ToLower().Contains("monitor");
        }

        public static string GetApplicationParameterListName(string org)
        {
            // Inside the forms designer no entry assembly is inspected and the name is returned
            // unchanged.
            if (System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return org;

            // Example: "UT" becomes "UT_PM" in the patient monitor and stays "UT" elsewhere.
            if (IsPM())
                return org + "_PM"; // This avoid to have same parameter list name for SessionManager.
            return org;
        }

        /// <summary>
        /// Creates each mirrored parameter in ParameterListName with the same type code and size
        /// argument and attaches listeners. Parameters inside try blocks may stay null if creation
        /// fails, and the five debrief-related ones are skipped in the patient monitor.
        /// </summary>
        public void ConnectionObtained(NetClientLib.INetClient initializedNetClient)
        {
            NetClientLib.ParameterMaker pMaker = NetClientLib.ParameterMaker.sGet();
            bool isPMFlagValue = IsPM();

            manikinTypeAsInt = pMaker.createServerMirrorParameter(ParameterListName, "ManikinTypeAsInt", ParameterTypes.UMA_INT, 4) as ParameterDocValue<int>;
            // A type set before connection is pushed to the server now; if it is still Unknown,
            // the server value is kept and read back below.
            if (manikinTypeAsInt != null && ManikinType != ManikinNameEnum.Unknown)
                manikinTypeAsInt.paramValue = ManikinTypeManager.GetManikinIntFromType(ManikinType);
            manikinTypeAsInt.AddValueListener(manikinTypeChanged);
            mPauseSimulationDoc = pMaker.createServerMirrorParameter(ParameterListName, "Pause Simulation", ParameterTypes.UMA_BOOL, 4) as ParameterDocEventBool;

            try
            {
                mClientConfigReadyDoc = pMaker.createServerMirrorParameter(ParameterListName, "ClientConfigReady", ParameterTypes.UMA_BOOL, 4) as ParameterDocValue<bool>;
                // If creation fails, mClientConfigReadyDoc stays null and IsConfigReady reports
                // false.
                mClientConfigReadyDoc.AddValueListener(ClientConfigReadyChanged);
            }
            catch (Exception)
            {
                // dont really care right now, since we only support patron and simview
            }

            mMasterExist = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_masterId", ParameterTypes.UMA_STRING, 4) as ParameterDocValue<string>;
            mMasterExist.AddValueListener(masterChanged);

            isOnTheFly = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_IsOnTheFly", ParameterTypes.UMA_INT, 4) as ParameterDocValue<int>;
            isOnTheFly.AddValueListener(IsOnTheFlyChanged);
            secondsVariable = pMaker.createServerMirrorParameter(ParameterListName, "seconds", ParameterTypes.UMA_VAR_INT, 4) as ParameterVariableInteger;

            mSimulationID = pMaker.createServerMirrorParameter(ParameterListName, "simulationID", ParameterTypes.UMA_INT, 4) as ParameterDocValue<int>;
            mSimulationID.AddValueListener(simulationIdChanged);
            // Records the server's current simulation id right away, so getLastStartedSimulationID
            // has a value before any start.
            mLastSimulationId = getCurrentSimulationID();

            executerVersion = pMaker.createServerMirrorParameter(ParameterListName, "UMA ExecuterVersion", ParameterTypes.UMA_INT, 4) as ParameterDocValue<int>;

            sessionLicense = pMaker.createServerMirrorParameter(ParameterListName, "slc", ParameterTypes.UMA_INT, 4) as ParameterDocValue<int>;
            sessionLicense.AddValueListener(SessionLicenseChangedHandler);

            debriefState = pMaker.createServerMirrorParameter(ParameterListName, "Go to Debriefing", ParameterTypes.UMA_BOOL, 4) as ParameterDocEventBool;
            debriefState.AddValueListener(debriefStateChanged);

            try
            {
                sessionLanguage = pMaker.createServerMirrorParameter(ParameterListName, "SessionLanguage", ParameterTypes.UMA_STRING, 4) as ParameterDocValue<string>;
                sessionLanguage.AddValueListener(onServerSessionLanguageChanged);
            }
            catch (Exception)
            {
            }

            // The patient monitor skips these debrief parameters, leaving them null there.
            if (!isPMFlagValue)
            {
                disableDebriefUpload = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_DisableDebriefUpload", ParameterTypes.UMA_BOOL, 4) as ParameterDocValue<bool>;
            }
            if (!isPMFlagValue)
            {
                resetDebriefParameter = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_debriefSystem_reset", ParameterTypes.UMA_BOOL, 4) as ParameterDocEventBool;
            }
            if (!isPMFlagValue)
            {
                debriefingStatusParameter = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_debriefSystem_Status", ParameterTypes.UMA_STRING, 4) as ParameterDocValue<string>;
                debriefingStatusParameter.AddValueListener(onDebriefingStatusParameterChanged);
                stopScenarioReason = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_stopScenarioReason", ParameterTypes.UMA_STRING, 4) as ParameterDocValue<string>;
            }

            try
            {
                shutdownRequest = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_ShutdownRequest", ParameterTypes.UMA_STRING, 4) as ParameterDocValue<string>;
                isDebriefConnected = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_debriefingSystem_Connected", ParameterTypes.UMA_INT, 4) as ParameterDocValue<int>;
                debriefSystemName = pMaker.createServerMirrorParameter(ParameterListName, "SAPS_AVS2ServerName", ParameterTypes.UMA_STRING, 4) as ParameterDocValue<string>;
            }
            catch (Exception)
            {
            }

            try
            {
                currentSimStoreScenarioId = pMaker.createServerMirrorParameter(ParameterListName, "CurrentSimStoreScenarioId", ParameterTypes.UMA_STRING, 4) as ParameterDocValue<string>;
            }
            catch (Exception e)
            {
                NetDataLib.Log.Error(e, "Error setting up SimStore guid param doc");
            }


            try
            {
                iotSharedContextGroups = NetClientLib.ParameterMaker.sGet().createServerMirrorParameter(
                        ParameterListName, "SAPS_iotSharedContextGroups", ParameterTypes.UMA_STRING,
                        4) as ParameterDocValue<string>;
                iotSharedContextGroups.AddValueListener(OnIoTSharedContextGroupsChanged);
            }
            catch (Exception e)
            {
                NetDataLib.Log.Error(e, "Error subscribing to parameter SAPS_iotSharedContextGroups");
            }

            // The listener is attached only if the parameter was created above.
            if (shutdownRequest != null)
            {
                shutdownRequest.AddValueListener(onShutdownRequestChanged);
            }

            // Forces one sync from the server's manikin type, which also refreshes capabilities
            // and folders.
            manikinTypeChanged(null, null);
            MasterManager masterManager = MasterManager.@get();

            // Sends the server's current config-ready state to existing subscribers.
            ClientConfigReadyChanged(null, null);
        }

        public bool isPatientMonitor()
        {
            // Same test as IsPM, as an instance method.
            return Assembly.GetEntryAssembly().GetName().FullName.ToLower().Contains("monitor");
        }

        public bool isInstructorApplication()
        {
            // Unlike the monitor test, this match is case-sensitive.
            return Assembly.GetEntryAssembly().GetName().FullName.Contains("InstructorApplication");
        }

        public bool ongoingSessionExist()
        {
            // No session before connection or while the master id is null.
            if (mMasterExist == null || mMasterExist.paramValue == null)
            {
                return false;
            }

            // A session counts as ongoing only when a master id is set and the server is not in
            // debriefing.
            return debriefState.paramValue == false && mMasterExist.paramValue.Length > 0;
        }

        public string GetSessionLanguageOnServer()
        {
            // Requires ConnectionObtained; the value is the culture name written by startScenario
            // or startPatient.
            return sessionLanguage.paramValue;
        }

        public bool isMasterClient()
        {
            // Compares this client's own master id with the one the server mirrors.
            return MasterManager.getOwnMasterId().Equals(mMasterExist.paramValue);
        }
        public int ExecuterVersion => executerVersion.paramValue;

        /// <summary>
        /// This function is used to make a run time check if this executer has become the master of the server.
        /// </summary>
        /// <returns></returns>
        public bool isBecomingMasterClient()
        {
            // True from a successful start call until masterChanged clears it on the next master
            // id change.
            return mIsStartingNewSession;
        }
        void IsOnTheFlyChanged(object sender, EventArgs args)
        {
            // Any server change drops the local override, so the server value is used again.
            overrideIsOnTheFly = null;
        }
        public bool IsOnTheFly
        {
            get
            {
                if (overrideIsOnTheFly != null)
                    return (bool)overrideIsOnTheFly;

                // Both 1 and 101 count as on-the-fly; this class writes 101 for true.
                return isOnTheFly.paramValue == 1 || isOnTheFly.paramValue == 101;
            }
            set
            {
                // Wins over the server value until the server's on-the-fly parameter next changes.
                overrideIsOnTheFly = value;
            }
        }

        public bool IsAHealthyTheme(string name)
        {
            // Case-sensitive. Example: "Healthy patient.thx" matches, so saveCurrentThemeAs names
            // the saved file "Theme for Healthy patient.thx".
            return name != null && name.StartsWith("Healthy") && name.Contains("patient");
        }

        /// <summary>
        /// Requires ConnectionObtained (throws otherwise) and returns FailedToStart while the
        /// server connection is down. The simulation is paused, files are uploaded, and only when
        /// the server answers Started are the run, simulation id and license recorded.
        /// </summary>
        public ScenarioStartResult startScenario(String scenario, bool isOnTheFly)
        {
            if (mPauseSimulationDoc == null)
            {
                throw new System.Exception("Must be connected to start a scenario!");
            }

            if (NetClientLib.NetClientManager.sGet().isServerConnectionOk() == false)
            {
                return ScenarioStartResult.FailedToStart;
            }

            // First, make sure to pause the simulation.
            mPauseSimulationDoc.TriggerEvent(null, null);
            // Pausing comes before the upload, so the current session does not keep running while
            // files are replaced.
            NetClientLib.NetClientManager.sGet().prepareForNewSession();

            // A bare file name is resolved against the local scenario directory; rooted paths are
            // used as given.
            if (!Path.IsPathRooted(scenario))
            {
                scenario = Path.Combine(FolderManager.Get().GetLocalScenarioDirectory(null), scenario);
            }
            // Both paths are set here; switchTheme and saveCurrentThemeAs later change only
            // CurrentSessionFilePath.
            CurrentSessionOrigFilePath = CurrentSessionFilePath = scenario;
            CurrentUserActionPath = "";

            String scenarioFileNameOnly = Path.GetFileName(scenario);
            // Uploads the scenario and keeps a local copy in the pending folder; the profile goes
            // up with no merge profiles.
            copyScenarioToServer(scenario);
            copyScenarioToTemp(scenario);
            copyProfileToServer("");
            // The session language comes from the current resources and is mirrored so the other
            // clients switch to it.
            sessionLanguage.paramValue = SessionResources.Get().GetSessionLanguage().Name;

            // Written before the start call so the server has the flag in place when the scenario
            // starts.
            this.isOnTheFly.paramValue = isOnTheFly ? 101 : 0;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Sends only the file name; the server finds the file through the relative path used
            // by copyScenarioToServer.
            ScenarioStartResult result = (ScenarioStartResult)(NetClientLib.NetClientManager.sGet().startScenario(scenarioFileNameOnly, UserManager.@get().localUserId, ProfileManager.@get().RunningProfile, MasterManager.getOwnMasterId()));

            if (result == ScenarioStartResult.Started)
            {
                // A file ending in ".thx", in any letter case, is reported as a theme and anything
                // else as a scenario.
                string sessionType = scenario.EndsWith(".thx", StringComparison.OrdinalIgnoreCase) ? "Theme" : "Scenario";
                // Marks this client as becoming master until the server's master id changes.
                mIsStartingNewSession = true;
                ReportSessionStarted(sw, Path.GetFileName(scenarioFileNameOnly), sessionType);

                // Taken after the start call, so it should reflect the new run; a 0 here is logged
                // as a warning.
                mLastSimulationId = getCurrentSimulationID();

                ApplySessionLicense();

                return ScenarioStartResult.Started;
            }
            return result;
        }

        /// <summary>
        /// Needs the same connection as startScenario. It uploads a theme into the running session
        /// but, unlike startScenario, does not pause, reset the on-the-fly flag or re-record the
        /// license.
        /// </summary>
        public ScenarioStartResult switchTheme(String theme)
        {
            if (mPauseSimulationDoc == null)
            {
                throw new System.Exception("Must be connected to start a new theme!");
            }

            if (NetClientLib.NetClientManager.sGet().isServerConnectionOk() == false)
            {
                return ScenarioStartResult.FailedToStart;
            }

            // A bare name is resolved against the local themes directory.
            if (!Path.IsPathRooted(theme))
            {
                theme = Path.Combine(FolderManager.Get().GetLocalThemesDirectory(null, true), theme);
            }

            String themeFileNameOnly = Path.GetFileName(theme);
            copyScenarioToServer(theme);
            copyScenarioToTemp(theme);

            // Only the current path changes; CurrentSessionOrigFilePath still points at the
            // original scenario, which restartScenario returns to.
            CurrentSessionFilePath = theme;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // The server's integer reply is cast by position onto ScenarioStartResult.
            return (ScenarioStartResult)(NetClientLib.NetClientManager.sGet().switchTheme(themeFileNameOnly));
        }

        /// <summary>
        /// Restarts the server session from the original file, not from a theme switched in later.
        /// </summary>
        public void restartScenario()
        {
            // Read first, because writing the parameter below can make the server change it and
            // clear any local override.
            bool isOnTheFly = IsOnTheFly;
            copyProfileToServer("");
            this.isOnTheFly.paramValue = isOnTheFly ? 101 : 0;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            NetClientLib.NetClientManager.sGet().restartScenario(UserManager.@get().localUserId, MasterManager.getOwnMasterId());

            // Drops any theme switched in during the run, so saves and reports use the original
            // file.
            CurrentSessionFilePath = CurrentSessionOrigFilePath;

            String scenarioOrPatient = CurrentSessionFilePath;
            string sessionType = scenarioOrPatient.EndsWith(".thx", StringComparison.OrdinalIgnoreCase) ? "Theme" : "Scenario";
            ReportSessionStarted(sw, Path.GetFileName(scenarioOrPatient), sessionType);

            mLastSimulationId = getCurrentSimulationID();

            ApplySessionLicense();
        }

        public void reloadScenario()
        {
            // Runs the full start path again with the original file and the current on-the-fly
            // value.
            startScenario(CurrentSessionOrigFilePath, IsOnTheFly);
        }

        private bool copyScenarioToServer(String scenario)
        {
            // Remembers the last scenario or theme uploaded, whether or not the upload works.
            _scenarioFilePath = scenario;
            String scenarioRelativePath = FolderManager.Get().MakeRelativeServerPath(scenario);
            return (NetClientLib.NetClientManager.sGet().uploadFileAndWait(scenario, scenarioRelativePath));
        }

        private bool copyScenarioToTemp(String scenario)
        {
            // Takes the parent of the current session folder, swaps the case-sensitive text
            // "Client_IA" for "Server", then adds "PendingSessionFiles". Example: a session folder
            // of C:\Data\Client_IA\Sessions gives C:\Data\Server\PendingSessionFiles.
            String safeTempFolder = Path.Combine(Path.GetDirectoryName(FolderManager.Get().GetCurrentSessionFolder()).Replace("Client_IA", "Server"), "PendingSessionFiles");

            try
            {
                if (!System.IO.Directory.Exists(safeTempFolder))
                {
                    System.IO.Directory.CreateDirectory(safeTempFolder);
                }

                string destinationFile = System.IO.Path.Combine(safeTempFolder, Path.GetFileName(scenario));
                // An existing copy with the same file name is overwritten.
                System.IO.File.Copy(scenario, destinationFile, true);
            }
            catch (IOException)
            {
                // Only IOException becomes false; other exceptions such as access errors reach the
                // caller.
                return false;
            }

            return true;
        }

        private bool copyHandlerToServer(String handler)
        {
            // Same upload as copyScenarioToServer, but does not update _scenarioFilePath.
            String scenarioRelativePath = FolderManager.Get().MakeRelativeServerPath(handler);
            return (NetClientLib.NetClientManager.sGet().uploadFileAndWait(handler, scenarioRelativePath));
        }

        /// <summary>
        /// Does nothing if the local profile directory is missing. Otherwise it uploads the running
        /// profile if it exists, every monitor layout, and each listed merge profile found in that
        /// directory.
        /// </summary>
        private void copyProfileToServer(String mergeProfileFileNames)
        {
            String defaultProfile = ProfileManager.@get().GetDefaultProfile();
            String localProfileDir = FolderManager.Get().GetLocalProfileDirectory();
            if (Directory.Exists(localProfileDir))
            {
                if (ProfileManager.@get().FileExists(ProfileManager.@get().RunningProfile))
                {
                    String profileWithPathName = ProfileManager.@get().RunningProfileWithPath;
                    String serverProfileRelativePathName = FolderManager.Get().MakeRelativeServerPath(profileWithPathName);
                    NetClientLib.NetClientManager.sGet().uploadFileAndWait(profileWithPathName, serverProfileRelativePathName);
                }

                // Layouts are uploaded with every profile upload, so the server always has the
                // current monitor layouts.
                copyLayoutsToServer(FolderManager.Get().GetLocalMonitorFileDirectory());

                // Names are separated by semicolons and empty entries are dropped. Example:
                // "a.prf;;b.prf" gives a.prf and b.prf, and an empty string uploads no merge
                // profiles.
                String[] mergeProfFileNames = mergeProfileFileNames.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String mergeName in mergeProfFileNames)
                {
                    String mergeProfileNameWithPath = localProfileDir + Path.DirectorySeparatorChar + mergeName;
                    if (File.Exists(mergeProfileNameWithPath))
                    {
                        String serverMergeProfileRelativePathName = FolderManager.Get().MakeRelativeServerPath(mergeProfileNameWithPath);
                        NetClientLib.NetClientManager.sGet().uploadFileAndWait(mergeProfileNameWithPath, serverMergeProfileRelativePathName);
                    }
                }
            }
        }


        public void copyLayoutsToServer(String localDir)
        {
            // Only the top level of localDir is searched; a missing directory makes
            // Directory.GetFiles throw.
            foreach (String fileWithPath in Directory.GetFiles(localDir, "*.monlt"))
            {
                String serverMergeProfileRelativePathName = FolderManager.Get().MakeRelativeServerPath(fileWithPath);
                NetClientLib.NetClientManager.sGet().uploadFileAndWait(fileWithPath, serverMergeProfileRelativePathName);
            }
        }

        /// <summary>
        /// Requires ConnectionObtained (throws otherwise) and returns true once the server call has
        /// been made. Unlike startScenario, it does not check the server connection first and does
        /// not read a start result.
        /// </summary>
        public bool startPatient(String patientId, String useractionFileName, String mergeProfileFileNames)
        {
            if (mPauseSimulationDoc == null)
            {
                throw new System.Exception("Must be connected to start a patient!");
            }

            // First, make sure to pause the simulation.
            mPauseSimulationDoc.TriggerEvent(null, null);
            NetClientLib.NetClientManager.sGet().prepareForNewSession();

            // Merge profiles and the user action file with its picture go up before the start
            // call.
            copyProfileToServer(mergeProfileFileNames);
            copyUseractionFileAndPictureToServer(useractionFileName);
            // The language comes from the translator's specific locale, not from SessionResources
            // as in startScenario.
            sessionLanguage.paramValue = new CultureInfo(SapsCommonResources.Translator.SpecificLocale).Name;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            NetClientLib.NetClientManager.sGet().startPatient(patientId, ProfileManager.@get().RunningProfile, MasterManager.getOwnMasterId());

            currentPatientId = patientId;
            mIsStartingNewSession = true;

            ReportSessionStarted(sw, patientId, "Patient");

            // Cleared because a patient session has no scenario file, so restartScenario and
            // saveCurrentThemeAs see empty paths afterwards.
            CurrentSessionOrigFilePath = CurrentSessionFilePath = "";

            mLastSimulationId = getCurrentSimulationID();

            ApplySessionLicense();
            return true;
        }

        /// <summary>
        /// Restarts with the patient id kept by the last startPatient; merge profiles are not
        /// uploaded again.
        /// </summary>
        public void restartPatient()
        {
            copyProfileToServer("");

            Stopwatch sw = new Stopwatch();
            sw.Start();

            NetClientLib.NetClientManager.sGet().restartPatient(MasterManager.getOwnMasterId());

            ReportSessionStarted(sw, currentPatientId, "Patient");

            mLastSimulationId = getCurrentSimulationID();

            ApplySessionLicense();
        }

        private void onDebriefingStatusParameterChanged(object sender, EventArgs args)
        {
            // Runs on every server change of the status string; the parameter exists only outside
            // the patient monitor.
            updateDebriefStatusFromString(debriefingStatusParameter.paramValue);
        }

        public void updateDebriefStatusFromString(String status)
        {
            try
            {
                AVS2.SimViewStatus statusObj = null;
                // An empty or null status sends null to the handlers.
                if (status != null && status != "")
                {
                    statusObj = (AVS2.SimViewStatus)_debriefingStatusSerializer.Deserialize(new System.IO.StringReader(status));
                }

                // Set before the event is raised, so handlers can also read LastDebriefingStatus.
                _lastStatus = statusObj;

                if (DebriefingStatusUpdated != null)
                    DebriefingStatusUpdated(statusObj);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Static and built once, shared by every status update.
        /// </summary>
        private static XmlSerializer _debriefingStatusSerializer = new XmlSerializer(typeof(AVS2.SimViewStatus));

        /// <summary>
        /// Looks for name in the user patients directory. If the file is there, it is uploaded,
        /// becomes CurrentUserActionPath, and a picture with the same base name and a .jpg
        /// extension is uploaded too if present. Otherwise CurrentUserActionPath keeps its previous
        /// value.
        /// </summary>
        private void copyUseractionFileAndPictureToServer(String name)
        {
            String localUserActionDir = FolderManager.Get().GetUserPatientsDirectory();

            String userActionFileName1 = "";
            String userActionFileName2 = "";
            String userActionPictureName1 = "";
            String userActionPictureName2 = "";

            if (File.Exists(localUserActionDir + Path.DirectorySeparatorChar + name))
            {
                userActionFileName1 = name;
            }

            if (userActionFileName1 != "")
            {
                String userActionFileWithPath1 = Path.Combine(localUserActionDir, userActionFileName1);
                // The relative server path is built from the bare file name, not from the full
                // local path.
                String userActionFileRelativeServerPathName = FolderManager.Get().MakeRelativeServerPath(userActionFileName1);
                NetClientLib.NetClientManager.sGet().uploadFileAndWait(userActionFileWithPath1, userActionFileRelativeServerPathName);

                CurrentUserActionPath = userActionFileWithPath1;
            }

            // Example: "case7.xml" gives "case7.jpg".
            userActionPictureName1 = Path.GetFileNameWithoutExtension(name) + ".jpg";
            if (File.Exists(localUserActionDir + Path.DirectorySeparatorChar + userActionPictureName1))
            {
                userActionPictureName2 = userActionPictureName1;
            }

            // The picture goes up only together with its action file.
            if (userActionFileName1 != "" && userActionPictureName2 != "")
            {
                String userActionPictureWithPath2 = Path.Combine(localUserActionDir, userActionPictureName2);
                String userActionPictureRelativeServerPathName = FolderManager.Get().MakeRelativeServerPath(userActionPictureName2);
                NetClientLib.NetClientManager.sGet().uploadFileAndWait(userActionPictureWithPath2, userActionPictureRelativeServerPathName);
            }
        }

        public int getSimulationTime()
        {
            // Returns 0 before connection.
            if (secondsVariable != null)
            {
                return secondsVariable.paramValue;
            }
            return 0;
        }

        public void savingSession()
        {
            // Marks the current simulation time as the last save point.
            sessionSavedTime = getSimulationTime();
        }

        public int getLastStartedSimulationID()
        {
            return mLastSimulationId;
        }

        /// <summary>
        /// UpdateSavedSessionTime()
        /// Should be called before savingSession, to be able to have a timestamp for the last time a session was successfully saved.
        /// </summary>
        public void UpdateSavedSessionTime()
        {
            // Example: last save at 120 s, now at 300 s; afterwards lastSessionSavedTime is 120
            // and sessionSavedTime is 300, and RevertToLastSessionSavedTime brings it back to 120.
            lastSessionSavedTime = sessionSavedTime;
            savingSession();
        }

        /// <summary>
        /// RevertToLastSessionSavedTime()
        /// Should be used when a session save failed, to give back to the last time a session was successfully saved.
        /// </summary>
        public void RevertToLastSessionSavedTime()
        {
            // Only one level of undo: a second revert gives the same value.
            sessionSavedTime = lastSessionSavedTime;
        }

        public int getCurrentSimulationID()
        {
            // Asks the net client directly rather than reading the mirrored parameter; 0 is logged
            // as a warning but still returned.
            int id = NetClientLib.NetClientManager.sGet().getSimulationID();
            if (id == 0)
            {
                ClientWarningManager.@get().addDataToLocalLog("SessionManager::getCurrentSimulationID() Warning, simulation ID 0 received.");
            }
            return id;
        }

        public void UpdateCapabilitiesDueToFeatureChange()
        {
            // Skipped in the patient monitor. Elsewhere a null feature list from the hardware
            // becomes an empty list, so the capabilities model always gets a list.
            if (isPatientMonitor() == false)
            {
                string[] supportedFeatures = NetClientLib.NetClientManager.sGet().GetSupportedHWFeatures();
                List<string> supportedFeaturesList;
                if (supportedFeatures != null)
                {
                    supportedFeaturesList = new List<string>(supportedFeatures);
                }
                else
                {
                    supportedFeaturesList = new List<string>();
                }

                ManikinCapabilitiesModel.@get().SetAvailableFeatureGroups(supportedFeaturesList, ManikinType);
            }
        }

        void manikinTypeChanged(object sender, EventArgs args)
        {
            // Assigns the field directly rather than through ManikinType, so the value is not
            // written back to the server parameter it came from.
            manikinType = ManikinTypeManager.GetManikinTypeFromInt(manikinTypeAsInt.paramValue);

            ClientWarningManager.@get().addDataToLocalLog("ManikinType changed: " + ManikinType.ToString());
            // A virtual manikin, including the default before ConnectingToVirtualManikin, gets
            // every optional capability; a physical one gets only the features it reports.
            if (IsVirtualManikin)
            {
                ManikinCapabilitiesModel.@get().SetAllOptionalsAvailable();
            }
            else
            {
                UpdateCapabilitiesDueToFeatureChange();
            }
            // Folders are switched by the type's enum name.
            FolderManager.Get().ManikinTypeChanged(ManikinType.ToString());
        }

        void masterChanged(object sender, EventArgs args)
        {
            // The server now names a master, so the local "becoming master" state ends, whichever
            // client became master.
            mIsStartingNewSession = false;
            BroadcastState();
        }

        void debriefStateChanged(object sender, EventArgs args)
        {
            BroadcastState();
        }

        void onServerSessionLanguageChanged(object sender, EventArgs args)
        {
            // Builds a culture from the server's language name for resources and passes its
            // two-letter code to FolderManager; an unknown name makes the CultureInfo constructor
            // throw.
            SapsCommonResources.SessionResources.Get().SetSessionLanguage(new CultureInfo(GetSessionLanguageOnServer()));
            FolderManager.Get().SetSessionLanguage(new CultureInfo(GetSessionLanguageOnServer()).TwoLetterISOLanguageName);
        }

        void simulationIdChanged(object sender, EventArgs args)
        {
            // A new run starts with no unsaved edits and no save point.
            UnsavedEditedStates.Clear();
            mLastSimulationId = mSimulationID.paramValue;
            sessionSavedTime = 0;
        }

        /// <summary>
        /// Loads resources from the unpacked scenario folder only if it exists; value units from
        /// the capabilities model and the event library are always refreshed.
        /// </summary>
        public void loadScenarioResources()
        {
            String localDir = FolderManager.Get().GetUnpackedScenarioFolder();
            if (Directory.Exists(localDir))
            {
                SessionResources.Get().LoadScenarioResourcesFromDir(localDir);
            }
            SessionResources.Get().SetResponseValueUnits(ManikinCapabilitiesModel.@get().GetResponseValueUnits());
            SessionResources.Get().SetEventValueUnits(EventLibraryManager.Get().GetEventValueUnits());
        }

        /// <summary>
        /// Has the server write the current states as a scenario, puts that into a copy of the
        /// current session file together with updated vital signs and new support documents, and
        /// lets the user pick where to save it. Returns the saved path, or null on cancel, failure
        /// or a patient session.
        /// </summary>
        public String saveCurrentThemeAs(List<string> newSupportDocuments)
        {
            string themeFilePathName = null;
            try
            {
                String scenFile = NetClientLib.NetClientManager.sGet().CreateScenarioFileFromCurrentStates();
                // An empty server path means nothing was created, and the method returns null
                // without touching files.
                if (scenFile.Length > 0)
                {
                    string safeTempFolder = FolderManager.Get().GetSafeTempFolder();
                    string scenTmpFile = System.IO.Path.Combine(safeTempFolder, "Scenario.xml");
                    string scenarioInfoTmpFile = System.IO.Path.Combine(safeTempFolder, "ScenarioInfo.xml");

                    // Example: a current file C:\Themes\Sepsis.thx gives "Sepsis.thx"; an empty
                    // path gives just ".thx".
                    string fileToSave = System.IO.Path.GetFileNameWithoutExtension(CurrentSessionFilePath) + ".thx";

                    if (NetClientLib.NetClientManager.sGet().downloadFileAndWait(scenFile, scenTmpFile) == true)
                    {
                        // Patient sessions have an empty path, so nothing is saved for them.
                        if (CurrentSessionFilePath.Length > 0)
                        {
                            if (IsAHealthyTheme(fileToSave))
                            {
                                fileToSave = "Theme for " + fileToSave;
                            }

                            string outputZipFileName = System.IO.Path.Combine(safeTempFolder, fileToSave);
                            if (System.IO.File.Exists(outputZipFileName))
                            {
                                System.IO.File.Delete(outputZipFileName);
                            }
                            // The current session file is used as a zip template; only
                            // Scenario.xml, ScenarioInfo.xml and support documents are replaced or
                            // added.
                            System.IO.File.Copy(CurrentSessionFilePath, outputZipFileName);

                            zipManager.get().replaceFileInZip(outputZipFileName, scenTmpFile);

                            ScenarioFile tempScen = new ScenarioFile();

                            tempScen.FromXmlFile(scenTmpFile);

                            ScenarioInfo scenarioInfo = new ScenarioInfo();
                            
                            // ScenarioInfo.xml is extracted into the same temp folder, read,
                            // updated with the new initial vital signs and put back into the zip.
                            zipManager.get().getFileFromZipArchive(outputZipFileName, "ScenarioInfo.xml", safeTempFolder, "");
                            scenarioInfo.FromXmlFile(scenarioInfoTmpFile);

                            scenarioInfo.VitalSigns = GetInitialVitalSigns(tempScen);
                            scenarioInfo.ToXmlFile(scenarioInfoTmpFile);

                            zipManager.get().replaceFileInZip(outputZipFileName, scenarioInfoTmpFile);

                            if(newSupportDocuments != null && newSupportDocuments.Count > 0)
                            {
                                // Because these are new documents, we know that they can
                                // be found in this directory:
                                string sourceFolder =
                                    FolderManager.Get().GetSupportDocumentsFolder();
                                // Only files found in the support documents folder are added,
                                // under a SupportDocuments folder inside the zip; missing names
                                // are skipped.
                                foreach(string newDoc in newSupportDocuments)
                                {
                                    string docFilePath = System.IO.Path.Combine(
                                        sourceFolder, newDoc);
                                    if (System.IO.File.Exists(docFilePath))
                                    {
                                        zipManager.get().addFileToZip(outputZipFileName, docFilePath, "SupportDocuments");
                                    }
                                }
                            }

                            SaveFileDialog autoFileSave = new SaveFileDialog();
                            // The dialog opens in the themes directory for the current manikin
                            // type and suggests the name built above.
                            autoFileSave.InitialDirectory = FolderManager.Get().GetLocalThemesDirectory(ManikinNameEnumToString(manikinType), true);
                            autoFileSave.Title = Properties.Resources.Title_SaveThemeAs;
                            autoFileSave.Filter = Properties.Resources.Filter_SaveThemeAs;
                            autoFileSave.FileName = fileToSave;
                            autoFileSave.DefaultExt = ".thx";

                            // Only a confirmed save clears the unsaved edits and makes the saved
                            // file the current session file; the original path used by restart is
                            // unchanged.
                            if (autoFileSave.ShowDialog() == DialogResult.OK)
                            {
                                System.IO.File.Copy(outputZipFileName, autoFileSave.FileName, true);
                                themeFilePathName = autoFileSave.FileName;
                                UnsavedEditedStates.Clear();
                                CurrentSessionFilePath = autoFileSave.FileName;
                            }
                            // The temp zip is removed whether or not the user saved.
                            System.IO.File.Delete(outputZipFileName);
                        }
                    }
                    // Cleanup of the temp XML files; errors here are ignored so they cannot hide a
                    // successful save.
                    try
                    {
                        System.IO.File.Delete(scenTmpFile);
                        System.IO.File.Delete(scenarioInfoTmpFile);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure above is shown to the user and null is returned.
                ClientWarningManager.@get().reportException(e, Properties.Resources.Error_UnableToSaveTheme);
            }

            return themeFilePathName;
        }

        /// <summary>
        /// Uses the first execution element with storage id 1 that has single-value entry
        /// responses. It copies clones of seven vital-sign responses from it; with none of them, or
        /// with no matching element, it returns null.
        /// </summary>
        SingleValueResponsesType GetInitialVitalSigns(ScenarioFile scenarioFile)
        {
            if (scenarioFile.EventViews == null)
            {
                return null;
            }
            foreach (EventViewType ev in scenarioFile.EventViews.EventViewCol)
            {
                if (ev.Frames != null)
                {
                    foreach (ExecutionElementType ee in ev.Frames.ExecutionElementCol)
                    {
                        // Only the first qualifying element is used; later frames are never
                        // examined.
                        if (ee.StorageId == 1 &&
                            ee.EntryResponse != null &&
                            ee.EntryResponse.Responses != null &&
                            ee.EntryResponse.Responses.SingleValueResponses != null)
                        {
                            SingleValueResponsesType initialVitalSigns =
                                ee.EntryResponse.Responses.SingleValueResponses;
                            SingleValueResponsesType vitalSigns =
                                new SingleValueResponsesType();
                            foreach (SingleValueResponseType response
                                in initialVitalSigns.SingleValueResponseCol)
                            {
                                if (response.Id == "Zalrevel.Response.Ecg.BasicRhythm" ||
                                    response.Id == "Zalrevel.Response.Ecg.HeartRate_bpm" ||
                                    response.Id == "Zalrevel.Response.Respiration.RR_BreathsPerMinute" ||
                                    response.Id == "Zalrevel.Response.BloodPressure.Systolic_mmHg" ||
                                    response.Id == "Zalrevel.Response.BloodPressure.Diastolic_mmHg" ||
                                    response.Id == "Zalrevel.Response.SpO2.Value_Percent" ||
                                    response.Id == "Zalrevel.Response.Temp.TBlood_Celcius")
                                {
                                    // Clones keep the stored vital signs separate from the parsed
                                    // scenario.
                                    vitalSigns.SingleValueResponseCol.Add(response.Clone() as SingleValueResponseType);
                                }
                            }
                            // Null rather than an empty collection, so the scenario info gets no
                            // vital signs section.
                            if (vitalSigns.SingleValueResponseCol.Count == 0)
                            {
                                return null;
                            }
                            return vitalSigns;
                        }
                    }
                }
            }
            return null;
        }

        public string ScenarioFilePath
        {
            get { return _scenarioFilePath; }
        }

        public void ResetDebrief()
        {
            // The parameter exists only outside the patient monitor.
            resetDebriefParameter.paramValue = true;
        }

        public void DebriefSystemSelected(String type, string name, string ip, Version version, bool connected, System.Diagnostics.Stopwatch watch)
        {
            // Stores the chosen debrief system's details; a null version is kept as an empty
            // string.
            selectedDebriefConnected = connected;
            selectedDebriefName = name;
            selectedDebriefType = type;
            selectedDebriefVersion = version != null ? version.ToString() : "";
            selectedDebriefIP = ip;
        }

        private string selectedDebriefType;
        private string selectedDebriefName;
        private string selectedDebriefIP;
        private string selectedDebriefVersion;
        private bool selectedDebriefConnected;

        /// <summary>
        /// Set by ReportSessionStarted on each start or restart.
        /// </summary>
        private string _sessionRunID;
        public string SessionRunID
        {
            get
            {
                return _sessionRunID;
            }
        }

        void ReportSessionStarted(Stopwatch watch, string filename, string sessionType)
        {
            // Reuses the debrief system's session id when one is in use and it is not a capture
            // server; otherwise each start gets a fresh GUID.
            if (MasterManager.@get().IsUsingDebriefSystem() && !MasterManager.@get().IsUsingSimCaptureServer)
            {
                _sessionRunID = MasterManager.@get().avs2SessionID.paramValue;
            }
            else
            {
                _sessionRunID = System.Guid.NewGuid().ToString();
            }

            _sessionStartedType = sessionType;
            _sessionStartedFilename = filename;
            // A new stopwatch for each start, separate from the one the caller passes in.
            _sessionStartedWatch = new Stopwatch();
            _sessionStartedWatch.Start();

            // Reports this machine's name and the hardware details read through WMI; each detail
            // is an empty string when it cannot be read.
            NetClientLib.NetClientManager.sGet().ReportInstructorDevice(_sessionRunID, HostNameInfo.GetActualComputerName(), GetManufacturer(), GetModel(), GetSerialNr(), GetUUID());
        }
        public void ReportSessionEnded()
        {
            // Only the stopwatch is dropped; the recorded type, file name and run id stay until
            // the next start.
            if (_sessionStartedWatch != null)
            {
                _sessionStartedWatch = null;
            }
        }

        /// <summary>
        /// Request shutdown of a computer and all dependent computers with an ID in the IdList.
        /// </summary>
        /// <param name="idList"></param>
        public void RequestShutdown(List<string> idList)
        {
            // Builds text such as "<Req><Host>NAME</Host><Shutdown>pm</Shutdown></Req>" for idList
            // ["pm"]. Ids are inserted as given, without escaping.
            string idListAsString = "<Req>";
            idListAsString += "<Host>" + HostNameInfo.GetActualComputerName() + "</Host>";
            foreach (string id in idList)
            {
                idListAsString += "<Shutdown>" + id + "</Shutdown>";
            }
            idListAsString += "</Req>";
            if (shutdownRequest != null)
            {
                // Cleared first so that an identical request sent again still changes the value.
                shutdownRequest.paramValue = "";
                shutdownRequest.paramValue = idListAsString;
            }

            // Let's give at least 5 seconds for server to give returned value of paramValue (no need to wait any longer than that).
            DateTime startTime = DateTime.Now;
            // Polls every 100 ms while pumping window messages so the UI stays responsive, and
            // stops early once the server returns the same text.
            while (shutdownRequest != null && shutdownRequest.paramValue != idListAsString && (DateTime.Now - startTime).TotalSeconds < 5)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        public bool Has3GShutdownBeenRequested()
        {
            // Matched in lower case, so any letter case of the simulator3g tag counts.
            return shutdownRequest != null && shutdownRequest.paramValue != null && shutdownRequest.paramValue.ToLower().Contains("<shutdown>simulator3g</shutdown>");
        }

        protected void onShutdownRequestChanged(object sender, EventArgs args)
        {
            if (shutdownRequest != null && !string.IsNullOrEmpty(shutdownRequest.paramValue))
            {
                string myHostName = HostNameInfo.GetActualComputerName();
                // The requesting machine names itself as host and is skipped. The host test is a
                // lower-case substring match, so a host name that appears inside another one also
                // matches.
                if (!shutdownRequest.paramValue.ToLower().Contains("<host>" + myHostName.ToLower() + "</host>"))
                {
                    // There is shutdown request but it's not for us, so let's verify if we are targeted as well.
                    if ((shutdownRequest.paramValue.ToLower().Contains("<shutdown>pm</shutdown>") && isPatientMonitor())
                        || (shutdownRequest.paramValue.ToLower().Contains("<shutdown>lleap</shutdown>") && !isPatientMonitor()))
                    {
                        // The patient monitor reacts to the pm target and every other process to
                        // the lleap target, running the Windows shutdown tool with /s /f /t 0,
                        // which shuts down at once and forces open applications to close.
                        Process process = new Process();
                        process.StartInfo = new ProcessStartInfo("shutdown", "/s /f /t 0");
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.UseShellExecute = false;
                        process.Start();
                    }
                }
            }
        }

        public string CurrentSimStoreGuid
        {
            get
            {
                // Null before the parameter exists.
                if (currentSimStoreScenarioId == null)
                {
                    return null;
                }

                string id = currentSimStoreScenarioId.paramValue;

                // Ids starting with "p" are patient cases whose guid is looked up; null comes back
                // if the case is not found. Any other id is returned as it is.
                if (id.StartsWith("p"))
                {
                    PatientCaseInfo case1 = SimboxManager.GetPatientCase(id);

                    if (case1 != null)
                    {
                        return case1.guid;
                    }
                }
                else
                {
                    return currentSimStoreScenarioId.paramValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Reads the first WMI product UUID; any failure, including a missing entry, gives an empty
        /// string.
        /// </summary>
        protected string GetUUID()
        {
            string uuid = "";
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("Select UUID From Win32_ComputerSystemProduct");
                foreach (ManagementObject matchingComputerPart in query.Get())
                {
                    uuid = matchingComputerPart["UUID"].ToString();
                    break;
                }
            }
            catch { }

            return uuid;
        }

        /// <summary>
        /// Reads the first BIOS serial number through WMI and returns an empty string on any
        /// failure.
        /// </summary>
        protected string GetSerialNr()
        {
            string _Serial = "";
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
                foreach (ManagementObject matchingComputerPart in query.Get())
                {
                    _Serial = matchingComputerPart.Properties["SerialNumber"].Value.ToString();
                    break;
                }

                if (_Serial.Contains("Serial Number"))
                {
                    // Incorrect Sony VAIO machines report "Serial Number" here
                    _Serial = "";
                }
            }
            catch { }

            return _Serial;
        }

        /// <summary>
        /// First WMI computer-system manufacturer, or an empty string on any failure.
        /// </summary>
        protected string GetManufacturer()
        {
            string _Manufacturer = "";
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT Manufacturer FROM Win32_ComputerSystem");
                foreach (ManagementObject matchingComputerPart in query.Get())
                {
                    _Manufacturer = matchingComputerPart.Properties["Manufacturer"].Value.ToString();
                    break;
                }
            }
            catch { }

            return _Manufacturer;
        }

        /// <summary>
        /// First WMI computer-system model, or an empty string on any failure.
        /// </summary>
        protected string GetModel()
        {
            string _Model = "";
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT Model FROM Win32_ComputerSystem");
                foreach (ManagementObject matchingComputerPart in query.Get())
                {
                    _Model = matchingComputerPart.Properties["Model"].Value.ToString();
                    break;
                }
            }
            catch { }

            return _Model;
        }

        void OnIoTSharedContextGroupsChanged(object sender, EventArgs args)
        {
            try
            {
                // An empty value raises nothing; a value that is not valid JSON is logged and no
                // event is raised.
                if (!string.IsNullOrEmpty(iotSharedContextGroups.paramValue))
                {
                    var map = GetIoTSharedContextGroups();
                    if (IoTSharedContextGroupsChanged != null)
                        IoTSharedContextGroupsChanged(map);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error parsing the contents of IoTSharedContextGroups: " + (iotSharedContextGroups == null || iotSharedContextGroups.paramValue == null ? "" : iotSharedContextGroups.paramValue));
            }
        }

        public Dictionary<string, string> GetIoTSharedContextGroups()
        {
            var map = new Dictionary<string, string>();
            // Anything shorter than two characters gives an empty map, since the shortest JSON
            // object is two characters long.
            if (iotSharedContextGroups == null || iotSharedContextGroups.paramValue.Length < 2)
                return map;

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(iotSharedContextGroups.paramValue);
        }

        /// <summary>
        /// Merges map into the server's current groups: keys not mentioned keep their values, and
        /// an empty value is stored as the text of Guid.Empty. Example: current {A:x, B:y} with
        /// {B:"", C:z} gives {A:x, B:Guid.Empty text, C:z}.
        /// </summary>
        public Dictionary<string, string> UpdateSharedContextGroups(Dictionary<string, string> map)
        {
            var dict = GetIoTSharedContextGroups();
            foreach (var kvp in map)
            {
                // Setting a parameter to empty will reset it
                if (String.IsNullOrEmpty(kvp.Value))
                    dict[kvp.Key] = Guid.Empty.ToString();
                else
                    dict[kvp.Key] = kvp.Value;
            }

            DistributeSharedContextGroups(dict);
            return dict;
        }

        /// <summary>
        /// Writes the whole map as JSON to the server and raises the event locally at once, without
        /// waiting for the server to echo the change.
        /// </summary>
        void DistributeSharedContextGroups(Dictionary<string, string> map)
        {
            if (iotSharedContextGroups != null)
                iotSharedContextGroups.paramValue = JsonConvert.SerializeObject(map);
            if (IoTSharedContextGroupsChanged != null)
                IoTSharedContextGroupsChanged(map);
        }
    }
}
