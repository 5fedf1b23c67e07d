/*
 * Turns manikin status values mirrored from the simulator server, and warnings raised by the
 * NetData client, into WPF warning windows, and pauses the simulation for the faults that need it.
 * One WarningManager is constructed first, and SetupParameters must then run to create the mirror
 * parameters, hook their change listeners and evaluate most of them once. Each handler goes
 * through ShouldShowWarningWindow, which reserves an alert ID in showingNowAlertDict and honours
 * the persisted do-not-show-again list. It then calls ShowWarningWindow, which moves to the UI
 * dispatcher when needed. When a window reports it has closed, windowShowCloseHandler releases the
 * ID. State alerts arrive as a brace-delimited string, are tracked in activeStateAlertsDict, and
 * StateAlertsUpdated is raised after that set is touched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using NetClientLib;
using NetDataLib;
using FensaRel.CirculationAndFluidsStandardMode.Bleeding;
using FensaRel.Manikin_PC_Status;
using FensaRel.Obstetrics;
using FensaRel.Warnings;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using ObsaVex;
using NetParamLibCS;
using ElteNoPublic.Tools;
using SimulatorService;
using Application = System.Windows.Application;
using Log = ElteNoPublic.Tools.Log;

namespace FensaRel
{
    /// <summary>
    /// Single instance, enforced by the constructor, that opens the warning windows requested by
    /// the handlers below. Its state is the two alert dictionaries plus a few latches for battery
    /// temperature, blood loss and compressor leakage.
    /// </summary>
    public class WarningManager
    {
        /// <summary>
        /// Thrown by the constructor when Instance is already set, because the manager registers
        /// itself as the shared Instance.
        /// </summary>
        public class AlreadyInstantiatedException : Exception
        {
            public AlreadyInstantiatedException(string msg) : base(msg)
            {
            }
        }

        /// <summary>
        /// Quit is published through Messenger by the exit buttons on the hardware-fault and
        /// missing-system windows.
        /// </summary>
        public enum StopQuitState
        {
            Stop,
            Quit
        }

        /// <summary>
        /// Parameter list that almost every mirror parameter below is created in. It is resolved
        /// once, when the type is initialised.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");
        /// <summary>
        /// Set by the constructor and never cleared in this class, so a second construction in the
        /// same process throws AlreadyInstantiatedException.
        /// </summary>
        public static WarningManager Instance { get; private set; }
        /// <summary>
        /// Latched by OnCompressorLeakageAlarm and consumed by
        /// ShowCompressorLeakageAlarmIfTriggered. The leakage window therefore opens only when some
        /// caller asks for it, not when the alarm parameter changes.
        /// </summary>
        private bool CompressorAlarmTriggered { get; set; }

        /// <summary>
        /// Maps NetData warning titles (exact match) or message prefixes (trimmed,
        /// case-insensitive) to the state ID used for the window. All four entries resolve to
        /// NETDATA_ERROR_PARAMETER_NOT_FOUND, so they share one window and one do-not-show-again
        /// entry.
        /// </summary>
        private readonly Dictionary<string, string> netDataWarningToStateErrorMap = new Dictionary<string, string>
        {
            {"ParameterMaker::createMirrorParameter() - A mirror parameter could not be created:", NETDATA_ERROR_PARAMETER_NOT_FOUND},
            {"Parameter doc not found", NETDATA_ERROR_PARAMETER_NOT_FOUND},
            {"ParameterMaker::createMirrorParameter() - A mirror parameter was returned as null pointer:", NETDATA_ERROR_PARAMETER_NOT_FOUND},
            {"ParameterMaker::createMirrorParameter() (ParameterMaker::createMirrorParameter for parameter", NETDATA_ERROR_PARAMETER_NOT_FOUND}
        };
        /// <summary>
        /// Substrings that mark a NetData warning as ignored. They are matched with a
        /// case-sensitive Contains on the message, so any message that mentions one of these names
        /// counts.
        /// </summary>
        private readonly List<string> supressedWarnings = new List<string> { "riAppVersion", "riAppProtocolVersion", "isVirtualManikin"};

        /// <summary>
        /// Last outlet state seen, so BatteryStrengthChangedFromServer reacts only to transitions.
        /// While it is true, the battery low and empty warnings are withheld.
        /// </summary>
        private bool isConnectedToPowerOutlet;

        private const string RowSep = ";";

        #region Icons

        /// <summary>
        /// WPF pack-style resource paths ("/Assembly;component/path") for the icons shown in the
        /// warning windows.
        /// </summary>
        private const string ICON_PLUS = "/FensaRel;component/Resources/Plus.png";
        private const string ICON_LIGHTNING = "/FensaRel;component/Resources/battery_lightning.png";
        private const string ICON_NEAR_EMPTY_BLOODTANK = "/FensaRel;component/Controls/Resources/BloodTank_15.png";
        private const string ICON_EMPTY_BLOODTANK = "/FensaRel;component/Controls/Resources/BloodTank_0.png";

        #endregion

        #region Parameters

        /// <summary>
        /// A true value clears the battery-temperature latch and the blood pop-up flag for the new
        /// session.
        /// </summary>
        private ParameterDocEventBool sessionStart;
        /// <summary>
        /// Read as the current pause state and triggered by Pause(). It stays null until
        /// SetupParameters has run, which Pause checks.
        /// </summary>
        private ParameterDocEventBool pauseEvent;
        /// <summary>
        /// Passed to every WarningWindow. A call with shown false releases the alert ID, stores a
        /// do-not-show-again choice if one was made, and asks overlaySetter to drop the overlay.
        /// </summary>
        private readonly Action<string, bool, bool> windowShowCloseHandler;

        #region batteryTemp

        private ParameterDocValue<int> batteryTemperature;
        /// <summary>
        /// Once the temperature warning has fired, it cannot fire again until a reading at or below
        /// this value clears the latch.
        /// </summary>
        private const int BATTERY_TEMPERATURE_HYSTERESIS_LEVEL = 55;
        /// <summary>
        /// A reading at or above this opens the temperature warning, provided the latch is clear.
        /// </summary>
        private const int BATTERY_TEMPERATURE_TOO_HIGH_LEVEL = 60;
        /// <summary>
        /// When the manikin is plugged in while the battery reading is at or above this, an info
        /// window says charging is delayed.
        /// </summary>
        private const int BATTERY_CHARGING_TEMPERATURE_TOO_HIGH_LEVEL = 40;
        /// <summary>
        /// Exact batteryAlarm value that is routed to the over-temperature window instead of the
        /// generic battery alarm window.
        /// </summary>
        private const int OVER_TEMP_ALARM = 4096;
        /// <summary>
        /// Latch shared by BatteryTemperatureChanged and the over-temperature branch of
        /// BatteryAlarmChangedFromServer, so only one of them opens the window per episode. It is
        /// cleared by the hysteresis check or by a session start.
        /// </summary>
        private bool batteryTemperatureHighTriggered;
        /// <summary>
        /// Only ever set to true in this class, so the charging-delayed window appears at most once
        /// per manager instance.
        /// </summary>
        private bool haveShownBatteryChargingDelayedWarning;

        #endregion

        #region remainingBatteryMinutesDoc
        /// <summary>
        /// Remaining battery minutes, or 65535 while on mains power.
        /// </summary>
        private ParameterDocValue<int> remainingBatteryMinutesDoc;
        private ParameterDocValue<bool> batteryLowDoc;
        private ParameterDocValue<bool> batteryEmptyDoc;
        private ParameterDocValue<bool> shocklinkTempAlarm;
        private ParameterDocValue<bool> shocklinkBatteryLowAlarm;
        private ParameterDocValue<int> batteryAlarm;
        /// <summary>
        /// Comes from BirthingConstants' parameter list rather than ParameterListName. A value of 0
        /// makes ShowWarningWindow use the modal, overlay-free path.
        /// </summary>
        private ParameterDocValue<int> clientConfigPerformedDoc;

        #endregion

        #region Compression leakage alarm - Infant advanced
        /// <summary>
        /// A true value only latches CompressorAlarmTriggered. The window is opened later on
        /// request.
        /// </summary>
        private ParameterDocValue<bool> compressorLeakageAlarm;

        #endregion

        #region Blood Pop Up
        /// <summary>
        /// Accumulated blood loss, in ml, at which the low-tank pop-up fires. It is 85 % of the
        /// tank start volume, or int.MaxValue while the start volume is 0 or not yet known.
        /// </summary>
        private int BloodLossWarningLevel;
        private ParameterDocValue<int> accBloodLossDoc;
        /// <summary>
        /// Together with the two port flags and the uterus bleeding rate, this decides whether an
        /// empty tank warrants a warning. All four parameters share one listener.
        /// </summary>
        private ParameterDocEventBool emptyBloodTank;
        private ParameterDocValue<bool> lowerBloodPort;
        private ParameterDocValue<bool> upperBloodPort;
        private ParameterDocValue<int> uterusBleedingMlPerMin;
        private ParameterDocValue<int> bloodTankStartVolumeMl;
        /// <summary>
        /// Set once the low-level pop-up has been shown, so it fires once. It is cleared on session
        /// start, on the tank volume reset event, or when the user confirms the blood tank dialog.
        /// </summary>
        private bool isBloodPopUPShown;
        #endregion
        #region manikin temp
        /// <summary>
        /// -1 means not overheated. Any other value opens the overheated window.
        /// </summary>
        private ParameterDocValue<int> manikinTempHigh;
        #endregion

        #region Event alert problems

        /// <summary>
        /// Event alert codes in the same brace format as state alerts. Each of these pauses the
        /// session and opens a dedicated window from EventAlertChanged.
        /// </summary>
        public const string EVENT_PROBLEM_STALLING_LINEAR_DELIVERY_MOTOR = "{priority:2,function:2,errorCode:50}";
        public const string EVENT_PROBLEM_STALLING_ROTATIONAL_DELIVERY_MOTOR = "{priority:2,function:2,errorCode:100}";
        public const string EVENT_PROBLEM_STALLING_BLOOD_PUMP = "{priority:2,function:3,errorCode:3}";
        public const string EVENT_PROBLEM_BLOOD_PUMP_NO_FLUID_AT_INLET = "{priority:2,function:3,errorCode:2}";

        #endregion

        #region Event and state alert constants
        /// <summary>
        /// Delimiters StateAlertsChanged uses to cut individual alerts out of the StateAlerts
        /// string.
        /// </summary>
        private const string ERROR_PREFIX = "{";
        private const string ERROR_SUFFIX = "}";
        /// <summary>
        /// Prefix parsed by the default case of HandleStateAlert: the single character after it is
        /// read as the priority digit.
        /// </summary>
        private const string ERROR_PRIORITY = "{priority:";

        /// <summary>
        /// Brace-format state codes listed here have their own cases in HandleStateAlert. Other
        /// brace codes fall to the priority-based default.
        /// </summary>
        public const string STATE_PROBLEM_STOPPING_HW_FAULT = "{priority:0,function:1,errorCode:0}";
        public const string STATE_PROBLEM_BLOOD_PUMP_LEAK_DETECTED = "{priority:0,function:3,errorCode:4}";
        public const string STATE_PROBLEM_PELVIS_FLUID_LEAK_DETECTED = "{priority:0,function:1,errorCode:1}";

        /// <summary>
        /// Built from ERROR_PRIORITY, so these equal the literal form, for example
        /// "{priority:1,function:2,errorCode:51}".
        /// </summary>
        public const string STATE_PROBLEM_DELIVERY_LINEAR_MOTOR_OVERHEATED = ERROR_PRIORITY + "1,function:2,errorCode:51}";
        public const string STATE_PROBLEM_DELIVERY_LINEAR_HW_FAULT = ERROR_PRIORITY + "1,function:2,errorCode:52}";
        public const string STATE_PROBLEM_DELIVERY_PUCK_HW_FAULT = ERROR_PRIORITY + "1,function:2,errorCode:102}";
        public const string STATE_PROBLEM_DELIVERY_ROTATIONAL_MOTOR_OVERHEATED = ERROR_PRIORITY + "1,function:2,errorCode:101}";
        /// <summary>
        /// Plain IDs without braces are never produced by the StateAlerts parser, which extracts
        /// only brace-delimited text. They reach HandleStateAlert through UpdateStateAlert or
        /// through EventAlert's default case.
        /// </summary>
        public const string STATE_PROBLEM_DELIVERY_SYSTEM_MISSING = "DELIVERY_SYSTEM_MISSING";
        public const string STATE_PROBLEM_DELIVERY_PUCK_MISSING = "DELIVERY_PUCK_MISSING";
        public const string STATE_PROBLEM_DELIVERY_PUCK_CEPHALIC_IS_WRONG_TYPE = "DELIVERY_PUCK_CEPHALIC_WRONG";
        public const string STATE_PROBLEM_DELIVERY_PUCK_BREECH_IS_WRONG_TYPE = "DELIVERY_PUCK_BREECH_WRONG";
        public const string STATE_PROBLEM_SHOCKLINK_LOW_BATTERY = "SHOCKLINK_LOW_BATTERY";
        public const string STATE_PROBLEM_BLOOD_TANK_LEVEL_LOW = "BLOOD_TANK_LEVEL_LOW";
        public const string STATE_PROBLEM_SHOCKLINK_TEMP_TOO_HIGH = "SHOCKLINK_TEMP_TOO_HIGH";
        public const string STATE_PROBLEM_MANIKIN_BATTERIES_TEMP_TOO_HIGH = "MANIKIN_TEMP_TOO_HIGH";
        public const string STATE_PROBLEM_MANIKIN_BATTERIES_CHARGING_DELAYED = "MANIKIN_CHARGING_DELAYED";
        public const string STATE_PROBLEM_MANIKIN_BATTERIES_ALARM = "MANIKIN_BATTERIES_ALARM";
        public const string STATE_PROBLEM_MANIKIN_BATTERIES_LOW = "MANIKIN_BATTERIES_LOW";
        public const string STATE_PROBLEM_MANIKIN_BATTERIES_EMPTY = "MANIKIN_BATTERIES_EMPTY";
        public const string STATE_PROBLEM_SIMULATOR_OVERHEATED = "SIMULATOR_OVERHEATED";
        public const string STATE_PROBLEM_COMPRESSOR_LEAKING = "COMPRESSOR_LEAKING";
        /// <summary>
        /// State ID shared by every NetData parameter-lookup failure. It is also the
        /// do-not-show-again key for that window.
        /// </summary>
        public const string NETDATA_ERROR_PARAMETER_NOT_FOUND = "NETDATA_PARAMETER_NOT_FOUND";
        #endregion

        /// <summary>
        /// Prepended to a state ID to ask HandleStateAlert for the informational variant of its
        /// window. The prefixed ID is gated and suppressed separately from the plain one.
        /// </summary>
        private const string INFO_FOR_PREFIX = "INFO_FOR_";

        /// <summary>
        /// Public delegate fields rather than events. Every call site in this class checks them for
        /// null before invoking.
        /// </summary>
        public delegate void EventAlertHandler(String eventAlertId);
        public delegate void StateAlertHandler();

        /// <summary>
        /// Raised with the alert ID after EventAlertChanged has handled an alert that passed the
        /// show gate.
        /// </summary>
        public EventAlertHandler EventAlertOccured;
        /// <summary>
        /// Raised after the active state alert set has been examined or changed. Listeners can
        /// query IsStateAlertActive.
        /// </summary>
        public StateAlertHandler StateAlertsUpdated;

        private ParameterDocValue<string> eventAlert;
        private ParameterDocValue<string> stateAlerts;

        /// <summary>
        /// Previous accumulated blood loss. Starting at Int32.MaxValue means the first evaluation
        /// only records a baseline and cannot open the pop-up.
        /// </summary>
        private int curAccBloodLoss = Int32.MaxValue;
        /// <summary>
        /// IDs whose window is open or reserved. ShouldShowWarningWindow adds them and
        /// windowShowCloseHandler removes them. The values are always true; only the keys matter.
        /// </summary>
        private readonly Dictionary<string, bool> showingNowAlertDict = new Dictionary<string, bool>();
        /// <summary>
        /// State alerts currently reported active, either parsed from the StateAlerts string or set
        /// through UpdateStateAlert.
        /// </summary>
        private readonly Dictionary<string, bool> activeStateAlertsDict = new Dictionary<string, bool>();
        /// <summary>
        /// Called with true to get the Window passed to a new WarningWindow with overlay, with
        /// false for an overlay-free window, and with false again when a window closes.
        /// </summary>
        private readonly Func<bool, Window> overlaySetter;
        #endregion

        #region Constructors and instantiation

        /// <summary>
        /// Registers itself as Instance before anything else and builds the close handler. No
        /// parameter is created here; SetupParameters does that and must be called before any
        /// server value is watched.
        /// </summary>
        public WarningManager(LleapEventHubHandlerService lleapEventHubHandlerService, Func<bool, Window> overlaySetter)
        {
            if (Instance != null)
            {
                throw new AlreadyInstantiatedException("WarningManager already created");
            }
            Instance = this;

            this.overlaySetter = overlaySetter;

            // Only the closed notification (shown false) does work. Failures there are logged so a
            // failing settings save or overlay call does not escape into the window's close path.
            windowShowCloseHandler = (string code, bool shown, bool doNotShowAgain) =>
            {
                if (!shown)
                {
                    try
                    {
                        // Removing the ID lets the same alert open a window again the next time it
                        // is reported.
                        showingNowAlertDict.Remove(code);
                        if (doNotShowAgain)
                        {
                            SaveDoNotShowAgain(code);
                        }
                        overlaySetter(false);
                    }
                    catch (Exception exc)
                    {
                        Log.Info($"Exception while closing warning: {exc}");
                    }
                }
            };
        }

        /// <summary>
        /// Guarded by sessionStart, so repeat calls return at once; UpdateStateAlert and
        /// ShowStateAlertInfo call it every time. Each parameter gets a listener, and most also get
        /// an immediate call so a value already set when the client connects still raises its
        /// warning.
        /// </summary>
        public void SetupParameters()
        {
            if (sessionStart != null)
            {
                return;
            }
            // Runs before bloodTankStartVolumeMl exists, so the level starts at int.MaxValue until
            // BloodLossChangedFromServer recomputes it.
            UpdateBloodLossWarningLevel();
            var pm = ParameterMaker.sGet();
            sessionStart = (ParameterDocEventBool)(pm.createServerMirrorParameter(ParameterListName, "Started Simulation", ParameterType.RtValueType));
            sessionStart.AddValueListener(sessionStarted);
            pauseEvent = (ParameterDocEventBool)(pm.createServerMirrorParameter(ParameterListName, "Pause Simulation", ParameterType.RtValueType));
            ParameterDocEvent resetBloodVolumeEvent = (ParameterDocEvent)(pm.createServerMirrorParameter(ParameterListName, "resetBloodVolume", ParameterType.RtValueType));
            resetBloodVolumeEvent.AddEventListener(bloodTankVolumeReset);
            clientConfigPerformedDoc = (ParameterDocValue<int>)(pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "ClientConfigPerformed", ParameterType.RtValueType));

            // Created and evaluated before the battery low and empty parameters, so
            // isConnectedToPowerOutlet is already correct when their initial checks run.
            remainingBatteryMinutesDoc = (ParameterDocValue<int>)(pm.createServerMirrorParameter(ParameterListName, "remainingBatteryMinutes", ParameterType.RtValueType));
            remainingBatteryMinutesDoc.AddValueListener(BatteryStrengthChangedFromServer);
            // Can run before batteryTemperature exists because
            // ManikinConnectedToPowerOutletChanged null-checks it. The unplugged branch cannot run
            // on this first call, because the flag starts false.
            BatteryStrengthChangedFromServer(this, null);

            batteryLowDoc = (ParameterDocValue<bool>)(pm.createServerMirrorParameter(ParameterListName, "LinkBoxBatteryLow", ParameterType.RtValueType));
            batteryLowDoc.AddValueListener(BatteryLowChangedFromServer);
            BatteryLowChangedFromServer(null, null);

            batteryEmptyDoc = (ParameterDocValue<bool>)(pm.createServerMirrorParameter(ParameterListName, "LinkBoxBatteryEmpty", ParameterType.RtValueType));
            batteryEmptyDoc.AddValueListener(BatteryEmptyChangedFromServer);
            BatteryEmptyChangedFromServer(null, null);

            batteryAlarm = (ParameterDocValue<int>)(pm.createServerMirrorParameter(ParameterListName, "batteryAlarm", ParameterType.RtValueType));
            batteryAlarm.AddValueListener(BatteryAlarmChangedFromServer);
            BatteryAlarmChangedFromServer(null, null);

            shocklinkTempAlarm = (ParameterDocValue<bool>)(pm.createServerMirrorParameter(ParameterListName, "shocklinkThermDisconnect", ParameterType.RtValueType));
            shocklinkTempAlarm.AddValueListener(shocklinkTempAlarmChangedFromServer);
            shocklinkTempAlarmChangedFromServer(null, null);

            shocklinkBatteryLowAlarm = (ParameterDocValue<bool>)(pm.createServerMirrorParameter(ParameterListName, "shocklinkLowBattery", ParameterType.RtValueType));
            shocklinkBatteryLowAlarm.AddValueListener(shocklinkBatteryLowAlarmChangedFromServer);
            shocklinkBatteryLowAlarmChangedFromServer(null, null);

            // This initial call may open the temperature window and set the latch. The latch then
            // also silences the over-temperature branch of the battery alarm.
            batteryTemperature = (ParameterDocValue<int>)(pm.createServerMirrorParameter(ParameterListName, "batteryTemperature", ParameterType.RtValueType));
            batteryTemperature.AddValueListener(BatteryTemperatureChanged);
            BatteryTemperatureChanged(null, null);

            compressorLeakageAlarm = (ParameterDocValue<bool>) (pm.createServerMirrorParameter(ParameterListName, "compressorLeakageAlarm", ParameterType.RtValueType));
            compressorLeakageAlarm.AddValueListener(OnCompressorLeakageAlarm);
            OnCompressorLeakageAlarm(null, null);

            isBloodPopUPShown = false;
            // The loss and the start volume share BloodLossChangedFromServer, so changing the tank
            // volume also recomputes the threshold.
            accBloodLossDoc = (ParameterDocValue<int>)(pm.createServerMirrorParameter(ParameterListName, "accumulatedBloodVolume", ParameterType.RtValueType));
            accBloodLossDoc.AddValueListener(BloodLossChangedFromServer);
            bloodTankStartVolumeMl = (ParameterDocValue<int>) (pm.createServerMirrorParameter(ParameterListName,
                "filledBloodVolume_ml", ParameterType.RtValueType));
            bloodTankStartVolumeMl.AddValueListener(BloodLossChangedFromServer);
            // Called after both parameters exist. It computes the level and records the current
            // loss as the baseline.
            BloodLossChangedFromServer(this, null);

            // The four bleeding-related parameters share one handler, and the explicit call after
            // them evaluates their combined state once.
            emptyBloodTank = (ParameterDocEventBool)(pm.createServerMirrorParameter(ParameterListName, "blood tank empty (bool)", ParameterType.RtValueType));
            emptyBloodTank.AddValueListener(BloodTankStatusChangedFromServer);
            lowerBloodPort = (ParameterDocValue<bool>)(pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.LowerPortEnabled", ParameterType.RtValueType));
            lowerBloodPort.AddValueListener(BloodTankStatusChangedFromServer);
            upperBloodPort = (ParameterDocValue<bool>)(pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.UpperPortEnabled", ParameterType.RtValueType));
            upperBloodPort.AddValueListener(BloodTankStatusChangedFromServer);
            uterusBleedingMlPerMin = (ParameterDocValue<int>)(pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.UterusBleedingRate_mlPerMinute", ParameterType.RtValueType));
            uterusBleedingMlPerMin.AddValueListener(BloodTankStatusChangedFromServer);
            BloodTankStatusChangedFromServer(null, null);

            manikinTempHigh = (ParameterDocValue<int>)(pm.createServerMirrorParameter(ParameterListName, "Manikin temp high", ParameterType.RtValueType));
            manikinTempHigh.AddValueListener(ManikinTempHighChanged);
            ManikinTempHighChanged(null, null);

            // EventAlert gets no initial evaluation, so only changes after setup open event
            // windows. StateAlerts is evaluated at once to pick up faults already present.
            eventAlert = (ParameterDocValue<string>)(pm.createServerMirrorParameter(ParameterListName, "EventAlert", ParameterType.RtValueType));
            eventAlert.AddValueListener(EventAlertChanged);
            stateAlerts = (ParameterDocValue<string>)(pm.createServerMirrorParameter(ParameterListName, "StateAlerts", ParameterType.RtValueType));
            stateAlerts.AddValueListener(StateAlertsChanged);
            StateAlertsChanged(null, null);

            // Subscribed last, after all mirror parameters exist.
            ClientWarningManager.get().WarningEvent += OnNetDataWarningEvent;
        }
        #endregion

        #region Event handlers

        #region Battery handling
        /// <summary>
        /// Example: 61 opens the window and sets the latch. 58 does nothing. 55 clears the latch
        /// but still returns, so only a later reading at or above 60 can open the window again.
        /// </summary>
        private void BatteryTemperatureChanged(object sender, EventArgs args)
        {
            #region Hysteresis
            if (batteryTemperatureHighTriggered)
            {
                if (batteryTemperature.paramValue <= BATTERY_TEMPERATURE_HYSTERESIS_LEVEL)
                {
                    batteryTemperatureHighTriggered = false;
                }
                return;
            }
            #endregion

            // Short-circuit evaluation means the reservation is taken only when the reading is at
            // least 60. If the window is already open or suppressed, the latch stays clear.
            if (batteryTemperature.paramValue < BATTERY_TEMPERATURE_TOO_HIGH_LEVEL || !ShouldShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_TEMP_TOO_HIGH)) return;

            batteryTemperatureHighTriggered = true;
            ShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_TEMP_TOO_HIGH, new WarningWindowViewModel(
                       WarningWindowViewModel.WarningSeverity.Warning,
                       Properties.Resources.WarningBatteryTitle,
                       Properties.Resources.WarningBatteryTempHighText,
                       new ButtonConfigurations(true),
                       ICON_LIGHTNING,
                       false));
        }

        /// <summary>
        /// Acts only on a change of outlet state, so repeated readings do not re-run the low and
        /// empty checks or the charging-delayed check.
        /// </summary>
        private void BatteryStrengthChangedFromServer(object sender, EventArgs args)
        {
            if (remainingBatteryMinutesDoc.paramValue == 65535)   //65535 indicates "Connected to a power outlet"
            {
                if (!isConnectedToPowerOutlet)
                {
                    isConnectedToPowerOutlet = true;
                    ManikinConnectedToPowerOutletChanged();
                }
            }
            else
            {
                if (isConnectedToPowerOutlet)
                {
                    isConnectedToPowerOutlet = false;
                    ManikinConnectedToPowerOutletChanged();
                }
            }
        }

        /// <summary>
        /// Also re-run by ManikinConnectedToPowerOutletChanged on unplugging, so a low flag that
        /// was set while on mains is reported at that point.
        /// </summary>
        private void BatteryLowChangedFromServer(object sender, EventArgs args)
        {
            //Only show warning if the manikin is not connected to a power outlet
            if (batteryLowDoc.paramValue && !isConnectedToPowerOutlet && ShouldShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_LOW))
            {

                ShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_LOW, new WarningWindowViewModel(
                       WarningWindowViewModel.WarningSeverity.Warning,
                       Properties.Resources.WarningBatteryLowTitle,
                       Properties.Resources.WarningBatteryLowText,
                       new ButtonConfigurations(true),
                       ICON_LIGHTNING,
                       false));
            }
        }

        /// <summary>
        /// Same pattern as the low-battery handler: withheld on mains power and re-checked on
        /// unplugging.
        /// </summary>
        private void BatteryEmptyChangedFromServer(object sender, EventArgs args)
        {
            //Only show warning if the manikin is not connected to a power outlet
            if (batteryEmptyDoc.paramValue && !isConnectedToPowerOutlet && ShouldShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_EMPTY))
            {
                ShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_EMPTY, new WarningWindowViewModel(
                       WarningWindowViewModel.WarningSeverity.Warning,
                       Properties.Resources.WarningBatteryEmptyTitle,
                       Properties.Resources.WarningBatteryEmptyText,
                       new ButtonConfigurations(true),
                       ICON_LIGHTNING,
                       false));
            }
        }

        /// <summary>
        /// 0 means no alarm. The value is compared as a whole: 4096 alone goes to the temperature
        /// window, and any other nonzero value, for example 4097, goes to the generic alarm window
        /// with the number formatted into its text.
        /// </summary>
        private void BatteryAlarmChangedFromServer(object sender, EventArgs args)
        {
            if (batteryAlarm.paramValue == 0) return;

            // this looks complicated because we need to handle multiple overlapping
            // alarms here in the manager instead of in SW
            if (batteryAlarm.paramValue == OVER_TEMP_ALARM)
            {
                // Uses the same ID and latch as BatteryTemperatureChanged, and is skipped while on
                // mains power.
                if (!isConnectedToPowerOutlet && !batteryTemperatureHighTriggered && ShouldShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_TEMP_TOO_HIGH))
                {
                    batteryTemperatureHighTriggered = true;

                    ShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_TEMP_TOO_HIGH, new WarningWindowViewModel(
                       WarningWindowViewModel.WarningSeverity.Warning,
                       Properties.Resources.WarningBatteryTitle,
                       Properties.Resources.WarningBatteryTempHighText,
                       new ButtonConfigurations(true),
                       ICON_LIGHTNING,
                       false));
                }
            }
            else if (ShouldShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_ALARM))
            {
                ShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_ALARM, new WarningWindowViewModel(
                       WarningWindowViewModel.WarningSeverity.Warning,
                       Properties.Resources.WarningBatteryErrorTitle,
                       String.Format(Properties.Resources.WarningBatteryErrorTextFormat, batteryAlarm.paramValue),
                       new ButtonConfigurations(true, true),
                       ICON_LIGHTNING,
                       false));
            }
        }

        /// <summary>
        /// Opens the shocklink temperature warning on a true value. A false value does nothing.
        /// </summary>
        private void shocklinkTempAlarmChangedFromServer(object sender, EventArgs args)
        {
            if (shocklinkTempAlarm.paramValue && ShouldShowWarningWindow(STATE_PROBLEM_SHOCKLINK_TEMP_TOO_HIGH))
            {

                ShowWarningWindow(STATE_PROBLEM_SHOCKLINK_TEMP_TOO_HIGH, new WarningWindowViewModel(
                       WarningWindowViewModel.WarningSeverity.Warning,
                       Properties.Resources.WarningShocklinkTitle,
                       Properties.Resources.WarningShocklinkHotText,
                       new ButtonConfigurations(true),
                       ICON_LIGHTNING,
                       false));
            }
        }

        /// <summary>
        /// Opens the shocklink low-battery warning on a true value, reusing the manikin low-battery
        /// title.
        /// </summary>
        private void shocklinkBatteryLowAlarmChangedFromServer(object sender, EventArgs args)
        {
            if (shocklinkBatteryLowAlarm.paramValue && ShouldShowWarningWindow(STATE_PROBLEM_SHOCKLINK_LOW_BATTERY))
            {
                ShowWarningWindow(STATE_PROBLEM_SHOCKLINK_LOW_BATTERY, new WarningWindowViewModel(
                       WarningWindowViewModel.WarningSeverity.Warning,
                       Properties.Resources.WarningBatteryLowTitle,
                       Properties.Resources.WarningShocklinkBatteryLowText,
                       new ButtonConfigurations(true),
                       ICON_LIGHTNING,
                       false));
            }
        }

        /// <summary>
        /// On plug-in, shows the charging-delayed info at most once, when the battery reads 40 or
        /// above. On unplugging, re-runs the empty and low checks that were withheld while plugged
        /// in.
        /// </summary>
        private void ManikinConnectedToPowerOutletChanged()
        {
            if (isConnectedToPowerOutlet)
            {
                if (batteryTemperature != null && batteryTemperature.paramValue >= BATTERY_CHARGING_TEMPERATURE_TOO_HIGH_LEVEL && !haveShownBatteryChargingDelayedWarning && ShouldShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_CHARGING_DELAYED))
                {
                    haveShownBatteryChargingDelayedWarning = true;
                    ShowWarningWindow(STATE_PROBLEM_MANIKIN_BATTERIES_CHARGING_DELAYED, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Info,
                        Properties.Resources.WarningChargingBatteriesDelayedTitle,
                        Properties.Resources.WarningChargingBatteriesDelayedText,
                        new ButtonConfigurations(true),
                        ICON_LIGHTNING,
                       false));
                }
            }
            else
            {
                BatteryEmptyChangedFromServer(null, null);
                BatteryLowChangedFromServer(null, null);
            }
        }

        #endregion

        #region Compression leakage because of delay in respond 
        /// <summary>
        /// Only latches; a false value does nothing, and this handler does not clear the latch. The
        /// timeout is the time in seconds since the last high respiratory rate, zeroed when a low
        /// rate came at or after it. Example: on an IAS manikin, last high 12 s ago and no later
        /// low gives 12 ≥ 10, which counts as a timeout and is not latched; a low 3 s ago gives 0,
        /// which is latched. Other manikin types, or no AirwayService, always latch.
        /// </summary>
        private void OnCompressorLeakageAlarm(object sender, EventArgs args)
        {
            if (compressorLeakageAlarm.paramValue)
            {
                var timeOutTriggered = false;
                var airwayService = SimulatorServiceFactory.Instance.GetService<AirwayService>();
                var timeoutSeconds = 0.0;
                if (airwayService != null)
                {
                    timeoutSeconds = (DateTime.Now - airwayService.LastHighRespRateTime).TotalSeconds;
                    if (airwayService.LastLowRespRateTime >= airwayService.LastHighRespRateTime)
                    {
                        timeoutSeconds = 0;
                    }
                }

                if (SessionManager.get().ManikinType != Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.IAS)
                {
                    timeOutTriggered = false;
                }
                else if (SimulatorServiceFactory.Instance.GetService<AirwayService>() == null)
                {
                    timeOutTriggered = false;
                }
                else if (timeoutSeconds >= 10)
                {
                    timeOutTriggered = true;
                }
                
                if (!timeOutTriggered)
                {
                    CompressorAlarmTriggered = true;
                }
            }
        }

        /// <summary>
        /// For this ID, HandleStateAlert uses ShowWarningWindowDialog, which blocks and skips the
        /// dispatcher hop. The latch is cleared once HandleStateAlert returns, which for a shown
        /// dialog is after it closes.
        /// </summary>
        public void ShowCompressorLeakageAlarmIfTriggered()
        {
            if (CompressorAlarmTriggered)
            {
                HandleStateAlert(STATE_PROBLEM_COMPRESSOR_LEAKING);
                CompressorAlarmTriggered = false;
            }
        }


        #endregion

        #region Blood Pop Up
        /// <summary>
        /// Only an upward crossing counts. Example: a start volume of 2000 ml gives a level of
        /// 1700, and a loss moving from 1650 to 1720 opens the pop-up. Lowering the start volume to
        /// 1500 while the loss is 1500 gives a level of 1275, but the previous 1500 is not below
        /// it, so no pop-up opens.
        /// </summary>
        private void BloodLossChangedFromServer(object sender, EventArgs args)
        {
            UpdateBloodLossWarningLevel();
            if ((accBloodLossDoc.paramValue >= BloodLossWarningLevel) && (curAccBloodLoss < BloodLossWarningLevel) && !isBloodPopUPShown)
            {
                ShowBloodTankWarning(false);
                isBloodPopUPShown = true;
            }
            // Stored on every call, so the next change is compared against this reading.
            curAccBloodLoss = accBloodLossDoc.paramValue;
        }

        /// <summary>
        /// Warns about an empty tank only while something draws blood: either port enabled, or a
        /// uterus rate above zero. Exceptions are logged and swallowed.
        /// </summary>
        private void BloodTankStatusChangedFromServer(object sender, EventArgs args)
        {
            try
            {
                if (emptyBloodTank.paramValue)
                {
                    if (lowerBloodPort.paramValue || upperBloodPort.paramValue || uterusBleedingMlPerMin.paramValue > 0)
                    {
                        ShowBloodTankWarning(true);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error in BloodTankStatusChangedFromServer");
            }
        }

        /// <summary>
        /// Low and empty share the STATE_PROBLEM_BLOOD_TANK_LEVEL_LOW ID. While one is open the
        /// other is not shown, and a do-not-show-again choice silences both.
        /// </summary>
        private void ShowBloodTankWarning(bool isEmpty)
        {
            if (ShouldShowWarningWindow(STATE_PROBLEM_BLOOD_TANK_LEVEL_LOW))
            {
                ShowWarningWindow(STATE_PROBLEM_BLOOD_TANK_LEVEL_LOW, new WarningWindowViewModel(
                       isEmpty ? WarningWindowViewModel.WarningSeverity.Error : WarningWindowViewModel.WarningSeverity.Warning,
                       isEmpty ? Properties.Resources.WarningBloodEmptyTitle : Properties.Resources.WarningBloodLowTitle,
                       isEmpty ? Properties.Resources.WarningBloodEmptyText : Properties.Resources.WarningBloodLowText,
                       new ButtonConfigurations(true, false, null, new ButtonConfiguration
                       {
                           ResourceImage = ICON_PLUS,
                           Title = Properties.Resources.WarningUpdateVolume,
                           Action = wnd =>
                           {
                               // Closes the warning before the modal blood tank dialog opens.
                               wnd.Close();
                               var bloodTankWindow = new BloodTankConfigurationWindow(LleapEventHubHandlerService.Instance());
                               //if dialog was canceled, blood pop up will be shown again when needed
                               if (bloodTankWindow.ShowDialog() == true)
                               {
                                   // A confirmed dialog clears isBloodPopUPShown, so the low-level
                                   // pop-up can fire on the next upward crossing.
                                   isBloodPopUPShown = false;
                               }
                               // Runs whether or not the dialog was confirmed.
                               Manikin_PC_StatusManager.Instance.BloodTankUpdated();
                           }
                       }),
                       isEmpty ? ICON_EMPTY_BLOODTANK : ICON_NEAR_EMPTY_BLOODTANK,
                       false));
            }
        }

        /// <summary>
        /// Example: 1234 ml × 0.85 = 1048.9, truncated to 1048. A null parameter or a volume of 0
        /// gives int.MaxValue, so the crossing test cannot pass.
        /// </summary>
        private void UpdateBloodLossWarningLevel()
        {
            if ((bloodTankStartVolumeMl?.paramValue ?? 0) == 0)
            {
                BloodLossWarningLevel = int.MaxValue;
                return;
            }
            BloodLossWarningLevel = (int)((bloodTankStartVolumeMl?.paramValue ?? 0) * 0.85);
        }

        #endregion

        #region Manikin temp
        /// <summary>
        /// The window uses Error severity and no icon.
        /// </summary>
        private void ManikinTempHighChanged(object sender, EventArgs args)
        {
            if (manikinTempHigh.paramValue != -1 && ShouldShowWarningWindow(STATE_PROBLEM_SIMULATOR_OVERHEATED))
            {
                ShowWarningWindow(STATE_PROBLEM_SIMULATOR_OVERHEATED, new WarningWindowViewModel(
                    WarningWindowViewModel.WarningSeverity.Error,
                       Properties.Resources.ManikinTempHighCaption,
                       Properties.Resources.ManikinTempHighMessage,
                       new ButtonConfigurations(true, true),
                       null,
                       false));
            }
        }
        #endregion

        #endregion

        #region Window handling

        /// <summary>
        /// Checking and reserving happen in one step. A true result records the ID, so the caller
        /// must open a window or remove the ID itself; otherwise later reports of that alert stay
        /// blocked until windowShowCloseHandler removes it. Every request is logged.
        /// </summary>
        private bool ShouldShowWarningWindow(string alertId)
        {
            Log.Error("WarningManager: " + alertId + " received");
            if (showingNowAlertDict.ContainsKey(alertId) || GetDoNotShowAgain(alertId))
            {
                return false;
            }

            showingNowAlertDict.Add(alertId, true);
            return true;
        }

        /// <summary>
        /// A thread without a dispatcher re-queues the call on the application dispatcher with
        /// hideOverlay true. If Application.Current is null, the call carries on on the current
        /// thread. A clientConfigPerformed value of 0, or hideOverlay, gives a modal window without
        /// overlay. Otherwise the window is shown modeless with overlay, including while
        /// clientConfigPerformedDoc is null, since null == 0 is false.
        /// </summary>
        private void ShowWarningWindow(string alertId, WarningWindowViewModel vm, bool hideOverlay = false)
        {
            Log.Error("WarningManager: " + alertId + " shown");

            // Dispatcher.FromThread returns null for a thread that never created a dispatcher,
            // which is how background callbacks are detected.
            var currentThreadDispatcher = System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread);
            if (currentThreadDispatcher == null || !currentThreadDispatcher.CheckAccess())
            {
                if (Application.Current != null)
                {
                    // BeginInvoke is asynchronous, so this returns before the window exists. The
                    // re-entered call then opens it modally without overlay.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { ShowWarningWindow(alertId, vm, true); }));
                    return;
                }
            }

            if (clientConfigPerformedDoc?.paramValue == 0 || hideOverlay)
            {
                ShowWarningWindowDialogWithoutOverlay(alertId, vm);
            }
            else
            {
                var windowToShow = CreateWarningWindow(alertId, vm);
                windowToShow.Show();
            }
        }

        /// <summary>
        /// Modal with overlay. Among the shown callers, only the compressor leakage alert uses it.
        /// </summary>
        private void ShowWarningWindowDialog(string alertId, WarningWindowViewModel vm)
        {
            CreateWarningWindow(alertId, vm).ShowDialog();
        }

        /// <summary>
        /// Modal, with overlaySetter called with false.
        /// </summary>
        private void ShowWarningWindowDialogWithoutOverlay(string alertId, WarningWindowViewModel vm)
        {
            CreateWarningWindow(alertId, vm, false).ShowDialog();
        }

        /// <summary>
        /// Virtual so a subclass can return another IWarningWindow. Both overloads pass the shared
        /// close handler, which ties window closing back to showingNowAlertDict.
        /// </summary>
        protected virtual IWarningWindow CreateWarningWindow(string alertId, WarningWindowViewModel vm)
        {
            return new WarningWindow(alertId, overlaySetter(true), windowShowCloseHandler, vm);
        }
        protected virtual IWarningWindow CreateWarningWindow(string alertId, WarningWindowViewModel vm, bool showOverlay)
        {
            return new WarningWindow(alertId, overlaySetter(showOverlay), windowShowCloseHandler, vm);
        }

        #endregion

        #region Event and state alert handling

        #region Event alerts - Delivery

        /// <summary>
        /// The ID is reserved first. Known event codes pause the session and get dedicated windows,
        /// and anything else is treated as a state alert. EventAlertOccured is raised after
        /// handling, but not when the gate refused the ID.
        /// </summary>
        private void EventAlertChanged(object sender, EventArgs args)
        {
            if (eventAlert != null && !String.IsNullOrEmpty(eventAlert.paramValue))
            {
                if (!ShouldShowWarningWindow(eventAlert.paramValue)) return;

                switch (eventAlert.paramValue)
                {
                    case EVENT_PROBLEM_STALLING_ROTATIONAL_DELIVERY_MOTOR:
                    case EVENT_PROBLEM_STALLING_LINEAR_DELIVERY_MOTOR:
                        Pause();
                        ShowWarningWindow(eventAlert.paramValue, new WarningWindowViewModel(
                            WarningWindowViewModel.WarningSeverity.Warning,
                            Properties.Resources.WarningADMMotorStalledTitle,
                            eventAlert.paramValue == EVENT_PROBLEM_STALLING_ROTATIONAL_DELIVERY_MOTOR
                                ? Properties.Resources.WarningADMRotationalMotorStalledText
                                : Properties.Resources.WarningADMLinearMotorStalledText,
                            new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                            null,
                            false));
                        break;
                    case EVENT_PROBLEM_STALLING_BLOOD_PUMP:
                        Pause();
                        ShowWarningWindow(eventAlert.paramValue, new WarningWindowViewModel(
                           WarningWindowViewModel.WarningSeverity.Warning,
                           Properties.Resources.WarningBloodPumpStalledTitle,
                           Properties.Resources.WarningBloodPumpStalledText,
                           new ButtonConfigurations(true, true, GetBleedingGuide()),
                           null,
                           false));
                        break;
                    case EVENT_PROBLEM_BLOOD_PUMP_NO_FLUID_AT_INLET:
                        Pause();
                        ShowWarningWindow(eventAlert.paramValue, new WarningWindowViewModel(
                           WarningWindowViewModel.WarningSeverity.Warning,
                           Properties.Resources.WarningBloodPumpDrawsAirTitle,
                           Properties.Resources.WarningBloodPumpDrawsAirText,
                           new ButtonConfigurations(true, true, GetBleedingGuide()),
                           null,
                           false));
                        break;
                    default:
                        // Releases the reservation just taken, because HandleStateAlert runs the
                        // same gate and would otherwise refuse this ID.
                        showingNowAlertDict.Remove(eventAlert.paramValue);
                        // Probably a state alert because we got a StateAlert param of the server
                        HandleStateAlert(eventAlert.paramValue);
                        // Raised even though activeStateAlertsDict is not touched on this path.
                        if (StateAlertsUpdated != null)
                        {
                            StateAlertsUpdated();
                        }
                        break;
                }

                if (EventAlertOccured != null)
                {
                    EventAlertOccured(eventAlert.paramValue);
                }
            }
        }

        #endregion

        #region StateAlerts

        /// <summary>
        /// Example: with {A,B} active and a new string "{A}{C}", C is new, A is kept and B is
        /// removed; C is then added and handled, and StateAlertsUpdated fires. An empty string
        /// contains no "{" and clears every active alert. Keys are dropped whenever they are absent
        /// from the string, whatever added them.
        /// </summary>
        private void StateAlertsChanged(object sender, EventArgs args)
        {
            if (stateAlerts != null)
            {
                bool stateChanged = false;
                List<string> addedAlerts = new List<string>();
                Dictionary<string, bool> currentAlerts = new Dictionary<string, bool>();
                int startIndex = stateAlerts.paramValue.IndexOf(ERROR_PREFIX);
                while (startIndex != -1)
                {
                    // Alert found
                    int endIndex = stateAlerts.paramValue.IndexOf(ERROR_SUFFIX, startIndex);
                    // Takes the text from "{" through the next "}", inclusive, for example
                    // "{priority:0,function:1,errorCode:0}".
                    string alert = stateAlerts.paramValue.Substring(startIndex, endIndex - startIndex + 1);
                    // See which alerts that was added
                    if (!activeStateAlertsDict.ContainsKey(alert))
                    {
                        addedAlerts.Add(alert);
                    }
                    else
                    {
                        currentAlerts.Add(alert, true);
                    }
                    // Searching from the closing brace finds the next "{" after it.
                    startIndex = stateAlerts.paramValue.IndexOf(ERROR_PREFIX, endIndex);
                }
                // Remove alerts that was removed
                List<string> removeKeyList = new List<string>(activeStateAlertsDict.Keys);
                foreach (string removeKey in removeKeyList)
                {
                    if (!currentAlerts.ContainsKey(removeKey))
                    {
                        activeStateAlertsDict.Remove(removeKey);
                        stateChanged = true;
                    }
                }
                foreach (string addedAlert in addedAlerts)
                {
                    // Recorded before HandleStateAlert, so IsStateAlertActive is already true when
                    // the window opens. The window itself still goes through the gate.
                    activeStateAlertsDict.Add(addedAlert, true);
                    HandleStateAlert(addedAlert);
                    stateChanged = true;
                }
                if (stateChanged && (StateAlertsUpdated != null))
                {
                    StateAlertsUpdated();
                }
            }
        }

        /// <summary>
        /// Passes the gate first. A plain ID usually pauses and shows the fault window. The
        /// INFO_FOR_ variant shows information text without pausing, except that the two leak
        /// alerts share one window for both variants.
        /// </summary>
        private void HandleStateAlert(string stateAlert)
        {
            if (!ShouldShowWarningWindow(stateAlert)) return;

            switch (stateAlert)
            {
                case STATE_PROBLEM_COMPRESSOR_LEAKING:
                    // The only alert opened through the blocking ShowWarningWindowDialog, so the
                    // caller waits until it is closed.
                    ShowWarningWindowDialog(STATE_PROBLEM_COMPRESSOR_LEAKING, new WarningWindowViewModel(
                    WarningWindowViewModel.WarningSeverity.Warning,
                    Properties.Resources.CompressorLeakageWarning_Title,
                    Properties.Resources.LeakageBodyText,
                    new ButtonConfigurations(true, true, null, null, true)));
                    break;
                case STATE_PROBLEM_DELIVERY_LINEAR_HW_FAULT:
                    Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Error,
                        Properties.Resources.WarningLinearHwFaultTitle,
                        Properties.Resources.WarningLinearHwFaultText,
                        new ButtonConfigurations(false, true, GetGenericGuide(),
                            new ButtonConfiguration { Style = ButtonConfiguration.ButtonStyle.Primary, Title = Properties.Resources.WarningExitApplication, Action = wnd =>
                            {
                                wnd.Close();
                                Messenger.Publish(StopQuitState.Quit);
                            }
                        }),
                        null,
                        false));
                    break;
                case STATE_PROBLEM_DELIVERY_PUCK_HW_FAULT:
                    Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Error,
                        Properties.Resources.WarningPuckHwFaultTitle,
                        Properties.Resources.WarningPuckHwFaultText,
                        new ButtonConfigurations(false, true, GetGenericGuide(),
                            new ButtonConfiguration { Style = ButtonConfiguration.ButtonStyle.Primary, Title = Properties.Resources.WarningExitApplication, Action = wnd =>
                            {
                                wnd.Close();
                                Messenger.Publish(StopQuitState.Quit);
                            }
                        }),
                        null,
                        false));
                    break;
                case STATE_PROBLEM_STOPPING_HW_FAULT:
                    Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                           WarningWindowViewModel.WarningSeverity.Error,
                           Properties.Resources.WarningHWFaultTitle,
                           Properties.Resources.WarningHWFaultText,
                           new ButtonConfigurations(false, true, GetGenericGuide(),
                                new ButtonConfiguration
                                {
                                    Style = ButtonConfiguration.ButtonStyle.Primary,
                                    Title = Properties.Resources.WarningExitApplication,
                                    Action = wnd =>
                                    {
                                        wnd.Close();
                                        Messenger.Publish(StopQuitState.Quit);
                                    }
                                }),
                           null,
                           false));
                    break;
                case STATE_PROBLEM_PELVIS_FLUID_LEAK_DETECTED:
                case INFO_FOR_PREFIX + STATE_PROBLEM_PELVIS_FLUID_LEAK_DETECTED:
                    // Both leak variants share this window; only the plain ID pauses.
                    if (stateAlert == STATE_PROBLEM_PELVIS_FLUID_LEAK_DETECTED)
                        Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                           WarningWindowViewModel.WarningSeverity.Error,
                           Properties.Resources.WarningFluidLeakTitle,
                           Properties.Resources.WarningFluidLeakText,
                           new ButtonConfigurations()));
                    break;
                case STATE_PROBLEM_BLOOD_PUMP_LEAK_DETECTED:
                case INFO_FOR_PREFIX + STATE_PROBLEM_BLOOD_PUMP_LEAK_DETECTED:
                    if (stateAlert == STATE_PROBLEM_BLOOD_PUMP_LEAK_DETECTED)
                        Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                           WarningWindowViewModel.WarningSeverity.Error,
                           Properties.Resources.WarningFluidLeakTitle,
                           Properties.Resources.WarningBloodPumpLeaksText,
                           new ButtonConfigurations()));
                    break;
                case STATE_PROBLEM_DELIVERY_LINEAR_MOTOR_OVERHEATED:
                case STATE_PROBLEM_DELIVERY_ROTATIONAL_MOTOR_OVERHEATED:
                    Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Warning,
                        Properties.Resources.WarningADMOverheatedTitle,
                        Properties.Resources.WarningADMOverheatedText,
                        new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                        null,
                        false));
                    break;
                case INFO_FOR_PREFIX + STATE_PROBLEM_DELIVERY_LINEAR_MOTOR_OVERHEATED:
                case INFO_FOR_PREFIX + STATE_PROBLEM_DELIVERY_ROTATIONAL_MOTOR_OVERHEATED:
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Warning,
                        Properties.Resources.WarningADMOverheatedTitle,
                        Properties.Resources.WarningADMOverheatedInfoText,
                        new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                        null,
                        false));
                    break;
                case STATE_PROBLEM_DELIVERY_SYSTEM_MISSING:
                    Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Error,
                        Properties.Resources.WarningADMMissingTitle,
                        pauseEvent.paramValue ? Properties.Resources.WarningADMMissingText : Properties.Resources.WarningADMMissingNoPauseText,
                        new ButtonConfigurations(true, true, null,
                            new ButtonConfiguration { Style = ButtonConfiguration.ButtonStyle.Primary, Title = Properties.Resources.WarningExitApplication, Action = wnd =>
                            {
                                wnd.Close();
                                Messenger.Publish(StopQuitState.Quit);
                            } }),
                        null,
                        false));
                    break;
                case INFO_FOR_PREFIX + STATE_PROBLEM_DELIVERY_SYSTEM_MISSING:
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Error,
                        Properties.Resources.WarningADMMissingTitle,
                        Properties.Resources.WarningADMMissingInfoText,
                        new ButtonConfigurations(true, true, null,
                            new ButtonConfiguration { Style = ButtonConfiguration.ButtonStyle.Primary, Title = Properties.Resources.WarningExitApplication, Action = wnd =>
                            {
                                wnd.Close();
                                Messenger.Publish(StopQuitState.Quit);
                            }
                        }),
                        null,
                        false));
                    break;
                case STATE_PROBLEM_DELIVERY_PUCK_MISSING:
                    Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Warning,
                        Properties.Resources.WarningADMMissingPuckTitle,
                        Properties.Resources.WarningADMMissingPuckText,
                        new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                        null,
                        false));
                    break;
                case INFO_FOR_PREFIX + STATE_PROBLEM_DELIVERY_PUCK_MISSING:
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Warning,
                        Properties.Resources.WarningADMMissingPuckTitle,
                        Properties.Resources.WarningADMMissingPuckInfoText,
                        new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                        null,
                        false));
                    break;
                case STATE_PROBLEM_DELIVERY_PUCK_CEPHALIC_IS_WRONG_TYPE:
                    Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Warning,
                        Properties.Resources.WarningADMPuckCephalicWrongTitle,
                        Properties.Resources.WarningADMWrongPuckText,
                        new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                        null,
                        false));
                    break;
                case INFO_FOR_PREFIX + STATE_PROBLEM_DELIVERY_PUCK_CEPHALIC_IS_WRONG_TYPE:
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Warning,
                        Properties.Resources.WarningADMPuckCephalicWrongTitle,
                        Properties.Resources.WarningADMPuckCephalicWrongInfoText,
                        new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                        null,
                        false));
                    break;
                case STATE_PROBLEM_DELIVERY_PUCK_BREECH_IS_WRONG_TYPE:
                    Pause();
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Warning,
                        Properties.Resources.WarningADMPuckBreechWrongTitle,
                        Properties.Resources.WarningADMWrongPuckText,
                        new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                        null,
                        false));
                    break;
                case INFO_FOR_PREFIX + STATE_PROBLEM_DELIVERY_PUCK_BREECH_IS_WRONG_TYPE:
                    ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Warning,
                        Properties.Resources.WarningADMPuckBreechWrongTitle,
                        Properties.Resources.WarningADMPuckBreechWrongInfoText,
                        new ButtonConfigurations(true, true, GetAutomaticDeliveryGuide()),
                        null,
                        false));
                    break;
                default:
                    // Example: "{priority:2,function:4,errorCode:7}" reads '2' and gives a warning
                    // with the raw code appended. "{priority:0,...}" gives an error window with an
                    // exit button. IDs without this prefix open nothing.
                    if (stateAlert.StartsWith(ERROR_PRIORITY))
                    {
                        // Reads exactly one character, so a two-digit priority such as 12 is read
                        // as 1.
                        int prio = Int32.Parse(stateAlert.Substring(ERROR_PRIORITY.Length, 1));
                        if (prio <= 1)
                        {
                            ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                                WarningWindowViewModel.WarningSeverity.Error,
                                Properties.Resources.WarningDefaultErrorTitle,
                                Properties.Resources.WarningDefaultErrorText + stateAlert,
                                new ButtonConfigurations(false, true, null,
                                    new ButtonConfiguration
                                    {
                                        Style = ButtonConfiguration.ButtonStyle.Primary,
                                        Title = Properties.Resources.WarningExitApplication,
                                        Action = wnd =>
                                        {
                                            wnd.Close();
                                            Messenger.Publish(StopQuitState.Quit);
                                        }
                                    }),
                                null,
                                false));
                        }
                        else
                        {
                            ShowWarningWindow(stateAlert, new WarningWindowViewModel(
                                WarningWindowViewModel.WarningSeverity.Warning,
                                Properties.Resources.WarningDefaultWarningTitle,
                                Properties.Resources.WarningDefaultWarningText + stateAlert,
                                new ButtonConfigurations(true, true),
                                null,
                                false));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reports only the tracked set, not whether a window is open.
        /// </summary>
        public bool IsStateAlertActive(string stateAlert)
        {
            return activeStateAlertsDict.ContainsKey(stateAlert);
        }

        /// <summary>
        /// Activation returns false, with no event, when the ID is already active or its window is
        /// open. Otherwise the window is requested, the ID is recorded, the event is raised and
        /// true is returned. Deactivation returns whether the ID was present, raises the event
        /// either way, and leaves any open window alone.
        /// </summary>
        public bool UpdateStateAlert(string stateAlert, bool active)
        {
            SetupParameters();

            var removed = true;
            if (active)
            {
                if (activeStateAlertsDict.ContainsKey(stateAlert) || showingNowAlertDict.ContainsKey(stateAlert))
                {
                    return false;
                }

                // HandleStateAlert may return before the window exists when ShowWarningWindow
                // re-queues to the UI dispatcher.
                HandleStateAlert(stateAlert);
                activeStateAlertsDict.Add(stateAlert, true);
            }
            else
            {
                removed = activeStateAlertsDict.Remove(stateAlert);
            }
            if (StateAlertsUpdated != null)
            {
                StateAlertsUpdated();
            }
            return removed;
        }

        /// <summary>
        /// Works only for an alert that is active and whose own window is not open. It requests the
        /// INFO_FOR_ variant, which HandleStateAlert gates under its own ID, so true means
        /// requested rather than shown.
        /// </summary>
        public bool ShowStateAlertInfo(string stateAlert)
        {
            SetupParameters();
            if (!activeStateAlertsDict.ContainsKey(stateAlert) || showingNowAlertDict.ContainsKey(stateAlert))
            {
                return false;
            }
            HandleStateAlert(INFO_FOR_PREFIX + stateAlert);
            return true;
        }

        #endregion
        #endregion

        #region Utility methods
        /// <summary>
        /// The setting is a semicolon-separated list of IDs matched exactly and case-sensitively.
        /// Null or empty means nothing is suppressed.
        /// </summary>
        public static bool GetDoNotShowAgain(String uniqueId)
        {
            string messagesNotToShow = Properties.FensaRelSettings.Default.MessagesNotToShowAgain;
            if (String.IsNullOrEmpty(messagesNotToShow))
            {
                return false;
            }

            return Array.IndexOf(messagesNotToShow.Split(';'), uniqueId) != -1;
        }

        /// <summary>
        /// Example: "A;B" plus C gives "A;B;C"; "A;B" plus A stays "A;B"; an empty setting plus C
        /// gives "C". The result is saved to settings at once.
        /// </summary>
        public static void SaveDoNotShowAgain(String uniqueId)
        {
            string messagesNotToShow = Properties.FensaRelSettings.Default.MessagesNotToShowAgain;
            string newMessagesNotToShow;
            if (String.IsNullOrEmpty(messagesNotToShow))
            {
                newMessagesNotToShow = uniqueId;
            }
            else
            {
                bool found = false;
                List<string> newArray = new List<string>();
                string[] messageIds = messagesNotToShow.Split(';');
                foreach (string messageId in messageIds)
                {
                    if (messageId.Equals(uniqueId))
                    {
                        newArray.Add(uniqueId);
                        found = true;
                    }
                    else
                    {
                        newArray.Add(messageId);
                    }
                }
                if (!found)
                {
                    newArray.Add(uniqueId);
                }

                newMessagesNotToShow = String.Join(";", newArray.ToArray());
            }
            Properties.FensaRelSettings.Default.MessagesNotToShowAgain = newMessagesNotToShow;
            Properties.FensaRelSettings.Default.Save();
        }

        /// <summary>
        /// GetDoNotShowAgain reads null as nothing suppressed. Windows already open are not
        /// affected.
        /// </summary>
        public void ClearAllDoNotShowAgain()
        {
            Properties.FensaRelSettings.Default.MessagesNotToShowAgain = null;
            Properties.FensaRelSettings.Default.Save();
        }

        /// <summary>
        /// Resets the temperature latch and the blood pop-up flag on a true value. The
        /// charging-delayed flag is left as it is.
        /// </summary>
        private void sessionStarted(object sender, PropertyChangedEventArgs args)
        {
            if (sessionStart.paramValue)
            {
                batteryTemperatureHighTriggered = false;
                isBloodPopUPShown = false;
            }
        }

        /// <summary>
        /// Triggers the pause only on the master client and only when not already paused. Before
        /// SetupParameters it does nothing.
        /// </summary>
        private void Pause()
        {
            if ((pauseEvent != null) && (!pauseEvent.paramValue) && (SessionManager.get().isMasterClient()))
            {
                pauseEvent.TriggerEvent(null, null);
            }
        }

        /// <summary>
        /// Re-arms the low-level blood pop-up after the tank volume reset event.
        /// </summary>
        private void bloodTankVolumeReset(object o, PropertyChangedEventArgs args)
        {
            isBloodPopUPShown = false;
        }

        #endregion

        #region NetData warning handling

        /// <summary>
        /// Tries the title against the keys exactly, then the trimmed message as a case-insensitive
        /// prefix. FirstOrDefault yields the default pair (null key) when nothing matches, which
        /// the Equals test detects. Returns null when neither step matches.
        /// </summary>
        private string GetNetDataWarningStateId(string title, string message)
        {
            if (netDataWarningToStateErrorMap.TryGetValue(title, out var state))
            {
                return state;
            }

            var res = netDataWarningToStateErrorMap.FirstOrDefault(kvp => message.Trim().StartsWith(kvp.Key, StringComparison.InvariantCultureIgnoreCase));
            if (!res.Equals(default(KeyValuePair<string, string>)))
            {
                return res.Value;
            }

            return null;
        }

        /// <summary>
        /// True when the warning maps to a state ID or contains a suppressed name.
        /// </summary>
        public bool IsNetDataWarningHandled(string title, string message)
        {
            return GetNetDataWarningStateId(title, message) != null || IsNetDataWarningIgnored(title, message);
        }

        public bool IsNetDataWarningIgnored(string title, string message)
        {
            return supressedWarnings.Any(item => message.Contains(item.Trim()));
        }

        /// <summary>
        /// Unmapped warnings are ignored here. Mapped ones go through the show gate, and parse or
        /// display errors are logged.
        /// </summary>
        private void OnNetDataWarningEvent(object sender, ClientWarningManager.WarningEventArgs e)
        {
            try
            {
                var stateId = GetNetDataWarningStateId(e.Title, e.Text);
                if (stateId == null)
                {
                    return;
                }

                if (!ShouldShowWarningWindow(stateId))
                {
                    return;
                }

                if (stateId == NETDATA_ERROR_PARAMETER_NOT_FOUND)
                {
                    string param = "";
                    try
                    {
                        // If the text has any single quote, the name is taken between the first
                        // and last quote, for example "...parameter 'HeartRate'" gives
                        // "HeartRate". Otherwise it is the text after whichever of the last ':' or
                        // last space comes later, for example "...created: HeartRate" gives
                        // "HeartRate"; with neither, the whole text. A lone quote gives a length
                        // of -1, which throws and leaves the name "", but the window still opens.
                        var colPos = e.Text.LastIndexOf(":");
                        var spacePos = e.Text.LastIndexOf(" ");
                        var quotePos = e.Text.LastIndexOf("'");
                        var pos = Math.Max(colPos, spacePos);
                        if (quotePos < 0)
                        {
                            param = e.Text.Substring(pos + 1);
                        }
                        else
                        {
                            var firstQuotePos = e.Text.IndexOf("'");
                            param = e.Text.Substring(firstQuotePos + 1, quotePos - firstQuotePos - 1);
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Info($"Error parsing warning text: {exc}");
                    }

                    ShowWarningWindow(stateId, new WarningWindowViewModel(
                        WarningWindowViewModel.WarningSeverity.Error,
                        Properties.Resources.ErrorUnknownParameterTitle,
                        String.Format(Properties.Resources.ErrorUnknownParameterTextFormat, param),
                        new ButtonConfigurations(true, false, null, null, true)));
                }
            }
            catch (Exception exc)
            {
                Log.Info($"Error showing NetData error: {exc}");
            }
        }

        /// <summary>
        /// Returns the delivery guide URL only for the listed manikin type and null otherwise. The
        /// value is passed as the third ButtonConfigurations argument; the two helpers below follow
        /// the same rule.
        /// </summary>
        private static string GetAutomaticDeliveryGuide()
        {
            if (SessionManager.get().ManikinType == Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.NetSim_MamaNatalie_Ultra)
            {
                return Properties.Resources.MAMA_DELIVERY_USER_GUIDE_URL;
            }
            return null;
        }

        private static string GetBleedingGuide()
        {
            if (SessionManager.get().ManikinType == Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.NetSim_MamaNatalie_Ultra)
            {
                return Properties.Resources.MAMA_BLEEDING_USER_GUIDE_URL;
            }
            return null;
        }

        private static string GetGenericGuide()
        {
            if (SessionManager.get().ManikinType == Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.NetSim_MamaNatalie_Ultra)
            {
                return Properties.Resources.MAMA_USER_GUIDE_URL;
            }
            return null;
        }

        #endregion
    }
}
