/*
 * Keeps three status view models (local PC, manikin, connections) in step with parameters mirrored
 * from the server, with the local machine's battery, and with its network adapters.
 * SetupParameters creates each mirrored parameter, attaches a listener to it, and then calls
 * several handlers once so the view models start from the current values. A five-second timer
 * polls for registered clients, the PC battery and the network state. Most listeners end in
 * UpdateManikinConnectionStatus, which rebuilds the simulator state and tooltips and then calls
 * UpdateLocalOrRemoteEngine, UpdateLocalIPAndConnectionType and UpdateWLANIcon. Each link handler
 * raises the shared "need attention" flag when a shown link is Broken, and
 * CheckIfCanClearNA_ConnectionStatus lowers it only when no shown link is Broken.
 */
using ElteNoPublic;
using ElteNoPublic.SimulatorDiscovery;
using FensaRel.EventViews;
using FensaRel.Framework;
using FensaRel.Properties;
using ObsaVex;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using NetClientLib;
using NetDataLib;
using NetParamLibCS;
using SapsCommonResources;
using Translator = SapsCommonResources.Translator;
using OtherDevice = Zalrevel.Events.Models.OtherDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace FensaRel.Manikin_PC_Status
{
    /// <summary>
    /// One shared instance holds the parameter fields and the view models, so every handler and
    /// poll tick reads and writes the same state. Nothing works until SetupParameters has run,
    /// because the handlers dereference the parameter fields it fills.
    /// </summary>
    public class Manikin_PC_StatusManager
    {
        /// <summary>
        /// Backing field for Instance. It stays null until the first read of Instance.
        /// </summary>
        static private Manikin_PC_StatusManager obj = null;
        /// <summary>
        /// Builds the instance on first access. The constructor only creates the three view models.
        /// Parameters, listeners and the poll timer come from a separate call to SetupParameters.
        /// </summary>
        static public Manikin_PC_StatusManager Instance
        {
            get
            {
                if (obj == null)
                {
                    obj = new Manikin_PC_StatusManager();
                }
                return obj;
            }
        }

        public LocalPCStatus_ViewModel localPCStatus_ViewModel;
        public ManikinStatus_ViewModel manikinStatus_ViewModel;
        public ConnectionStatus_ViewModel connectionStatus_ViewModel;
        /// <summary>
        /// Recomputed on every full pass of UpdateManikinConnectionStatus from the same five
        /// manikin types that SetupParameters checks. It reads false until that method first gets
        /// past its null guard.
        /// </summary>
        private bool isSimMan3GType;
        public bool IsSimMan3GType { get { return isSimMan3GType; } }
        private bool isVirtualManikin;
        public bool IsVirtualManikin { get { return isVirtualManikin; } }
        /// <summary>
        /// The only assignment sets it to true, in UpdateManikinConnectionStatus. After a
        /// non-virtual linkbox has been seen connected, the flag stays true for the life of the
        /// instance, and UpdateVS2BatteryConnectionStatus keeps taking the linkbox battery path.
        /// </summary>
        private bool isVS2LinkBox;
        public bool IsVS2LinkBox { get { return isVS2LinkBox; } }
        /// <summary>
        /// Has no listener. Its value is read on demand by GetSimulatorMAC.
        /// </summary>
        private ParameterDocValue<string> macAddressDOC = null;

        /// <summary>
        /// The percent and minutes documents share one listener, because
        /// BatteryStrengthChangedFromServer needs both values together.
        /// </summary>
        private ParameterDocValue<int> remainingBatteryPercentDoc = null;
        private ParameterDocValue<int> remainingBatteryMinutesDoc = null;
        private ParameterDocValue<int> simJuniorBatteryLevelDoc = null;
        private ParameterDocValue<int> accBloodLossDoc = null;
        private ParameterDocValue<int> filledBloodTankVolumeMl = null;
        /// <summary>
        /// Decides whether the simulator battery is shown once isVS2LinkBox is set. It is also
        /// wired to the SimJunior battery handler, so attaching or detaching the battery re-runs
        /// that path.
        /// </summary>
        private ParameterDocEventBool linkBoxBatteryAttached;
        private ParameterDocEventBool powerSaveMode = null;
        private ParameterDocEventBool runningOnSOM = null;
        private ParameterDocEventBool linkboxConnected = null;
        /// <summary>
        /// Optional parameter. If creating it throws, the field stays null, and
        /// ManikinConnectedChangedFromServer and the setup code test it for null before use.
        /// </summary>
        private ParameterDocEventBool linkboxTryingToEstablishFirstConnection = null;
        /// <summary>
        /// Starts at MinValue so the first call to UpdateLocalIPAndConnectionType passes its
        /// five-second throttle.
        /// </summary>
        DateTime lastLocalNetworkUpdate = DateTime.MinValue;
        private ParameterDocValue<int> linkboxWifiStatus = null;
        /// <summary>
        /// Static, so the list name is fetched from SessionManager when the type is initialised,
        /// before any instance exists.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");
        /// <summary>
        /// Stays true until the first connected value arrives. While it is true, a disconnected
        /// linkbox raises attention but reports no "lost" error, and the first connection reports
        /// no "restored" warning.
        /// </summary>
        private bool linboxHasNeverConnected = true;
        private ParameterDocValue<string> linkboxName = null;
        private ParameterDocValue<string> linkboxSerial = null;
        private ParameterDocValue<string> simulatorSerial = null;
        private ParameterDocValue<string> linkboxIP = null;
        private ParameterDocValue<string> linkboxWiredIp = null;
        private ParameterDocValue<string> linkboxWiFiIp = null;
        private ParameterDocEventBool manikinConnected = null;
        private ParameterDocValue<bool> ctgConnected = null;
        private ParameterDocEventBool wlanAPMode = null;
        private ParameterDocEventBool wlanRemoteAP = null;
        private ParameterDocValue<int> wlanStrength = null;
        private ParameterDocValue<string> useDebriefingSystem = null;
        private ParameterDocValue<string> avs2ServerNameDoc = null;
        private ParameterDocValue<int> debriefingSystem_MissingOrLost = null;
        private ParameterDocValue<string> shockLinkVersion = null;
        private ParameterDocValue<string> shockLinkUpdateVersion = null;
        private bool shockLinkWarningShown = false;
        /// <summary>
        /// Keeps the update dialog to one showing per instance, even though the version listeners
        /// can fire many times.
        /// </summary>
        private bool shockLinkUpdateWarningShown = false;
        private ParameterDocValue<int> rfidsInRangeCount = null;
        private ParameterDocValue<string> unidentifiedRfidsInRangeDoc = null;
        private ParameterDocValue<string> rfidsInRange = null;
        private System.Timers.Timer clientInfoPoll;
        /// <summary>
        /// Gate checked at the start of each tick. Clearing it makes ticks return at once, even if
        /// the timer is still running.
        /// </summary>
        private bool allowClientInfoPoll;
        /// <summary>
        /// The count part and the ID part of the RFID line are kept separately so either can change
        /// without rebuilding the other. UpdateRFIDText joins them.
        /// </summary>
        private string RFIDInRangeCountText = "";
        private string RFIDInRangeIDText = "";
        private Manikin_PC_StatusManager()
        {
            localPCStatus_ViewModel = new LocalPCStatus_ViewModel();
            manikinStatus_ViewModel = new ManikinStatus_ViewModel();
            connectionStatus_ViewModel = new ConnectionStatus_ViewModel();
        }

        /// <summary>
        /// Must run once before any handler or public status method is used. Order matters:
        /// handlers that read several parameters are called to seed state only after all the
        /// parameters they read have been created.
        /// </summary>
        public void SetupParameters()
        {
            ParameterMaker factory = ParameterMaker.sGet();

            // Any exception from here on is reported and skips every later subscription. The two
            // calls after the catch still run, whichever way the block ends.
            try
            {

                ManikinNameEnum manikinType = SessionManager.get().ManikinType;
                // Only this manikin type turns on the blood tank. BloodTankUpdated shows no image
                // for the other types.
                if (manikinType == ManikinNameEnum.GER_3G)
                {
                    manikinStatus_ViewModel.BloodTankEnabled = true;
                }

                // These five types appear again in UpdateManikinConnectionStatus,
                // UpdateLocalOrRemoteEngine and UpdateWLANIcon. They are treated as talking to the
                // engine without a separate linkbox, so the linkbox icon is hidden.
                if (manikinType == ManikinNameEnum.MONIKA_MED_RH_K ||
                    manikinType == ManikinNameEnum.MONIKA_MED_K ||
                    manikinType == ManikinNameEnum.BASICMANIKIN_3G ||
                    manikinType == ManikinNameEnum.JUNIORSIM ||
                    manikinType == ManikinNameEnum.MONIKA_MED
                    )
                {
                    connectionStatus_ViewModel.SimMan3GMode = true;
                    connectionStatus_ViewModel.ShowLinkBox = false;
                    // Real mode only when the session is not virtual. A virtual session of one of
                    // these types gets SimMan3GMode without RealSimMan3GMode.
                    connectionStatus_ViewModel.RealSimMan3GMode = !SessionManager.get().IsVirtualManikin;

                }

                if (SessionManager.get().IsVirtualManikin)
                {
                    connectionStatus_ViewModel.ShowLinkBox = false;
                    connectionStatus_ViewModel.ShowManikin = false;
                }


                // All four optional links start hidden. The poll turns on PM and SDK once matching
                // clients register, SetShowSimView turns on SimView, and CTG is switched on below
                // for three types.
                connectionStatus_ViewModel.ShowPM = false;
                connectionStatus_ViewModel.ShowCTG = false;
                connectionStatus_ViewModel.ShowSDK = false;
                connectionStatus_ViewModel.ShowSimView = false;

                // Started before the parameters exist. The first tick comes only after 5000 ms, by
                // which time the fields below are normally set.
                StartClientInfoPoll();

                macAddressDOC = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "MM macAddress3G", ParameterType.TYPE_DOCU);

                remainingBatteryPercentDoc = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "remainingBatteryPercent", ParameterType.TYPE_DOCU);
                remainingBatteryPercentDoc.AddValueListener(BatteryStrengthChangedFromServer);
                remainingBatteryMinutesDoc = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "remainingBatteryMinutes", ParameterType.TYPE_DOCU);
                remainingBatteryMinutesDoc.AddValueListener(BatteryStrengthChangedFromServer);
                // Seeds the battery view from the current values. It is called after both
                // documents exist, because the handler reads both.
                BatteryStrengthChangedFromServer(this, null);

                simJuniorBatteryLevelDoc = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "MM SimJuniorBatteryLevel", ParameterType.TYPE_DOCU);
                simJuniorBatteryLevelDoc.AddValueListener(SimJuiorBatteryStrengthChangedFromServer);
                // Seeded twice. The second call, after linkBoxBatteryAttached exists, lets
                // UpdateVS2BatteryConnectionStatus take the attached-battery value into account.
                SimJuiorBatteryStrengthChangedFromServer(this, null);
                linkBoxBatteryAttached = (ParameterDocEventBool)factory.createServerMirrorParameter(ParameterListName, "LinkBoxBatteryAttached", ParameterType.TYPE_DOCU);
                linkBoxBatteryAttached.AddValueListener(SimJuiorBatteryStrengthChangedFromServer);
                SimJuiorBatteryStrengthChangedFromServer(this, null);

                filledBloodTankVolumeMl = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "filledBloodVolume_ml", ParameterType.TYPE_DOCU);
                filledBloodTankVolumeMl.AddValueListener(BloodFilledChangedFromServer);
                accBloodLossDoc = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "accumulatedBloodVolume", ParameterType.TYPE_DOCU);
                accBloodLossDoc.AddValueListener(BloodLossChangedFromServer);
                // The seed call comes after the filled-volume and loss documents both exist,
                // because BloodTankUpdated divides one by the other.
                BloodLossChangedFromServer(this, null);

                powerSaveMode = (ParameterDocEventBool)factory.createServerMirrorParameter(ParameterListName, "powerSaveMode", ParameterType.TYPE_DOCU);
                powerSaveMode.AddValueListener(PowerSaveModeChangedFromServer);

                runningOnSOM = (ParameterDocEventBool)factory.createServerMirrorParameter(ParameterListName, "runningOnSOM", ParameterType.TYPE_DOCU);
                runningOnSOM.AddValueListener(RunningOnSOMChangedFromServer);

                // Captured before the assignment just below. It is true only on the first
                // SetupParameters call, and it limits the link box seeding further down to that
                // first call.
                bool linkBoxConnectedIsNull = linkboxConnected == null;
                linkboxConnected = (ParameterDocEventBool)factory.createServerMirrorParameter(ParameterListName, "MM linkboxConnected", ParameterType.TYPE_DOCU);
                linkboxConnected.AddValueListener(LinkBoxConnectedChangedFromServer);
                // The first-connection parameter may not exist on the server. Failure is
                // swallowed, and the listener is attached only if the field ended up non-null.
                try
                {
                    linkboxTryingToEstablishFirstConnection = (ParameterDocEventBool)factory.createServerMirrorParameter(ParameterListName, "MM linkboxEstablishFirstConnection", ParameterType.TYPE_DOCU);
                }
                catch
                {

                }
                if (linkboxTryingToEstablishFirstConnection != null)
                {
                    linkboxTryingToEstablishFirstConnection.AddValueListener(LinkBoxConnectingChanged);
                }

                linkboxName = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "MM linkboxName", ParameterType.TYPE_DOCU);
                linkboxName.AddValueListener(LinkboxNameChangedFromServer);

                // Both serial parameters are optional in the same way. A failure leaves the field
                // null, and GetLinkboxSerial/GetSimulatorSerial return an empty string for that
                // case.
                try
                {
                    linkboxSerial = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "MM linkboxSerial", ParameterType.TYPE_DOCU);
                    linkboxSerial.AddValueListener(SimulatorSerialChanged);
                }
                catch
                {

                }
                try
                {
                    simulatorSerial = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "MM simulatorSerial", ParameterType.TYPE_DOCU);
                    simulatorSerial.AddValueListener(SimulatorSerialChanged);
                }
                catch
                {

                }


                linkboxIP = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "MM linkboxIP", ParameterType.TYPE_DOCU);
                linkboxIP.AddValueListener(LinkboxIPChangedFromServer);

                linkboxWiredIp = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "MM linkboxWiredIp", ParameterType.TYPE_DOCU);
                linkboxWiredIp.AddValueListener(LinkboxWiredIpChangedFromServer);

                linkboxWiFiIp = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "MM linkboxWiFiIp", ParameterType.TYPE_DOCU);
                linkboxWiFiIp.AddValueListener(LinkboxWiFiIpChangedFromServer);

                linkboxWifiStatus = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "MM linkboxWifiStatus", ParameterType.TYPE_DOCU);
                linkboxWifiStatus.AddValueListener(LinkboxWifiStatusChangedFromServer);

                manikinConnected = (ParameterDocEventBool)factory.createServerMirrorParameter(ParameterListName, "MM manikinConnected", ParameterType.TYPE_DOCU);
                manikinConnected.AddValueListener(ManikinConnectedChangedFromServer);

                ctgConnected = (ParameterDocValue<bool>)factory.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.Online", ParameterType.TYPE_DOCU);
                ctgConnected.AddValueListener(CTGConnectedChangedFromServer);
                // The CTG link is shown and seeded only for these three types. For the others the
                // listener is still attached, but a lost connection sets Broken without raising
                // attention.
                if (manikinType == ManikinNameEnum.PEDI_3G || manikinType == ManikinNameEnum.IO_3G || manikinType == ManikinNameEnum.GER_3G)
                {
                    connectionStatus_ViewModel.ShowCTG = true;
                    CTGConnectedChangedFromServer(this, EventArgs.Empty);
                }


                // On the first call wlanAPMode is still null here, so
                // UpdateManikinConnectionStatus stops at its guard. The full manikin status is
                // computed only when a later listener fires or SimEngineReconnected runs.
                RunningOnSOMChangedFromServer(this, null);
                // Seeds the linkbox and manikin link state once. LinkBoxConnectingChanged only
                // forwards to LinkBoxConnectedChangedFromServer, so that handler runs twice here.
                if (linkBoxConnectedIsNull && connectionStatus_ViewModel.ShowLinkBox)
                {
                    this.LinkBoxConnectingChanged(this, EventArgs.Empty);
                    this.LinkBoxConnectedChangedFromServer(this, EventArgs.Empty);
                }

                // The missing/lost count, the debrief system type and the server name all share
                // UseDebriefingSystemChanged. That handler reads useDebriefingSystem and
                // debriefingSystem_MissingOrLost, so the seed call comes only after all three
                // exist.
                debriefingSystem_MissingOrLost = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "SAPS_debriefingSystem_MissingOrLost", ParameterType.TYPE_DOCU);
                debriefingSystem_MissingOrLost.AddValueListener(UseDebriefingSystemChanged);

                unidentifiedRfidsInRangeDoc = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "SAPS_unidentifiedRfidsInRange", ParameterType.TYPE_DOCU);
                unidentifiedRfidsInRangeDoc.AddValueListener(unknownRfidChanged);

                rfidsInRangeCount = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "SAPS_RfidInRangeCount", ParameterType.TYPE_DOCU);
                rfidsInRangeCount.AddValueListener(inRangeRfidCountChanged);

                try
                {
                    rfidsInRange = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName, "SAPS_evaluatedRfidsInRange", ParameterType.TYPE_DOCU);
                    rfidsInRange.AddValueListener(inRangeRfidsChanged);
                }
                catch
                {

                }

                // Seeds the RFID line from the current values. The ID text is filled before the
                // count call, because the count call rebuilds the combined text.
                unknownRfidChanged(this, null);
                inRangeRfidsChanged(this, null);
                inRangeRfidCountChanged(this, null);

                wlanAPMode = (ParameterDocEventBool)factory.createServerMirrorParameter(ParameterListName, "wlanAPMode", ParameterType.TYPE_DOCU);
                wlanAPMode.AddValueListener(WlanAPModeChangedFromServer);
                // The first seed calls return early inside UpdateWLANIcon, because the later WLAN
                // fields are still null. Only after wlanStrength exists does an UpdateWLANIcon
                // call get past its guard.
                WlanAPModeChangedFromServer(this, null);

                wlanRemoteAP = (ParameterDocEventBool)factory.createServerMirrorParameter(ParameterListName, "wlanRemoteAP", ParameterType.TYPE_DOCU);
                wlanRemoteAP.AddValueListener(WlanRemoteAPChangedFromServer);
                WlanRemoteAPChangedFromServer(this, null);

                wlanStrength = (ParameterDocValue<int>)factory.createServerMirrorParameter(ParameterListName, "wlanStrength", ParameterType.TYPE_DOCU);
                wlanStrength.AddValueListener(WlanStrengthChangedFromServer);
                WlanStrengthChangedFromServer(this, null);

                UpdateWLANIcon();

                useDebriefingSystem = (ParameterDocValue<string>)factory.createServerMirrorParameter(ParameterListName,
                                                                                                     "TypeOfDebriefSystem",
                                                                                                     ParameterType.TYPE_DOCU);
                useDebriefingSystem.AddValueListener(UseDebriefingSystemChanged);

                // This parameter and the two shock link parameters are created on
                // SessionManager.ParameterListName, not on the list held in ParameterListName
                // above.
                avs2ServerNameDoc =
                    (ParameterDocValue<string>)
                    ParameterMaker.sGet().createServerMirrorParameter(SessionManager.ParameterListName,
                                                                      "SAPS_AVS2ServerName",
                                                                      ParameterType.TYPE_DOCU);
                avs2ServerNameDoc.AddValueListener(UseDebriefingSystemChanged);

                UseDebriefingSystemChanged(this, null);

                shockLinkVersion =
                    (ParameterDocValue<string>)
                    ParameterMaker.sGet().createServerMirrorParameter(SessionManager.ParameterListName,
                                                                      "SAPS_shockLinkVersion",
                                                                      ParameterType.TYPE_DOCU);
                shockLinkVersion.AddValueListener(ShockLinkVersionChanged);
                shockLinkUpdateVersion =
                    (ParameterDocValue<string>)
                    ParameterMaker.sGet().createServerMirrorParameter(SessionManager.ParameterListName,
                                                                      "SAPS_shockLinkUpdateVersion",
                                                                      ParameterType.TYPE_DOCU);
                shockLinkUpdateVersion.AddValueListener(ShockLinkVersionChanged);


                connectionStatus_ViewModel.UnknownStatusTooltip =
                    FensaRel.Properties.Resources.ConnStatus_Unknown_Tooltip;


                // Fills the engine and linkbox tooltips now that linkboxIP exists, so the linkbox
                // tooltip shows its address rather than an empty string.
                UpdateLocalOrRemoteEngine();
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
            // Runs even after an exception above, so the local PC address and connection mode are
            // filled whenever the server address can be resolved.
            UpdateLocalIPAndConnectionType();
            // Called with null sender and args to check a pending shock link update once at
            // startup, since the listeners fire only on later changes.
            ShockLinkVersionChanged(null, null);
        }
        /// <summary>
        /// Runs only when the object is finalized. Because the static field keeps the instance
        /// reachable, this normally happens only at process shutdown.
        /// </summary>
        ~Manikin_PC_StatusManager()
        {
            StopClientInfoPoll();
            connectionStatus_ViewModel.Dispose();
        }

        /// <summary>
        /// Creates the timer only once. On later calls only the gate flag is set, and the timer's
        /// Enabled state is not touched.
        /// </summary>
        private void StartClientInfoPoll()
        {
            allowClientInfoPoll = true;
            if (clientInfoPoll == null)
            {
                clientInfoPoll = new System.Timers.Timer(5000);
                // Hook up the Elapsed event for the timer. 
                clientInfoPoll.Elapsed += new ElapsedEventHandler(OnClientInfoPoll);
                clientInfoPoll.Enabled = true;
            }
        }

        /// <summary>
        /// Disables the timer and clears the gate. A tick already running finishes, and its Start
        /// call at the end re-enables the timer, but later ticks then return at the gate.
        /// </summary>
        public void StopClientInfoPoll()
        {
            allowClientInfoPoll = false;
            if (clientInfoPoll != null)
                clientInfoPoll.Enabled = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread, because the timer has no SynchronizingObject. All
        /// view-model writes in this tick therefore happen off the UI thread.
        /// </summary>
        private void OnClientInfoPoll(Object source, ElapsedEventArgs e)
        {
            Profiler.Report("ManikinPCStatus");
            if (!allowClientInfoPoll)
                return;
            //Stop timer during poll
            clientInfoPoll?.Stop();
            try
            {
                if (NetClientManager.sGet().isServerConnectionOk())
                {
                    // One simulation-engine client is enough to show PM, and one master-app client
                    // is enough to show SDK. Both are passed with ok=true, so the poll only
                    // decides visibility and never marks these links Broken.
                    ClientInfo[] regs = NetClientManager.sGet().getRegisteredClientInfos();
                    if (regs != null)
                    {
                        bool foundPM = false;
                        bool foundSDK = false;
                        foreach (ClientInfo reg in regs)
                        {
                            foundPM |= reg.ClientType == ClientType.ESIOSimulationEngine;
                            foundSDK |= reg.ClientType == ClientType.ESIOMasterApp;
                        }
                        Instance.SetShowPM(foundPM, true);
                        Instance.SetShowSDK(foundSDK, true);
                    }
                }

                // The PC battery view is driven by SystemInformation.PowerStatus. Both branches
                // set the level, and being on mains power counts as charging.
                PowerStatus power = SystemInformation.PowerStatus;

                if (power.BatteryChargeStatus == BatteryChargeStatus.NoSystemBattery)
                {
                    Instance.localPCStatus_ViewModel.HasBattery = false;
                }
                else
                {
                    Instance.localPCStatus_ViewModel.HasBattery = true;
                    if (power.PowerLineStatus == PowerLineStatus.Online)
                    {
                        Instance.localPCStatus_ViewModel.LocalPcBatteryCharging = true;
                        // BatteryLifePercent is a fraction from 0 to 1, and the cast truncates.
                        // For example, 0.876 becomes 87.
                        Instance.localPCStatus_ViewModel.LocalPcBatteryLevel = (int)(power.BatteryLifePercent * 100);
                    }
                    else
                    {
                        Instance.localPCStatus_ViewModel.LocalPcBatteryCharging = false;
                        Instance.localPCStatus_ViewModel.LocalPcBatteryLevel = (int)(power.BatteryLifePercent * 100);
                    }
                }

                // Allow battery status to be simulated to test the GUI
                IEnumerable<string> batteryArg = Environment.GetCommandLineArgs().Where(arg => arg.StartsWith("/simulateBattery="));
                if (batteryArg.Count() > 0)
                {
                    Instance.localPCStatus_ViewModel.HasBattery = true;
                    string batterySimulation = batteryArg.First();
                    Instance.localPCStatus_ViewModel.LocalPcBatteryCharging = batterySimulation.EndsWith("!");
                    Instance.localPCStatus_ViewModel.LocalPcBatteryLevel = Int32.Parse(batterySimulation.Substring("/simulateBattery=".Length).Replace("!", ""));
                }



                // This call is throttled to once per five seconds, so together with the
                // five-second timer it usually runs on every other tick or on each tick.
                UpdateLocalIPAndConnectionType();
                // Only a Wi-Fi client mode is refined further. It falls to Offline when the view
                // model reports no Wi-Fi connection, and the signal strength is logged only when
                // it changes.
                if (this.localPCStatus_ViewModel.ConnectionMode == LocalPCStatus_ViewModel.ConnectionModes.Wlan_Client)
                {
                    try
                    {
                        this.localPCStatus_ViewModel.ConnectionMode = connectionStatus_ViewModel.IsWifiConnected ?
                            LocalPCStatus_ViewModel.ConnectionModes.Wlan_Client :
                            LocalPCStatus_ViewModel.ConnectionModes.Offline;


                        int strength = connectionStatus_ViewModel.SignalStrengthPercent;
                        if (strength != this.localPCStatus_ViewModel.WlanStrength)
                        {
                            NetDataLib.Log.Info("Client WLAN Strength: " + strength.ToString());
                            this.localPCStatus_ViewModel.WlanStrength = strength;

                        }
                    }
                    catch (Exception ex)
                    {
                        NetDataLib.Log.Warning(string.Format("Error getting wifi signal strength: {0}", ex));
                    }

                }
            }
            catch (Exception ex)
            {
                NetDataLib.Log.Warning(string.Format("Error in {0}: {1}", nameof(OnClientInfoPoll), ex));
            }

            //Restart timer after we have finished polling
            clientInfoPoll?.Start();
        }

        /// <summary>
        /// show sets the PM icon's visibility and ok picks Ok or Broken. A "restored" warning is
        /// reported only when the link was Broken and is shown. A lost error, attention and the
        /// lost flags apply only when the link is shown. A hidden broken link is still stored as
        /// Broken.
        /// </summary>
        public void SetShowPM(bool show, bool ok)
        {
            connectionStatus_ViewModel.ShowPM = show;
            if (ok)
            {
                connectionStatus_ViewModel.PMTooltip = String.Format(Resources.ConnStatus_PM_OK_Tooltip);
                if (connectionStatus_ViewModel.ConnSimEnginePm == ConnectionStatus_ViewModel.ConnectionStatuses.Broken & show)
                {
                    ClientWarningManager.get().reportWarning(ClientWarningManager.warning_enum.PMRestoredConnectionWithSimulationEngine, Translator.gettextTranslate(" "));
                }
                connectionStatus_ViewModel.ConnSimEnginePm = ConnectionStatus_ViewModel.ConnectionStatuses.Ok;
                localPCStatus_ViewModel.ConnectionLostSimEnginePm = false;
                manikinStatus_ViewModel.ConnectionLostSimEnginePm = false;
                // Moving to Ok may be the last broken shown link, so the need-attention flag is
                // re-checked.
                CheckIfCanClearNA_ConnectionStatus();
            }
            else
            {
                connectionStatus_ViewModel.PMTooltip = String.Format(Resources.ConnStatus_PM_Broken_Tooltip);
                connectionStatus_ViewModel.ConnSimEnginePm = ConnectionStatus_ViewModel.ConnectionStatuses.Broken;
                if (show)
                {
                    connectionStatus_ViewModel.setNeedAttention();
                    ClientWarningManager.get().reportError(ClientWarningManager.warning_enum.PMLostConnection, Translator.gettextTranslate("LostConnPM"));
                    localPCStatus_ViewModel.ConnectionLostSimEnginePm = true;
                    manikinStatus_ViewModel.ConnectionLostSimEnginePm = true;
                }
            }
        }

        /// <summary>
        /// Follows the same show/ok rules as SetShowPM, but it does not touch the ConnectionLost
        /// flags on the other two view models.
        /// </summary>
        public void SetShowSDK(bool show, bool ok)
        {
            connectionStatus_ViewModel.ShowSDK = show;
            if (ok)
            {
                connectionStatus_ViewModel.SDKTooltip = FensaRel.Properties.Resources.ConnStatus_SDK_OK_Tooltip;
                if (connectionStatus_ViewModel.ConnSimEngineSdk == ConnectionStatus_ViewModel.ConnectionStatuses.Broken & show)
                {
                    ClientWarningManager.get().reportWarning(ClientWarningManager.warning_enum.SdkRestoredConnectionWithSimulationEngine, Translator.gettextTranslate(" "));
                }
                connectionStatus_ViewModel.ConnSimEngineSdk = ConnectionStatus_ViewModel.ConnectionStatuses.Ok;
                CheckIfCanClearNA_ConnectionStatus();
            }
            else
            {
                connectionStatus_ViewModel.SDKTooltip = FensaRel.Properties.Resources.ConnStatus_SDK_Broken_Tooltip;
                connectionStatus_ViewModel.ConnSimEngineSdk = ConnectionStatus_ViewModel.ConnectionStatuses.Broken;
                if (show)
                {
                    connectionStatus_ViewModel.setNeedAttention();
                    ClientWarningManager.get().reportError(ClientWarningManager.warning_enum.SdkLostConnection, Translator.gettextTranslate("LostConnSDK"));
                }
            }
        }

        /// <summary>
        /// Unlike PM and SDK, the restored warning here fires on any Broken-to-Ok change, whether
        /// shown or not. The tooltip names the AVS2 server. It uses the SimView-server wording or
        /// the session-viewer wording, depending on MasterManager, and changes only once
        /// avs2ServerNameDoc exists.
        /// </summary>
        public void SetShowSimView(bool show, bool ok)
        {
            connectionStatus_ViewModel.ShowSimView = show;
            if (ok)
            {

                if (connectionStatus_ViewModel.ConnSimEngineSimView == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                {
                    ClientWarningManager.get().reportWarning(ClientWarningManager.warning_enum.SimViewerRestoredConnectionWithSimulationEngine, Translator.gettextTranslate(" "));
                }
                connectionStatus_ViewModel.ConnSimEngineSimView = ConnectionStatus_ViewModel.ConnectionStatuses.Ok;
                localPCStatus_ViewModel.ConnectionLostSimEngineSimView = false;
                manikinStatus_ViewModel.ConnectionLostSimEngineSimView = false;
                CheckIfCanClearNA_ConnectionStatus();
                if (avs2ServerNameDoc != null)
                {
                    if (MasterManager.get().IsUsingSimViewServer)
                    {
                        connectionStatus_ViewModel.SessionViewerTooltip = string.Format(Resources.ConnStatus_SimViewServer_OK_Tooltip_Format, avs2ServerNameDoc.paramValue);
                    }
                    else
                    {
                        connectionStatus_ViewModel.SessionViewerTooltip = string.Format(Resources.ConnStatus_SessionViewer_OK_Tooltip_Format, avs2ServerNameDoc.paramValue);
                    }
                }
            }
            else
            {
                // When the link is broken but hidden, only the state is stored. The tooltip,
                // attention and lost flags keep their previous values.
                connectionStatus_ViewModel.ConnSimEngineSimView = ConnectionStatus_ViewModel.ConnectionStatuses.Broken;
                if (show)
                {
                    connectionStatus_ViewModel.setNeedAttention();
                    ClientWarningManager.get().reportError(ClientWarningManager.warning_enum.SimViewerLostConnection, Translator.gettextTranslate("LostConnSimView"));
                    localPCStatus_ViewModel.ConnectionLostSimEngineSimView = true;
                    manikinStatus_ViewModel.ConnectionLostSimEngineSimView = true;
                    if (avs2ServerNameDoc != null)
                    {

                        if (MasterManager.get().IsUsingSimViewServer)
                        {
                            connectionStatus_ViewModel.SessionViewerTooltip = string.Format(Resources.ConnStatus_SimViewServer_Broken_Tooltip_Format, avs2ServerNameDoc.paramValue);
                        }
                        else
                        {
                            connectionStatus_ViewModel.SessionViewerTooltip = string.Format(Resources.ConnStatus_SessionViewer_Broken_Tooltip_Format, avs2ServerNameDoc.paramValue);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only the PC-to-engine link is marked Broken. It is logged as a trace rather than an
        /// error, and the engine tooltips are rebuilt to show the broken address.
        /// </summary>
        public void SimEngineLostConnection()
        {
            connectionStatus_ViewModel.ConnPcSimEngine = ConnectionStatus_ViewModel.ConnectionStatuses.Broken;
            connectionStatus_ViewModel.setNeedAttention();
            ClientWarningManager.get().reportTrace(Translator.gettextTranslate("LostConnSimEngine"));
            localPCStatus_ViewModel.ConnectionLostPcSimEngine = true;
            manikinStatus_ViewModel.ConnectionLostPcSimEngine = true;
            this.UpdateLocalOrRemoteEngine();
        }
        /// <summary>
        /// Moves the state to Ok only from Broken, so an engine still in Unknown stays Unknown. The
        /// full manikin status is then recomputed, which on 3G types depends on ConnPcSimEngine.
        /// </summary>
        public void SimEngineReconnected()
        {
            if (connectionStatus_ViewModel.ConnPcSimEngine == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
            {
                connectionStatus_ViewModel.ConnPcSimEngine = ConnectionStatus_ViewModel.ConnectionStatuses.Ok;
                ClientWarningManager.get().reportTrace(Translator.gettextTranslate("RestoredConnSimEngine"));
            }
            CheckIfCanClearNA_ConnectionStatus();
            localPCStatus_ViewModel.ConnectionLostPcSimEngine = false;
            manikinStatus_ViewModel.ConnectionLostPcSimEngine = false;
            this.UpdateLocalOrRemoteEngine();
            this.UpdateManikinConnectionStatus();
        }
        /// <summary>
        /// Replays the linkbox and manikin handlers with the current mirrored values. It needs
        /// SetupParameters to have run, because both handlers dereference their parameter fields.
        /// The manikin handler reports its lost error again on each replay while the manikin is
        /// disconnected and shown.
        /// </summary>
        public void LostConnectionWithLinkboxOrManikin()
        {
            LinkBoxConnectedChangedFromServer(this, EventArgs.Empty);
            ManikinConnectedChangedFromServer(this, EventArgs.Empty);
            this.UpdateLocalOrRemoteEngine();
        }
        /// <summary>
        /// Derives the local PC's displayed address and connection mode. It uses the route to the
        /// server for remote engines and the adapter list for local ones.
        /// </summary>
        protected void UpdateLocalIPAndConnectionType()
        {

            try
            {
                // While SimulatorIp still equals this literal text, the method does nothing.
                if (manikinStatus_ViewModel.SimulatorIp == "<SimulatorIp>")
                    return;

                // Throttle: a call at 0 s runs, one at 3 s returns, and one at 5.1 s runs again.
                // The timestamp is taken before the work, so a run that throws still counts.
                if ((DateTime.Now - lastLocalNetworkUpdate) < TimeSpan.FromSeconds(5))
                    return;
                lastLocalNetworkUpdate = DateTime.Now;

                bool gateWayFound = true;
                IPAddress ourlocalIP = IPAddress.Loopback;

                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

                // Connecting a UDP socket sends no data, but it makes the OS pick the local
                // address it would route to the server from. LocalEndPoint therefore gives the
                // outgoing interface address. Port 1 only completes the endpoint.
                using (UdpClient socket = new UdpClient(NetClientManager.sGet().getServerAddress(), 1))
                {
                    ourlocalIP = ((IPEndPoint)socket.Client.LocalEndPoint).Address;
                    // A loopback local address means the server is on this machine, so there is no
                    // network path to report.
                    if (ourlocalIP.ToString().CompareTo(IPAddress.Loopback.ToString()) == 0)
                    {
                        gateWayFound = false;
                    }
                    else
                    {
                        // If the outgoing address belongs to an Ethernet adapter, gateWayFound is
                        // cleared. A Wi-Fi or other adapter leaves it true, so true means the
                        // server is reached over a non-Ethernet interface.
                        foreach (NetworkInterface netInterface in nics)
                        {
                            if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                                netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                            {
                                foreach (UnicastIPAddressInformation addrinfo in netInterface.GetIPProperties().UnicastAddresses)
                                {
                                    if (addrinfo.Address.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        if (ourlocalIP.ToString().CompareTo(addrinfo.Address.ToString()) == 0)
                                        {
                                            if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                                                gateWayFound = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                bool foundEthernet = false;
                bool foundWifi = false;
                bool wifiActive = false;
                localPCStatus_ViewModel.NameComputer = HostNameInfo.GetActualComputerName();


                bool addressIsFirst = true;
                string ipaddress1 = "";
                string ipaddress2 = "";
                // Second pass over the same adapter snapshot, counting only adapters that are up,
                // to build the address texts and the Wi-Fi/Ethernet activity flags.
                foreach (NetworkInterface netInterface in nics)
                {
                    if (netInterface.OperationalStatus != OperationalStatus.Up)
                        continue;
                    foreach (UnicastIPAddressInformation ip in netInterface.GetIPProperties().UnicastAddresses)
                    {
                        IPAddress address = ip.Address;
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (!address.ToString().Equals("127.0.0.1"))
                            {
                                // ipaddress1 keeps the first non-loopback IPv4 address, and
                                // ipaddress2 lists every one. With addresses A then B, ipaddress1
                                // is "A" and ipaddress2 is "A, B".
                                if (addressIsFirst)
                                    ipaddress1 = address.ToString();
                                else
                                    ipaddress2 += ", ";
                                ipaddress2 += address;
                                addressIsFirst = false;
                            }
                        }

                    }

                    // determine if there is a connection
                    try
                    {
                        // A wireless adapter counts as active only after it has both sent and
                        // received IPv4 bytes. Any other up adapter with traffic both ways, except
                        // tunnel and loopback, sets foundEthernet.
                        if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            foundWifi = true;
                            try
                            {
                                if (!wifiActive)
                                {
                                    if (netInterface.OperationalStatus == OperationalStatus.Up
                                        && netInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                                        && netInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                        && netInterface.GetIPv4Statistics().BytesSent > 0
                                        && netInterface.GetIPv4Statistics().BytesReceived > 0) { wifiActive = true; }
                                }
                            }
                            catch { }
                        }
                        else if (!foundEthernet)
                        {
                            try
                            {
                                if (netInterface.OperationalStatus == OperationalStatus.Up
                                    && netInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                                    && netInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                    && (netInterface.GetIPv4Statistics().BytesSent > 0) &&
                                    (netInterface.GetIPv4Statistics().BytesReceived > 0))
                                {
                                    foundEthernet = true;
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }

                }
                // Remote engines show the routed address. A local engine shows the first adapter
                // address instead, because the routed address would be loopback.
                localPCStatus_ViewModel.IpComputerText = ourlocalIP.ToString();
                if (connectionStatus_ViewModel.IsLocalSimEngine)
                {
                    localPCStatus_ViewModel.IpComputerText = ipaddress1;
                }
                localPCStatus_ViewModel.IpComputerAll = ipaddress2;

                // For a local engine, the mode is Wlan_Client only when Wi-Fi is active and no
                // other adapter carries traffic; otherwise it is Offline. For a remote engine,
                // gateWayFound alone decides.
                if (connectionStatus_ViewModel.IsLocalSimEngine)
                    this.localPCStatus_ViewModel.ConnectionMode = (foundWifi && wifiActive && !foundEthernet) ? LocalPCStatus_ViewModel.ConnectionModes.Wlan_Client : LocalPCStatus_ViewModel.ConnectionModes.Offline;
                else
                    this.localPCStatus_ViewModel.ConnectionMode = (gateWayFound) ? LocalPCStatus_ViewModel.ConnectionModes.Wlan_Client : LocalPCStatus_ViewModel.ConnectionModes.Offline;

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in StaticPcInfo");
            }
            return;

        }

        /// <summary>
        /// Reads the minutes value 0xFFFF as "charging", and any other value as discharging. In
        /// both cases the level shown is the percent value. Each listener on either battery
        /// document runs this whole method.
        /// </summary>
        private void BatteryStrengthChangedFromServer(object sender, EventArgs args)
        {
            if (remainingBatteryMinutesDoc.paramValue == 0xFFFF)
            {
                if (!manikinStatus_ViewModel.SimulatorBatteryCharging)
                {
                    manikinStatus_ViewModel.SimulatorBatteryCharging = true;
                }
                manikinStatus_ViewModel.SimulatorBatteryLevel = remainingBatteryPercentDoc.paramValue;
                manikinStatus_ViewModel.HasSimNewBNoFuelGauge = false;

            }
            else
            {
                if (manikinStatus_ViewModel.SimulatorBatteryCharging)
                {
                    manikinStatus_ViewModel.SimulatorBatteryCharging = false;
                }
                manikinStatus_ViewModel.SimulatorBatteryLevel = remainingBatteryPercentDoc.paramValue;

                if (SessionManager.get().ManikinType == ManikinNameEnum.LUCAS3 && manikinStatus_ViewModel.SimulatorBatteryLevel < 100 && manikinStatus_ViewModel.SimulatorBatteryLevel > 14)
                {
                    manikinStatus_ViewModel.HasSimNewBNoFuelGauge = false;
                }
                else
                {
                    manikinStatus_ViewModel.HasSimNewBNoFuelGauge = false;
                }

            }
        }
        /// <summary>
        /// Copies the SimJunior level and raises manikin attention below 5. For example, a level of
        /// 4 raises it and 5 does not. This path never lowers attention.
        /// </summary>
        private void SimJuiorBatteryStrengthChangedFromServer(object sender, EventArgs args)
        {
            manikinStatus_ViewModel.SimJuniorBatteryLevel = simJuniorBatteryLevelDoc.paramValue;
            if (simJuniorBatteryLevelDoc.paramValue < 5)
            {
                manikinStatus_ViewModel.setNeedAttention();
            }
            UpdateVS2BatteryConnectionStatus();
        }




        /// <summary>
        /// Picks a tank image from the ratio of accumulated loss to filled volume. With 1000 ml
        /// filled, a loss of 100 gives 100, 300 gives 75, 600 gives 50, 800 gives 25, 900 gives 15
        /// and 950 gives 0. A filled volume of 0 gives the unknown image. A disabled tank gets a
        /// null source.
        /// </summary>
        public void BloodTankUpdated()
        {
            string tankUri = null;
            if (manikinStatus_ViewModel.BloodTankEnabled)
            {
                if (filledBloodTankVolumeMl.paramValue == 0)
                    tankUri = "/FensaRel;component/Controls/Resources/BloodTank_Unknown.png";
                else if (accBloodLossDoc.paramValue <= 0.125 * filledBloodTankVolumeMl.paramValue)
                    tankUri = "/FensaRel;component/Controls/Resources/BloodTank_100.png";
                else if (accBloodLossDoc.paramValue <= 0.375 * filledBloodTankVolumeMl.paramValue)
                    tankUri = "/FensaRel;component/Controls/Resources/BloodTank_75.png";
                else if (accBloodLossDoc.paramValue <= 0.625 * filledBloodTankVolumeMl.paramValue)
                    tankUri = "/FensaRel;component/Controls/Resources/BloodTank_50.png";
                else if (accBloodLossDoc.paramValue <= 0.875 * filledBloodTankVolumeMl.paramValue)
                    tankUri = "/FensaRel;component/Controls/Resources/BloodTank_25.png";
                else if (accBloodLossDoc.paramValue <= 0.925 * filledBloodTankVolumeMl.paramValue)
                    tankUri = "/FensaRel;component/Controls/Resources/BloodTank_15.png";
                else
                    tankUri = "/FensaRel;component/Controls/Resources/BloodTank_0.png";
            }
            manikinStatus_ViewModel.BloodTankImageSource = tankUri;
        }
        /// <summary>
        /// Each loss change updates the drain level and redraws the tank image. A filled-volume
        /// change only redraws the image.
        /// </summary>
        private void BloodLossChangedFromServer(object sender, EventArgs args)
        {
            manikinStatus_ViewModel.BloodDrainLevel = accBloodLossDoc.paramValue;
            BloodTankUpdated();
        }
        private void BloodFilledChangedFromServer(object sender, EventArgs args)
        {
            BloodTankUpdated();
        }
        private void PowerSaveModeChangedFromServer(object sender, EventArgs args)
        {
            UpdateManikinConnectionStatus();
        }
        /// <summary>
        /// A change in the first-connection flag is handled like a linkbox connection change, so
        /// the manikin link and status are re-evaluated through that handler.
        /// </summary>
        protected void LinkBoxConnectingChanged(object sender, EventArgs args)
        {
            LinkBoxConnectedChangedFromServer(sender, args);
        }
        /// <summary>
        /// Updates the engine-to-linkbox link. The first connected value clears attention outright
        /// and ends the "never connected" phase. After that, drops report an error and reconnects
        /// report a warning. Either path ends by recomputing the manikin status.
        /// </summary>
        public void LinkBoxConnectedChangedFromServer(object sender, EventArgs args)
        {
            if (linkboxConnected.paramValue)
            {
                if (connectionStatus_ViewModel.ConnSimEngineLinkBox == ConnectionStatus_ViewModel.ConnectionStatuses.Broken && !linboxHasNeverConnected)
                {
                    ClientWarningManager.get().reportWarning(ClientWarningManager.warning_enum.LinkBoxRestoredConnectionWithSimulationEngine, Translator.gettextTranslate(" "));
                }
                connectionStatus_ViewModel.ConnSimEngineLinkBox = ConnectionStatus_ViewModel.ConnectionStatuses.Ok;

                if (linboxHasNeverConnected)
                {
                    connectionStatus_ViewModel.clearNeedAttention();
                    linboxHasNeverConnected = false;
                }
                CheckIfCanClearNA_ConnectionStatus();
                localPCStatus_ViewModel.ConnectionLostSimEngineLinkbox = false;
                manikinStatus_ViewModel.ConnectionLostSimEngineLinkbox = false;
            }
            else
            {
                // Broken is stored even when the linkbox icon is hidden. Attention and lost flags
                // are raised only when it is shown.
                connectionStatus_ViewModel.ConnSimEngineLinkBox = ConnectionStatus_ViewModel.ConnectionStatuses.Broken;
                if (connectionStatus_ViewModel.ShowLinkBox)
                {
                    connectionStatus_ViewModel.setNeedAttention();
                    if (!linboxHasNeverConnected)
                    {
                        ClientWarningManager.get().reportError(ClientWarningManager.warning_enum.LinkBoxLostConnection, Translator.gettextTranslate("LostConnLinkBox"));
                    }
                    localPCStatus_ViewModel.ConnectionLostSimEngineLinkbox = true;
                    manikinStatus_ViewModel.ConnectionLostSimEngineLinkbox = true;
                }
            }
            UpdateManikinConnectionStatus();
        }
        private void LinkboxNameChangedFromServer(object sender, EventArgs args)
        {
            UpdateManikinConnectionStatus();
        }

        /// <summary>
        /// A linkbox that is still establishing its first connection counts as connected here, so
        /// the manikin link is not flagged Broken during that phase. Each call on the disconnected,
        /// shown path reports the error again, even if nothing changed.
        /// </summary>
        private void ManikinConnectedChangedFromServer(object sender, EventArgs args)
        {
            if (manikinConnected.paramValue || (linkboxTryingToEstablishFirstConnection !=null && linkboxTryingToEstablishFirstConnection.paramValue))
            {
                if (connectionStatus_ViewModel.ConnLinkBoxManikin == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                {
                    ClientWarningManager.get().reportWarning(ClientWarningManager.warning_enum.LinkboxManikinRestoredConnectionWithSimulatorband, Translator.gettextTranslate(" "));
                }
                connectionStatus_ViewModel.ConnLinkBoxManikin = ConnectionStatus_ViewModel.ConnectionStatuses.Ok;
                CheckIfCanClearNA_ConnectionStatus();
                localPCStatus_ViewModel.ConnectionLostLinkboxSimulator = false;
                manikinStatus_ViewModel.ConnectionLostLinkboxSimulator = false;
            }
            else
            {
                connectionStatus_ViewModel.ConnLinkBoxManikin = ConnectionStatus_ViewModel.ConnectionStatuses.Broken;
                if (connectionStatus_ViewModel.ShowManikin)
                {
                    connectionStatus_ViewModel.setNeedAttention();
                    ClientWarningManager.get().reportError(ClientWarningManager.warning_enum.LinkboxManikinLostConnection, Translator.gettextTranslate("LostConnLinkboxManikin"));
                    localPCStatus_ViewModel.ConnectionLostLinkboxSimulator = true;
                    manikinStatus_ViewModel.ConnectionLostLinkboxSimulator = true;
                }

            }
            UpdateManikinConnectionStatus();
        }

        /// <summary>
        /// Mirrors the CTG online value into the link state and its tooltip. The tooltip changes
        /// even when CTG is hidden, but attention and the error report need ShowCTG.
        /// </summary>
        private void CTGConnectedChangedFromServer(object sender, EventArgs args)
        {
            if (ctgConnected.paramValue)
            {
                if (connectionStatus_ViewModel.ConnSimEngineCtg == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                {
                    ClientWarningManager.get().reportWarning(ClientWarningManager.warning_enum.CTGRestoredConnectionWithSimulationEngine, Translator.gettextTranslate(" "));
                }
                connectionStatus_ViewModel.ConnSimEngineCtg = ConnectionStatus_ViewModel.ConnectionStatuses.Ok;
                CheckIfCanClearNA_ConnectionStatus();
                localPCStatus_ViewModel.ConnectionLostSimEngineCtg = false;
                manikinStatus_ViewModel.ConnectionLostSimEngineCtg = false;
                connectionStatus_ViewModel.CTGTooltip = Resources.ConnStatus_CTG_OK_Tooltip;
            }
            else
            {
                connectionStatus_ViewModel.ConnSimEngineCtg = ConnectionStatus_ViewModel.ConnectionStatuses.Broken;
                if (connectionStatus_ViewModel.ShowCTG) {
                    connectionStatus_ViewModel.setNeedAttention();
                    ClientWarningManager.get().reportError(ClientWarningManager.warning_enum.CTGLostConnection, Translator.gettextTranslate("LostConnCTG"));
                    localPCStatus_ViewModel.ConnectionLostSimEngineCtg = true;
                    manikinStatus_ViewModel.ConnectionLostSimEngineCtg = true;
                }
                connectionStatus_ViewModel.CTGTooltip = Resources.ConnStatus_CTG_Broken_Tooltip;
            }
        }

        /// <summary>
        /// These listeners ignore which value changed and recompute the whole manikin status from
        /// every current parameter.
        /// </summary>
        private void LinkboxIPChangedFromServer(object sender, EventArgs args)
        {
            UpdateManikinConnectionStatus();
        }
        private void LinkboxWiredIpChangedFromServer(object sender, EventArgs args)
        {
            UpdateManikinConnectionStatus();
        }
        private void SimulatorSerialChanged(object sender, EventArgs args)
        {
            UpdateManikinConnectionStatus();
        }
        private void LinkboxWiFiIpChangedFromServer(object sender, EventArgs args)
        {
            UpdateManikinConnectionStatus();
        }
        private void LinkboxWifiStatusChangedFromServer(object sender, EventArgs args)
        {
            UpdateManikinConnectionStatus();
        }

        private void RunningOnSOMChangedFromServer(object sender, EventArgs args)
        {
            UpdateManikinConnectionStatus();
        }
        /// <summary>
        /// The WLAN parameters affect only the manikin's connection icon, so their listeners skip
        /// the full status rebuild.
        /// </summary>
        private void WlanAPModeChangedFromServer(object sender, EventArgs args)
        {
            UpdateWLANIcon();
        }
        private void WlanRemoteAPChangedFromServer(object sender, EventArgs args)
        {
            UpdateWLANIcon();
        }
        private void WlanStrengthChangedFromServer(object sender, EventArgs args)
        {
            UpdateWLANIcon();
        }
        /// <summary>
        /// The guard makes the method a no-op until the WLAN and link parameters exist.
        /// powerSaveMode is not in the guard, but SetupParameters assigns it before any of the
        /// guarded fields.
        /// </summary>
        private void UpdateManikinConnectionStatus()
        {
            if (wlanAPMode == null || wlanRemoteAP == null || wlanStrength == null || runningOnSOM == null || linkboxConnected == null || manikinConnected == null)
            {
                return;
            }
            ManikinNameEnum manikinType = SessionManager.get().ManikinType;
            this.isSimMan3GType = manikinType == ManikinNameEnum.MONIKA_MED_RH_K ||
                                  manikinType == ManikinNameEnum.MONIKA_MED_K ||
                                  manikinType == ManikinNameEnum.BASICMANIKIN_3G ||
                                  manikinType == ManikinNameEnum.JUNIORSIM ||
                                  manikinType == ManikinNameEnum.MONIKA_MED;
            this.isVirtualManikin = SessionManager.get().IsVirtualManikin;
            // Unlike the 3G list above, this one leaves out MONIKA_MED_K. The flag is only ever
            // set true, so blood drain stays enabled once turned on.
            if (manikinType == ManikinNameEnum.MONIKA_MED_RH_K ||
                manikinType == ManikinNameEnum.BASICMANIKIN_3G ||
                manikinType == ManikinNameEnum.JUNIORSIM ||
                manikinType == ManikinNameEnum.MONIKA_MED)
            {
                manikinStatus_ViewModel.BloodDrainEnabled = true;
            }

            // Overrides the visibility chosen in SetupParameters each time. The linkbox is hidden
            // for 3G mode or virtual sessions, and the manikin is hidden only for virtual ones.
            connectionStatus_ViewModel.ShowLinkBox = !connectionStatus_ViewModel.SimMan3GMode && !isVirtualManikin;
            connectionStatus_ViewModel.ShowManikin = !isVirtualManikin;
            // The manikin tooltip is meaningful only when the linkbox link is neither Unknown nor
            // Broken. For example, a linkbox that is Ok with the manikin Broken gives the broken
            // tooltip, and a Broken linkbox gives the unknown tooltip whatever the manikin state.
            connectionStatus_ViewModel.ManikinTooltip =
                connectionStatus_ViewModel.ConnSimEngineLinkBox != ConnectionStatus_ViewModel.ConnectionStatuses.Unknown &&
                connectionStatus_ViewModel.ConnSimEngineLinkBox != ConnectionStatus_ViewModel.ConnectionStatuses.Broken
                    ?
                        connectionStatus_ViewModel.ConnLinkBoxManikin == ConnectionStatus_ViewModel.ConnectionStatuses.Unknown
                            ? FensaRel.Properties.Resources.ConnStatus_Unknown_Tooltip
                            : connectionStatus_ViewModel.ConnLinkBoxManikin == ConnectionStatus_ViewModel.ConnectionStatuses.Broken
                                ? FensaRel.Properties.Resources.ConnStatus_Manikin_Broken_Tooltip
                                : string.Format(FensaRel.Properties.Resources.ConnStatus_Manikin_OK_Tooltip_Format, Simulator.GetManikinDisplayName(manikinType))
                    : FensaRel.Properties.Resources.ConnStatus_Unknown_Tooltip;
            // The simulator battery is shown by the linkbox battery flag when a real linkbox is
            // connected, always for real 3G types, and never otherwise.
            if (linkboxConnected.paramValue && !isVirtualManikin)
            {
                this.isVS2LinkBox = true;
                UpdateVS2BatteryConnectionStatus();
            }
            else if (isSimMan3GType && !isVirtualManikin)
            {
                manikinStatus_ViewModel.ShowSimulatorBattery = true;
            }
            else
            {
                manikinStatus_ViewModel.ShowSimulatorBattery = false;
            }

            // UpdateWLANIcon at the end of this method assigns ConnectionMode again, so the value
            // set here remains only if that call throws before assigning.
            if (isVirtualManikin)
            {
                this.manikinStatus_ViewModel.ConnectionMode = ManikinStatus_ViewModel.ConnectionModes.None;
            }
            else
            {
                this.manikinStatus_ViewModel.ConnectionMode = ManikinStatus_ViewModel.ConnectionModes.Wlan_Client;
            }

            // Priority is Virtual, then Disconnected, then Sleeping, then Normal. 3G types count
            // as disconnected when the PC-to-engine link is Broken. Other types count as
            // disconnected when either the linkbox or the manikin flag is false.
            if (isVirtualManikin)
            {
                manikinStatus_ViewModel.SimulatorState = ManikinStatus_ViewModel.SimulatorStates.Virtual;
            }
            else if ((isSimMan3GType && (connectionStatus_ViewModel.ConnPcSimEngine == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)) ||
                     (!isSimMan3GType && (!linkboxConnected.paramValue || !manikinConnected.paramValue)))
            {
                manikinStatus_ViewModel.SimulatorState = ManikinStatus_ViewModel.SimulatorStates.Disconnected;
            }
            else if (powerSaveMode.paramValue)
            {
                manikinStatus_ViewModel.SimulatorState = ManikinStatus_ViewModel.SimulatorStates.Sleeping;
            }
            else
            {
                manikinStatus_ViewModel.SimulatorState = ManikinStatus_ViewModel.SimulatorStates.Normal;
            }

            try
            {
                // The translated "Virtual " prefix is added only for virtual sessions with no
                // linkbox connected.
                manikinStatus_ViewModel.SimulatorType = (isVirtualManikin && !linkboxConnected.paramValue ? Translator.gettextTranslate("Virtual") + " " : "") + Simulator.GetManikinDisplayName(manikinType);

                // Virtual and 3G sessions take the simulator address and name from the engine
                // connection. Linkbox types take them from the linkbox parameters.
                if (isVirtualManikin || manikinType == ManikinNameEnum.MONIKA_MED_RH_K ||
                    manikinType == ManikinNameEnum.MONIKA_MED_K ||
                    manikinType == ManikinNameEnum.BASICMANIKIN_3G ||
                    manikinType == ManikinNameEnum.JUNIORSIM ||
                    manikinType == ManikinNameEnum.MONIKA_MED)
                {
                    manikinStatus_ViewModel.SimulatorIp = NetClientManager.sGet().getServerAddress();
                    manikinStatus_ViewModel.SimulatorName = NetClientManager.sGet().getServerHostName();
                }
                else
                {
                    manikinStatus_ViewModel.SimulatorIp = linkboxIP.paramValue;
                    manikinStatus_ViewModel.SimulatorName = linkboxName.paramValue;
                }
                // The engine must be classified before IsLocalSimEngine is read below. The local
                // IP refresh comes after SimulatorIp is set, because that refresh checks
                // SimulatorIp first.
                this.UpdateLocalOrRemoteEngine();
                this.UpdateLocalIPAndConnectionType();

                if (connectionStatus_ViewModel.IsLocalSimEngine)
                {
                    manikinStatus_ViewModel.SimulatorIpText = Resources.RunLocally;
                }
                else
                {
                    manikinStatus_ViewModel.SimulatorIpText = manikinStatus_ViewModel.SimulatorIp;
                }




                // Linkbox-based types show both the engine and the simulator address in the
                // tooltip. The others show only the engine address.
                if (!isVirtualManikin && manikinType != ManikinNameEnum.MONIKA_MED_RH_K &&
                    manikinType != ManikinNameEnum.MONIKA_MED_K &&
                    manikinType != ManikinNameEnum.BASICMANIKIN_3G &&
                    manikinType != ManikinNameEnum.JUNIORSIM &&
                    manikinType != ManikinNameEnum.MONIKA_MED)
                {
                    manikinStatus_ViewModel.SimulatorIpTooltip = String.Format(Resources.EngineAndSimulatorIP_format,
                                                                               NetClientManager.sGet().getServerAddress(),
                                                                               manikinStatus_ViewModel.SimulatorIp);
                }
                else
                {
                    manikinStatus_ViewModel.SimulatorIpTooltip = NetClientManager.sGet().getServerAddress();
                }
            }
            catch
            {

            }
            manikinStatus_ViewModel.UpdateSimulatorInformation();


            this.UpdateWLANIcon();
        }
        /// <summary>
        /// Real 3G types are treated as neither a local nor a remote engine and get a 3G tooltip.
        /// Otherwise the server address alone decides whether the engine is local or remote. The
        /// Unknown and Broken states then override the engine tooltip, and the linkbox tooltip
        /// follows the same pattern.
        /// </summary>
        private void UpdateLocalOrRemoteEngine()
        {
            ManikinNameEnum manikinType = SessionManager.get().ManikinType;
            if ((manikinType == ManikinNameEnum.MONIKA_MED_RH_K ||
                manikinType == ManikinNameEnum.MONIKA_MED_K ||
                manikinType == ManikinNameEnum.BASICMANIKIN_3G ||
                manikinType == ManikinNameEnum.JUNIORSIM ||
                manikinType == ManikinNameEnum.MONIKA_MED) && !SessionManager.get().IsVirtualManikin)
            {

                connectionStatus_ViewModel.IsLocalSimEngine = false;
                connectionStatus_ViewModel.IsRemoteSimEngine = false;
                connectionStatus_ViewModel.SimEngineTooltip = String.Format(Resources.ConnStatus_3GTooltip_format, NetClientManager.sGet().getServerAddress());
            }
            else
            {
                connectionStatus_ViewModel.IsLocalSimEngine = NetworkTools.IsLocalNameOrIP(NetClientManager.sGet().getServerAddress());
                connectionStatus_ViewModel.IsRemoteSimEngine = !connectionStatus_ViewModel.IsLocalSimEngine;
                if (connectionStatus_ViewModel.IsLocalSimEngine)
                {
                    connectionStatus_ViewModel.SimEngineTooltip = String.Format(Resources.ConnStatus_LocalEngineTooltip);
                }
                else
                {
                    connectionStatus_ViewModel.SimEngineTooltip = String.Format(Resources.ConnStatus_RemoteEngineTooltip_format, NetClientManager.sGet().getServerAddress());
                }

            }
            if (connectionStatus_ViewModel.ConnPcSimEngine == ConnectionStatus_ViewModel.ConnectionStatuses.Unknown)
            {
                connectionStatus_ViewModel.SimEngineTooltip = Resources.ConnStatus_Unknown_Tooltip;
            }
            if (connectionStatus_ViewModel.ConnPcSimEngine == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
            {
                connectionStatus_ViewModel.SimEngineTooltip = String.Format(Resources.ConnStatus_SimEngineBroken_Tooltip_Format, NetClientManager.sGet().getServerAddress());
            }
            // linkboxIP is null until SetupParameters creates it, so the tooltip is left empty
            // until then.
            if (linkboxIP != null)
            {
                connectionStatus_ViewModel.LinkboxTooltip = String.Format(Resources.ConnStatus_LinkboxTooltip_format, linkboxIP.paramValue);
            }
            else
            {
                connectionStatus_ViewModel.LinkboxTooltip = "";
            }
            if (connectionStatus_ViewModel.ConnSimEngineLinkBox == ConnectionStatus_ViewModel.ConnectionStatuses.Unknown)
            {
                connectionStatus_ViewModel.LinkboxTooltip = Resources.ConnStatus_Unknown_Tooltip;
            }
            if (connectionStatus_ViewModel.ConnSimEngineLinkBox == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
            {
                if (linkboxIP != null)
                {
                    // The broken linkbox text gets the linkbox address appended after a comma,
                    // through the added "{0}" placeholder.
                    connectionStatus_ViewModel.LinkboxTooltip = String.Format(Resources.ConnStatus_LinkboxBrokenTooltip + ",{0}", linkboxIP.paramValue);
                }
                else
                {
                    connectionStatus_ViewModel.LinkboxTooltip = "";
                }
            }
            this.UpdateLocalIPAndConnectionType();
        }

        /// <summary>
        /// Does anything only after the linkbox battery parameter exists and a linkbox has been
        /// seen connected. Before that, visibility is left to UpdateManikinConnectionStatus.
        /// </summary>
        private void UpdateVS2BatteryConnectionStatus()
        {
            if (linkBoxBatteryAttached != null)
            {
                if (isVS2LinkBox)
                {
                    manikinStatus_ViewModel.ShowSimulatorBattery = linkBoxBatteryAttached.paramValue;
                }
            }
        }

        private void UpdateWLANIcon()
        {
            try
            {
                // The linkbox IP, wired IP and WiFi status fields are not in this guard, but
                // SetupParameters assigns them before wlanAPMode. They therefore exist whenever
                // the guard passes.
                if (wlanAPMode == null || wlanRemoteAP == null || wlanStrength == null || runningOnSOM == null || linkboxConnected == null)
                {
                    return;
                }
                ManikinNameEnum manikinType = SessionManager.get().ManikinType;
                if (manikinType == ManikinNameEnum.MONIKA_MED_RH_K ||
                    manikinType == ManikinNameEnum.MONIKA_MED_K ||
                    manikinType == ManikinNameEnum.BASICMANIKIN_3G ||
                    manikinType == ManikinNameEnum.JUNIORSIM ||
                    manikinType == ManikinNameEnum.MONIKA_MED)
                {
                    this.manikinStatus_ViewModel.ConnectionMode = ManikinStatus_ViewModel.ConnectionModes.Ethernet;
                }
                else
                {
                    // A substring test: if the wired-IP text contains the current linkbox address,
                    // the link is shown as Ethernet. For example, wired "A, B" with linkbox "B"
                    // matches. An empty linkbox IP also matches, because string.Contains("") is
                    // true.
                    if (linkboxWiredIp.paramValue.Contains(linkboxIP.paramValue))
                    {
                        this.manikinStatus_ViewModel.ConnectionMode = ManikinStatus_ViewModel.ConnectionModes.Ethernet;
                    }
                    else
                    {
                        // Logs only when the strength changes, then stores the new value so the
                        // next call compares against it.
                        if (this.manikinStatus_ViewModel.WlanStrength != linkboxWifiStatus.paramValue)
                        {
                            NetDataLib.Log.Info("Simulator WLAN Strength: " + linkboxWifiStatus.paramValue.ToString());
                        }

                        this.manikinStatus_ViewModel.ConnectionMode = ManikinStatus_ViewModel.ConnectionModes.Wlan_Client;
                        this.manikinStatus_ViewModel.WlanStrength = linkboxWifiStatus.paramValue;
                    }
                }



            }
            catch (Exception ex)
            {
                // Errors here, such as a null parameter value, are written to the console only,
                // and the connection mode keeps its previous value.
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// The ID part already starts with "; " per entry, so appending it straight after the count
        /// text gives "N &lt;text&gt;; first; second".
        /// </summary>
        private void UpdateRFIDText()
        {
            manikinStatus_ViewModel.RfIdInRangeText = RFIDInRangeCountText;
            if (RFIDInRangeIDText != "")
            {
                manikinStatus_ViewModel.RfIdInRangeText += RFIDInRangeIDText;
            }
        }
        /// <summary>
        /// For example, 2 gives "2 " plus the translated suffix. Any positive count shows the RFID
        /// line and raises manikin attention. Zero hides the line but does not lower attention.
        /// </summary>
        private void UpdateRFIDCount(int numInRange)
        {
            RFIDInRangeCountText = numInRange.ToString() + " " + Translator.gettextTranslate("RfidInRangePostCount");
            UpdateRFIDText();
            if (numInRange > 0)
            {
                ShowRFID(true);
                manikinStatus_ViewModel.setNeedAttention();
            }
            else
            {
                ShowRFID(false);
            }
        }
        private void UpdateRfids(string RFIDs)
        {

        }
        private void ShowRFID(bool show)
        {
            manikinStatus_ViewModel.ShowRfidInRange = show;

        }
        /// <summary>
        /// Rebuilds the line with the new count while keeping the ID part that inRangeRfidsChanged
        /// last built.
        /// </summary>
        private void inRangeRfidCountChanged(object sender, EventArgs args)
        {
            UpdateRFIDCount(rfidsInRangeCount.paramValue);
            UpdateRFIDText();

        }

        /// <summary>
        /// Turns a parsed value event into display text: drug name and route, "name : value" for
        /// enum, string and numeric events, the bare name for bool and other events, and "name (a,
        /// b)" for composites. Composite children are rendered recursively with an empty alias.
        /// Null gives "?".
        /// </summary>
        protected string getRFIDString(ValueEvent_VM vm, string alias)
        {
            if (vm is ValueEvent_Drug_VM)
            {
                string Translated;
                SessionResources.Get().TranslateEvent((vm as ValueEvent_Drug_VM).Id, alias, out Translated);
                return Translated + ", " + (vm as ValueEvent_Drug_VM).SelectedRoute.RouteDescription;
            }
            if (vm is ValueEvent_Bool_VM)
            {
                string Translated;
                SessionResources.Get().TranslateEvent((vm as ValueEvent_Bool_VM).Id, alias, out Translated);
                return Translated;
            }
            if (vm is ValueEvent_Composite_VM)
            {
                string nameTranslated;
                SessionResources.Get().TranslateEvent(vm.Id, alias, out nameTranslated);
                string writeMe = nameTranslated + " (";
                bool first = true;
                foreach (ValueEvent_VM subVM in (vm as ValueEvent_Composite_VM).SubEvents)
                {
                    if (!first)
                        writeMe += ", ";
                    first = false;
                    writeMe += getRFIDString(subVM, "");
                }
                writeMe += ")";
                return writeMe;
            }
            if (vm is ValueEvent_Enum_VM)
            {
                string Translated;
                SessionResources.Get().TranslateEvent((vm as ValueEvent_Enum_VM).Id, alias, out Translated);
                string Value;
                SessionResources.Get().TranslateEventValue(vm.Id, (vm as ValueEvent_Enum_VM).Value, out Value);
                return Translated + " : " + Value;
            }
            if (vm is ValueEvent_String_VM)
            {
                string Translated;
                SessionResources.Get().TranslateEvent((vm as ValueEvent_String_VM).Id, alias, out Translated);
                string Value;
                SessionResources.Get().Translate((vm as ValueEvent_String_VM).Value, null, out Value);
                return Translated + " : " + Value;
            }
            if (vm is ValueEvent_Numeric_VM)
            {
                string Translated;
                SessionResources.Get().TranslateEvent((vm as ValueEvent_Numeric_VM).Id, alias, out Translated);
                return Translated + " : " + (vm as ValueEvent_Numeric_VM).Value.ToString();
            }
            if (vm != null)
            {
                string Translated;
                SessionResources.Get().TranslateEvent(vm.Id, alias, out Translated);
                return Translated;
            }
            return "?";

        }
        private void inRangeRfidsChanged(object sender, EventArgs args)
        {
            System.Globalization.CultureInfo origCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = SessionResources.Get().GetSessionLanguage();
            RFIDInRangeIDText = "";

            if (rfidsInRange != null)
            {
                if (rfidsInRange.paramValue != "")
                {
                    foreach (string rangeStr in rfidsInRange.paramValue.Split('|'))
                    {
                        string tmpRangeStr = rangeStr;
                        if (tmpRangeStr != null && tmpRangeStr.Length > 0)
                        {
                            int id = -1;
                            string alias = "";

                            // Only the part before the first '§' and the part right after it are
                            // used. Any further '§' segments are ignored.
                            if (tmpRangeStr.Contains("§"))
                            {
                                string[] items = tmpRangeStr.Split('§');
                                tmpRangeStr = items[0];
                                alias = items[1];
                            }
                            bool isNumeric = Int32.TryParse(tmpRangeStr.Substring(1), out id);
                            // The separator is added before the letter is checked, so an entry
                            // with an unknown letter leaves a bare "; " in the text.
                            RFIDInRangeIDText += "; ";
                            switch (tmpRangeStr[0])
                            {
                                case 'D':
                                    Concentration entry = DrugManager.get().AllDrugs.getConcentration(id);
                                    if (alias.Length > 0)
                                    {
                                        RFIDInRangeIDText += alias + ", " + entry;
                                    }
                                    else
                                    {
                                        RFIDInRangeIDText += entry.getDrug().getTranslatedName() + ", " + entry;
                                    }
                                    break;
                                case 'V':
                                    if (alias.Length > 0)
                                    {
                                        RFIDInRangeIDText += alias;
                                    }
                                    else
                                    {
                                        RFIDInRangeIDText += VentilationAndOxygenTherapyManager.getOxygenMaskNameByType((OxygenTherapy)id);
                                    }
                                    break;
                                case 'I':
                                    if (alias.Length > 0)
                                    {
                                        RFIDInRangeIDText += alias;
                                    }
                                    else
                                    {
                                        RFIDInRangeIDText += IntubationManager.getTubeText((Intubation)id);
                                    }
                                    break;
                                // A non-numeric 'O' entry is parsed as a value event and described
                                // by getRFIDString. If parsing fails, that entry adds nothing but
                                // its separator.
                                case 'O':
                                    if (!isNumeric)
                                    {
                                        try
                                        {
                                            ValueEvent_VM vm = ValueEventFactory.Parse(tmpRangeStr.Substring(1));
                                            RFIDInRangeIDText += getRFIDString(vm, alias);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    else if (alias.Length > 0)
                                    {
                                        RFIDInRangeIDText += alias;
                                    }
                                    else
                                    {
                                        RFIDInRangeIDText += OtherDeviceManager.getDeviceText((OtherDevice)id);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            UpdateRFIDText();

            System.Threading.Thread.CurrentThread.CurrentUICulture = origCulture;
        }
        private void unknownRfidChanged(object sender, EventArgs args)
        {
            UpdateRfids(unidentifiedRfidsInRangeDoc.paramValue);
        }

        /// <summary>
        /// An empty debrief system type hides SimView and marks it Ok. Otherwise SimView is shown,
        /// and it is Ok only while the missing/lost count is 0. For example, a count of 1 marks it
        /// Broken and reports the loss.
        /// </summary>
        private void UseDebriefingSystemChanged(object sender, EventArgs arg)
        {
            if (useDebriefingSystem.paramValue.Length > 0)
            {
                SetShowSimView(true, debriefingSystem_MissingOrLost.paramValue == 0);
            }
            else
            {
                SetShowSimView(false, true);
            }
        }
        /// <summary>
        /// Attention is cleared only when no shown link is Broken. A hidden Broken link or a link
        /// still in Unknown does not keep it raised.
        /// </summary>
        private void CheckIfCanClearNA_ConnectionStatus()
        {
            if (connectionStatus_ViewModel.ShowCTG && connectionStatus_ViewModel.ConnSimEngineCtg == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                return;
            if (connectionStatus_ViewModel.ShowLinkBox && connectionStatus_ViewModel.ConnSimEngineLinkBox == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                return;
            if (connectionStatus_ViewModel.ShowManikin && connectionStatus_ViewModel.ConnLinkBoxManikin == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                return;
            if (connectionStatus_ViewModel.ShowPM && connectionStatus_ViewModel.ConnSimEnginePm == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                return;
            if (connectionStatus_ViewModel.ShowSDK && connectionStatus_ViewModel.ConnSimEngineSdk == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                return;
            if (connectionStatus_ViewModel.ShowSimView && connectionStatus_ViewModel.ConnSimEngineSimView == ConnectionStatus_ViewModel.ConnectionStatuses.Broken)
                return;

            connectionStatus_ViewModel.clearNeedAttention();
        }
        /// <summary>
        /// Runs only on the master client. When the update version parses as higher than the
        /// current one, a dialog is shown once per instance. Pressing OK writes "update:start" back
        /// to the update parameter. Any "update:" value after that drives the progress display.
        /// </summary>
        private void ShockLinkVersionChanged(object o, EventArgs args)
        {
            //Check if we should show warning about shocklink firmware update available. This only needs to be shown by master
            try
            {
                if (SessionManager.get().isMasterClient())
                {
                    if (!string.IsNullOrEmpty(shockLinkUpdateVersion.paramValue) && !string.IsNullOrEmpty(shockLinkVersion.paramValue))
                    {
                        // The Version constructor throws on a malformed current version. That
                        // exception is caught by the outer catch and reported, so that call skips
                        // the progress check as well.
                        Version curVersion = new Version(shockLinkVersion.paramValue);
                        Version updateVersion = null;
                        if (Version.TryParse(shockLinkUpdateVersion.paramValue, out updateVersion))
                        {
                            if (updateVersion > curVersion && !shockLinkUpdateWarningShown)
                            {
                                InformationDialog info = new InformationDialog(Resources.Warning_ShockLinkUpdateFoundTitle,
                                                                               Resources.Warning_ShockLinkUpdateFound,
                                                                               null,
                                                                               System.Windows.Forms.MessageBoxButtons.OK);
                                //Change size if text cannot fit
                                info.Width = 400;
                                info.Height = 200;
                                // The modal dialog runs on a separate task, so the listener thread
                                // returns at once. The flag below is set before the user answers,
                                // which stops a second dialog from opening.
                                var t = new Task(() =>
                                {
                                    try
                                    {
                                        if (info.ShowDialog() == DialogResult.OK)
                                        {
                                            shockLinkUpdateVersion.paramValue = "update:start";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ClientWarningManager.get().reportException(ex);
                                    }
                                });
                                t.Start();
                                shockLinkUpdateWarningShown = true;
                            }
                        }
                    }
                    // "update:40" shows progress step 40, and "update:success" shows the success
                    // message. Other suffixes, such as the "start" value written above, show
                    // nothing.
                    if (!string.IsNullOrEmpty(shockLinkUpdateVersion.paramValue) && shockLinkUpdateVersion.paramValue.StartsWith("update:"))
                    {
                        string step = shockLinkUpdateVersion.paramValue.Substring("update:".Length);
                        int actualStep = 0;
                        //We should show update box
                        if (Int32.TryParse(step, out actualStep))
                        {
                            ProgressStatus_VM.ShowProgress("shocklinkUpdate", Resources.Message_UpdatingLinkboxShocklink, actualStep, 2000);
                        }
                        else if (step == "success")
                        {
                            ProgressStatus_VM.ShowProgress("shocklinkUpdate", Resources.Message_UpdatingLinkboxShocklinkSuccess, actualStep, 5000);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }

        /// <summary>
        /// Returns an empty string both when the optional serial parameter was never created and
        /// when its value is empty.
        /// </summary>
        public string GetLinkboxSerial()
        {
            if (linkboxSerial == null || string.IsNullOrEmpty(linkboxSerial.paramValue))
            {
                return "";
            }
            return linkboxSerial.paramValue;
        }


        public string GetSimulatorSerial()
        {
            if (simulatorSerial == null || string.IsNullOrEmpty(simulatorSerial.paramValue))
            {
                return "";
            }
            return simulatorSerial.paramValue;
        }
        /// <summary>
        /// Null or empty text is ignored, so a stored serial cannot be cleared through this method.
        /// Other text is written to the mirrored server parameter.
        /// </summary>
        public void SetSimulatorSerial(string text)
        {
            if (simulatorSerial != null && !string.IsNullOrEmpty(text))
            {
                simulatorSerial.paramValue = text;
            }
        }


        /// <summary>
        /// Returns an empty string before SetupParameters has created the parameter, or when its
        /// value is null.
        /// </summary>
        public string GetSimulatorMAC()
        {
            return macAddressDOC?.paramValue ?? string.Empty;
        }
    }
}
