/*
 * Presents a set of monitor control buttons to a WPF view, forwarding clicks to a
 * MonitorButtonsService and turning the service's change events into property-change
 * notifications. Checked states, volumes and power state are read straight from the service on
 * each get, while sensor and layout visibility are stored locally and recomputed when the service
 * reports a new layout index or monitor layout. Capability flags from UpdateGUIFromCapabilities
 * and resources from SetTranslations feed into those computations, so they should be supplied
 * before the service replays its state. A DispatcherTimer counts down an alarm pause shown on the
 * pause button and is stopped and resumed with the session pause state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows.Threading;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SapsCommonResources;
using SimulatorService;
using SimulatorService.Events;

namespace FensaRel
{
    /// <summary>
    /// Properties come in two kinds: pass-throughs that read the service on every get and rely on
    /// service events to notify bindings, and settable visibility flags whose setters raise their
    /// own notification.
    /// </summary>
    public class MonitorButtonsViewModel : Base_VM
    {
        /// <summary>
        /// Delay before the first countdown tick after alarms are paused; that tick switches the
        /// timer to TIMER_DELAY_MS for every later tick.
        /// </summary>
        private const int INITIAL_TIMER_DELAY_MS = 1550;
        private const int TIMER_DELAY_MS = 1000;

        private readonly MonitorButtonsService _service;

        /// <summary>
        /// Created in both constructors before events are subscribed, so the alarm and session
        /// handlers never run against a null timer.
        /// </summary>
        private DispatcherTimer _alarmTimer;
        /// <summary>
        /// Seconds left in the alarm pause countdown; any value above zero means a countdown is in
        /// progress and lets a session resume restart the timer.
        /// </summary>
        private int _alarmPausedSeconds = 0;
        /// <summary>
        /// Set only in UpdateGUIFromCapabilities; gates the CTG checkbox visibility and the EFM
        /// toggle button.
        /// </summary>
        private bool _isCtgCapable = false;
        private bool _isCprFeedbackCapable = false;
        /// <summary>
        /// When true, the CPR feedback button stays hidden regardless of capability or monitor
        /// type.
        /// </summary>
        private bool _isConnectedToLinkBox = false;
        /// <summary>
        /// True while the timer still runs at the initial interval; the next tick clears it and
        /// switches to the regular interval.
        /// </summary>
        private bool _isFirstTimerTick = true;

        // Resources for translations
        private ResourceManager _propertiesResources;

        // Dynamic Properties Text
        private string _closePopupsText;
        private string _efmToggleText;
        private string _nibpText;
        private string _volumeText;

        // Tooltip text stored as backing fields
        private string _powerTooltip;
        private string _closePopupsTooltip;
        private string _efmToggleTooltip;
        private string _metronomeTooltip;
        private string _cprFeedbackTooltip;

        // Visibility properties
        private bool _isEcgVisible;
        private bool _isPadsVisible;
        private bool _isSpo2Visible;
        private bool _isAbpVisible;
        private bool _isPapVisible;
        private bool _isCo2Visible;
        private bool _isCvpVisible;
        private bool _isEcg2Visible;
        private bool _isTperiVisible;
        private bool _isTbloodVisible;
        private bool _isNbpVisible;
        /// <summary>
        /// The alarm controls start visible, while the sensor and mode-specific buttons above start
        /// hidden until OnLayoutIndexChanged or OnMonitorLayoutChanged sets them.
        /// </summary>
        private bool _isAlarmsLabelVisible = true;
        private bool _isSilenceAlarmsVisible = true;
        private bool _isPauseAlarmsVisible = true;
        private bool _isAlarmVolumeVisible = true;
        private bool _isDefibVolumeVisible;
        private bool _isEfmToggleVisible;
        private bool _isMetronomeVisible;
        private bool _isCprFeedbackVisible;

        /// <summary>
        /// Label with no countdown; UpdateAlarmPauseButtonText rebuilds it from the same translated
        /// word.
        /// </summary>
        private string _alarmPauseButtonText = Translator.gettextTranslate("Pause");

        /// <summary>
        /// Resolves the shared service from the factory; the overload below takes one directly, and
        /// both build the timer before subscribing to events.
        /// </summary>
        public MonitorButtonsViewModel()
        {
            _service = SimulatorServiceFactory.Instance.GetService<MonitorButtonsService>();
            InitializeTimer();
            SubscribeToServiceEvents();
        }

        public MonitorButtonsViewModel(MonitorButtonsService service)
        {
            _service = service;
            InitializeTimer();
            SubscribeToServiceEvents();
        }

        private void InitializeTimer()
        {
            // A new DispatcherTimer starts disabled; OnAlarmsOnChanged starts it and resets the
            // interval on every new pause.
            _alarmTimer = new DispatcherTimer();
            _alarmTimer.Interval = TimeSpan.FromMilliseconds(INITIAL_TIMER_DELAY_MS);
            _alarmTimer.Tick += AlarmPauseTimer_Tick;
        }

        /// <summary>
        /// Most handlers ignore the event value and only raise a notification, so the binding
        /// re-reads the current value from the service through the matching property.
        /// </summary>
        private void SubscribeToServiceEvents()
        {
            // Subscribe to service events for MVVM data binding
            _service.EcgCheckedChanged += (v) => NotifyPropertyChanged(nameof(IsEcgChecked));
            _service.PadsCheckedChanged += (v) => NotifyPropertyChanged(nameof(IsPadsChecked));
            _service.Spo2CheckedChanged += (v) => NotifyPropertyChanged(nameof(IsSpo2Checked));
            _service.AbpCheckedChanged += (v) => NotifyPropertyChanged(nameof(IsAbpChecked));
            _service.CvpCheckedChanged += (v) => NotifyPropertyChanged(nameof(IsCvpChecked));
            _service.PapCheckedChanged += (v) => NotifyPropertyChanged(nameof(IsPapChecked));
            _service.Co2CheckedChanged += (v) => NotifyPropertyChanged(nameof(IsCo2Checked));
            _service.Ecg2CheckedChanged += (v) => NotifyPropertyChanged(nameof(IsEcg2Checked));
            _service.TperiCheckedChanged += (v) => NotifyPropertyChanged(nameof(IsTperiChecked));
            _service.TbloodCheckedChanged += (v) => NotifyPropertyChanged(nameof(IsTbloodChecked));

            // CTG visibility depends on the service's CTG state as well as capability, so both
            // bindings are refreshed together.
            _service.CtgCheckedChanged += (v) =>
            {
                NotifyPropertyChanged(nameof(IsCtgChecked));
                NotifyPropertyChanged(nameof(IsCtgVisible));
            };

            _service.AlarmsOnChanged += OnAlarmsOnChanged;
            _service.AlarmVolumeChanged += (v) => NotifyPropertyChanged(nameof(AlarmVolume));
            _service.DefibVolumeChanged += (v) => NotifyPropertyChanged(nameof(DefibVolume));

            _service.MetronomeValueChanged += (v) => NotifyPropertyChanged(nameof(MetronomeButtonText));
            _service.CprFeedbackChanged += (v) => NotifyPropertyChanged(nameof(CprFeedbackButtonText));
            // Power state drives both the button label and IsPowerButtonVisible, hence both
            // notifications.
            _service.PowerOnChanged += (v) =>
            {
                NotifyPropertyChanged(nameof(PowerButtonText));
                NotifyPropertyChanged(nameof(IsPowerButtonVisible));
            };

            _service.LayoutIndexChanged += OnLayoutIndexChanged;
            _service.MonitorLayoutChanged += OnMonitorLayoutChanged;
            _service.SessionPausedChanged += OnSessionPausedChanged;
        }

        #region Boolean Properties - Checked states

        /// <summary>
        /// Gets whether the ECG checkbox is checked
        /// </summary>
        public bool IsEcgChecked => _service.IsEcgChecked;

        /// <summary>
        /// Gets whether the Pads checkbox is checked
        /// </summary>
        public bool IsPadsChecked => _service.IsPadsChecked;

        /// <summary>
        /// Gets whether the SpO2 checkbox is checked
        /// </summary>
        public bool IsSpo2Checked => _service.IsSpo2Checked;

        /// <summary>
        /// Gets whether the ABP checkbox is checked
        /// </summary>
        public bool IsAbpChecked => _service.IsAbpChecked;

        /// <summary>
        /// Gets whether the CVP checkbox is checked
        /// </summary>
        public bool IsCvpChecked => _service.IsCvpChecked;

        /// <summary>
        /// Gets whether the PAP checkbox is checked
        /// </summary>
        public bool IsPapChecked => _service.IsPapChecked;

        /// <summary>
        /// Gets whether the CO2 checkbox is checked
        /// </summary>
        public bool IsCo2Checked => _service.IsCo2Checked;

        /// <summary>
        /// Gets whether the CTG checkbox is checked
        /// </summary>
        public bool IsCtgChecked => _service.IsCtgChecked;

        /// <summary>
        /// Gets whether the ECG2 checkbox is checked
        /// </summary>
        public bool IsEcg2Checked => _service.IsEcg2Checked;

        /// <summary>
        /// Gets whether the TPERI checkbox is checked
        /// </summary>
        public bool IsTperiChecked => _service.IsTperiChecked;

        /// <summary>
        /// Gets whether the TBLOOD checkbox is checked
        /// </summary>
        public bool IsTbloodChecked => _service.IsTbloodChecked;

        #endregion

        #region Boolean Properties - Visibility

        public bool IsEcgVisible
        {
            get => _isEcgVisible;
            set { _isEcgVisible = value; NotifyPropertyChanged(nameof(IsEcgVisible)); }
        }

        public bool IsPadsVisible
        {
            get => _isPadsVisible;
            set { _isPadsVisible = value; NotifyPropertyChanged(nameof(IsPadsVisible)); }
        }

        public bool IsSpo2Visible
        {
            get => _isSpo2Visible;
            set { _isSpo2Visible = value; NotifyPropertyChanged(nameof(IsSpo2Visible)); }
        }

        public bool IsAbpVisible
        {
            get => _isAbpVisible;
            set { _isAbpVisible = value; NotifyPropertyChanged(nameof(IsAbpVisible)); }
        }

        public bool IsPapVisible
        {
            get => _isPapVisible;
            set { _isPapVisible = value; NotifyPropertyChanged(nameof(IsPapVisible)); }
        }

        public bool IsCo2Visible
        {
            get => _isCo2Visible;
            set { _isCo2Visible = value; NotifyPropertyChanged(nameof(IsCo2Visible)); }
        }

        public bool IsCvpVisible
        {
            get => _isCvpVisible;
            set { _isCvpVisible = value; NotifyPropertyChanged(nameof(IsCvpVisible)); }
        }

        /// <summary>
        /// Gets whether the CTG checkbox is visible.
        /// Visible only if the manikin is CTG capable AND CTG is turned on.
        /// </summary>
        public bool IsCtgVisible => _isCtgCapable && _service.IsCtgOn;

        public bool IsEcg2Visible
        {
            get => _isEcg2Visible;
            set { _isEcg2Visible = value; NotifyPropertyChanged(nameof(IsEcg2Visible)); }
        }

        public bool IsTperiVisible
        {
            get => _isTperiVisible;
            set { _isTperiVisible = value; NotifyPropertyChanged(nameof(IsTperiVisible)); }
        }

        public bool IsTbloodVisible
        {
            get => _isTbloodVisible;
            set { _isTbloodVisible = value; NotifyPropertyChanged(nameof(IsTbloodVisible)); }
        }

        public bool IsNbpVisible
        {
            get => _isNbpVisible;
            set { _isNbpVisible = value; NotifyPropertyChanged(nameof(IsNbpVisible)); }
        }

        public bool IsAlarmsLabelVisible
        {
            get => _isAlarmsLabelVisible;
            set { _isAlarmsLabelVisible = value; NotifyPropertyChanged(nameof(IsAlarmsLabelVisible)); }
        }

        public bool IsSilenceAlarmsVisible
        {
            get => _isSilenceAlarmsVisible;
            set { _isSilenceAlarmsVisible = value; NotifyPropertyChanged(nameof(IsSilenceAlarmsVisible)); }
        }

        public bool IsPauseAlarmsVisible
        {
            get => _isPauseAlarmsVisible;
            set { _isPauseAlarmsVisible = value; NotifyPropertyChanged(nameof(IsPauseAlarmsVisible)); }
        }

        public bool IsAlarmVolumeVisible
        {
            get => _isAlarmVolumeVisible;
            set { _isAlarmVolumeVisible = value; NotifyPropertyChanged(nameof(IsAlarmVolumeVisible)); }
        }

        public bool IsDefibVolumeVisible
        {
            get => _isDefibVolumeVisible;
            set { _isDefibVolumeVisible = value; NotifyPropertyChanged(nameof(IsDefibVolumeVisible)); }
        }

        /// <summary>
        /// Visible in layout index 5 or above, or whenever power is off; for example layout 2 with
        /// power on hides it and layout 2 with power off shows it. It has no setter, so
        /// PowerOnChanged, OnLayoutIndexChanged and UpdateGUIFromCapabilities raise its
        /// notification.
        /// </summary>
        public bool IsPowerButtonVisible => _service.LayoutIndex >= 5 || !_service.PowerOn;

        public bool IsEfmToggleVisible
        {
            get => _isEfmToggleVisible;
            set { _isEfmToggleVisible = value; NotifyPropertyChanged(nameof(IsEfmToggleVisible)); }
        }

        public bool IsMetronomeVisible
        {
            get => _isMetronomeVisible;
            set { _isMetronomeVisible = value; NotifyPropertyChanged(nameof(IsMetronomeVisible)); }
        }

        public bool IsCprFeedbackVisible
        {
            get => _isCprFeedbackVisible;
            set { _isCprFeedbackVisible = value; NotifyPropertyChanged(nameof(IsCprFeedbackVisible)); }
        }

        #endregion

        #region String Properties - Dynamic Text

        /// <summary>
        /// The label names the action a click will take: while power is on the key is PowerOff. The
        /// English text is used when no resources are set or the key is missing from them.
        /// </summary>
        public string PowerButtonText
        {
            get
            {
                string key = _service.PowerOn ? "PowerOff" : "PowerOn";
                return GetPropertiesString(key) ?? (_service.PowerOn ? "Power Off" : "Power On");
            }
        }

        public string MetronomeButtonText
        {
            get
            {
                // Returns an empty label when the service reports no metronome, whatever
                // MetronomeValue holds.
                if (!_service.HasMetronome) return "";

                // A MetronomeValue of 0 is treated as off, so the label offers to turn it on; any
                // other value offers to turn it off.
                string key = _service.MetronomeValue == 0 ? "Metronome_on" : "Metronome_off";
                return GetPropertiesString(key) ?? (_service.MetronomeValue == 0 ? "Metronome On" : "Metronome Off");
            }
        }

        public string CprFeedbackButtonText
        {
            get
            {
                // Same pattern as the power label: while feedback is shown the label offers to
                // turn it off.
                string key = _service.IsCprFeedbackShown ? "PMCPRFeedbackOff" : "PMCPRFeedbackOn";
                return GetPropertiesString(key) ?? (_service.IsCprFeedbackShown ? "CPR Feedback Off" : "CPR Feedback On");
            }
        }

        public string AlarmPauseButtonText
        {
            get => _alarmPauseButtonText;
            set { _alarmPauseButtonText = value; NotifyPropertyChanged(nameof(AlarmPauseButtonText)); }
        }

        /// <summary>
        /// Static and translated on each read, so it does not depend on SetTranslations.
        /// </summary>
        public static string SilenceButtonText => Translator.gettextTranslate("Silence");

        /// <summary>
        /// Each of these falls back to English when SetTranslations has not run or passed null for
        /// that text.
        /// </summary>
        public string ClosePopupsButtonText => _closePopupsText ?? "Close popups";

        public string EfmToggleButtonText => _efmToggleText ?? "Toggle EFM display";

        public string NibpButtonText => _nibpText ?? "NIBP";

        public static string AlarmsLabelText => Translator.gettextTranslate("Alarms");

        public string VolumeLabelText => _volumeText ?? "Volume";

        #endregion

        #region String Properties - Tooltip Text

        public string PowerTooltip => _powerTooltip ?? "Toggle Power on Defibrillator";

        public string ClosePopupsTooltip => _closePopupsTooltip ?? "Close all popups on PM";

        public string EfmToggleTooltip => _efmToggleTooltip ?? "Toggle EFM Display on Patient Monitor";

        public string MetronomeTooltip => _metronomeTooltip ?? "Toggle metronome on AED/Defib Monitor";

        public string CprFeedbackTooltip => _cprFeedbackTooltip ?? "Enable/disable CPR Feedback";

        #endregion

        #region Volume Properties

        /// <summary>
        /// Writes go through SetAlarmVolume; the binding updates when the service raises
        /// AlarmVolumeChanged, not from this setter.
        /// </summary>
        public int AlarmVolume
        {
            get => _service.AlarmVolume;
            set => _service.SetAlarmVolume(value);
        }

        public int DefibVolume
        {
            get => _service.DefibVolume;
            set => _service.SetDefibVolume(value);
        }

        #endregion

        #region Title Alteration

        /// <summary>
        /// Delegate for altering the window title from the View layer.
        /// </summary>
        public Action<string> AlterTitleDelegate { get; set; }

        #endregion

        #region Initialization and Setup

        /// <summary>
        /// Sets up the parameters when the UserControl is loaded.
        /// Only sets initial state - subsequent updates are handled by service events.
        /// </summary>
        public override void SetupParameters()
        {
            // Only initializes the service; capabilities and translations arrive through separate
            // calls.
            _service.Initialize();
        }

        /// <summary>
        /// Updates the GUI based on manikin capabilities.
        /// Called separately from SetupParameters because the ViewModel is shared between visualization and configuration modes.
        /// </summary>
        /// <param name="manikinType">The manikin type</param>
        /// <param name="isConnectedToLinkBox">TRUE if connected to LinkBox</param>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikinType, bool isConnectedToLinkBox)
        {
            // Both capability flags and the LinkBox flag are stored before
            // TriggerEventsWithInitialState, so any layout handlers it raises compute CPR feedback
            // and CTG-dependent state from this manikin rather than the previous one.
            _isCtgCapable = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.CTG, manikinType);
            _isCprFeedbackCapable = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.CPR_FEEDBACK, manikinType);
            _isConnectedToLinkBox = isConnectedToLinkBox;

            // The EFM toggle follows capability alone, whereas the CTG checkbox also needs CTG to
            // be on.
            IsEfmToggleVisible = _isCtgCapable;

            // Re-trigger events with current states
            _service.TriggerEventsWithInitialState();

            // IsCtgVisible and IsPowerButtonVisible are computed with no setter, so they are
            // refreshed explicitly after the capability change.
            NotifyPropertyChanged(nameof(IsCtgVisible));
            NotifyPropertyChanged(nameof(IsPowerButtonVisible));
        }

        /// <summary>
        /// Sets the translations from the UserControl resources
        /// </summary>
        public void SetTranslations(
            string closePopupsText,
            string efmToggleText,
            string nibpText,
            string volumeText,
            string powerTooltip,
            string closePopupsTooltip,
            string efmToggleTooltip,
            string metronomeTooltip,
            string cprFeedbackTooltip,
            ResourceManager propertiesResources)
        {
            // Null arguments are kept as null so the corresponding property shows its English
            // default.
            _closePopupsText = closePopupsText;
            _efmToggleText = efmToggleText;
            _nibpText = nibpText;
            _volumeText = volumeText;
            _powerTooltip = powerTooltip;
            _closePopupsTooltip = closePopupsTooltip;
            _efmToggleTooltip = efmToggleTooltip;
            _metronomeTooltip = metronomeTooltip;
            _cprFeedbackTooltip = cprFeedbackTooltip;
            _propertiesResources = propertiesResources;

            // Trigger property changes for bindings
            NotifyPropertyChanged(nameof(ClosePopupsButtonText));
            NotifyPropertyChanged(nameof(EfmToggleButtonText));
            NotifyPropertyChanged(nameof(NibpButtonText));
            NotifyPropertyChanged(nameof(VolumeLabelText));
            NotifyPropertyChanged(nameof(PowerTooltip));
            NotifyPropertyChanged(nameof(ClosePopupsTooltip));
            NotifyPropertyChanged(nameof(EfmToggleTooltip));
            NotifyPropertyChanged(nameof(MetronomeTooltip));
            NotifyPropertyChanged(nameof(CprFeedbackTooltip));

            // Also refresh dynamic text that depends on translations
            NotifyPropertyChanged(nameof(PowerButtonText));
            NotifyPropertyChanged(nameof(MetronomeButtonText));
            NotifyPropertyChanged(nameof(CprFeedbackButtonText));
        }

        #endregion

        #region Command Handlers (called by View code-behind)

        /// <summary>
        /// These handlers only forward to the service; any resulting state change comes back
        /// through the service events subscribed in the constructor.
        /// </summary>
        public void HandleSensorClick(string tag)
        {
            _service.HandleSensorButtonClick(tag);
        }

        public void HandleNbpClick()
        {
            _service.HandleNbpClick();
        }

        public void HandleTogglePower()
        {
            _service.TogglePower();
        }

        public void HandleToggleEfm()
        {
            _service.ToggleEfm();
        }

        public void HandleToggleMetronome()
        {
            _service.ToggleMetronome();
        }

        public void HandleToggleCprFeedback()
        {
            _service.ToggleCprFeedback();
        }

        public void HandleToggleAlarmPause()
        {
            _service.ToggleAlarmPause();
        }

        public void HandleToggleAlarmSilence()
        {
            _service.ToggleAlarmSilence();
        }

        public void HandleClosePmPopups()
        {
            _service.ClosePmPopups();
        }

        #endregion

        #region Event Handlers (update UI when service state changes)

        /// <summary>
        /// The argument is true when alarms are paused. A pause reloads the count from the full
        /// timeout, resets to the initial delay and starts the timer; ending it clears the count
        /// and stops the timer. Both paths refresh the button label.
        /// </summary>
        private void OnAlarmsOnChanged(bool paused)
        {
            if (paused)
            {
                _alarmPausedSeconds = _service.GetAlarmPauseTimeout();
                _isFirstTimerTick = true;
                _alarmTimer.Interval = TimeSpan.FromMilliseconds(INITIAL_TIMER_DELAY_MS);
                _alarmTimer.Start();
            }
            else
            {
                _alarmPausedSeconds = 0;
                _alarmTimer.Stop();
            }
            UpdateAlarmPauseButtonText();
        }

        /// <summary>
        /// Resuming keeps the current interval and first-tick flag, so a countdown stopped during
        /// its initial delay still switches to the regular interval on its next tick. Pausing stops
        /// a running timer but keeps the remaining count.
        /// </summary>
        private void OnSessionPausedChanged(bool paused)
        {
            // If session is unpaused, restart the timer if there's still time remaining
            if (!paused)
            {
                if (_alarmPausedSeconds > 0 && !_alarmTimer.IsEnabled)
                {
                    _alarmTimer.Start();
                }
                return;
            }

            // If session is paused while timer is running, stop the timer
            if (_alarmTimer.IsEnabled)
            {
                _alarmTimer.Stop();
            }
        }

        #endregion

        #region Timer and UI Update Methods

        private void AlarmPauseTimer_Tick(object sender, EventArgs e)
        {
            // Example with a timeout of 3: the first tick fires after 1550 ms, switches to 1000 ms
            // and shows "Pause 0:02"; the next two ticks show 0:01 and then plain "Pause"; the
            // tick after that finds zero and stops the timer.
            if (_alarmPausedSeconds > 0)
            {
                // Handle transition from initial delay to regular timer
                if (_isFirstTimerTick)
                {
                    // Stop then Start so the new interval takes effect for the following ticks.
                    _isFirstTimerTick = false;
                    _alarmTimer.Stop();
                    _alarmTimer.Interval = TimeSpan.FromMilliseconds(TIMER_DELAY_MS);
                    _alarmTimer.Start();
                }

                _alarmPausedSeconds--;
                UpdateAlarmPauseButtonText();
                return;
            }

            // Timer expired
            _alarmTimer.Stop();
            // Also covers a zero or negative timeout from the service: the first tick stops the
            // timer, clamps the count to zero and restores the plain label.
            _alarmPausedSeconds = 0;
            UpdateAlarmPauseButtonText();
        }

        private void UpdateAlarmPauseButtonText()
        {
            if (_alarmPausedSeconds > 0)
            {
                // Formats minutes and seconds without wrapping at an hour: 125 seconds gives
                // TotalMinutes 2.08 truncated to 2 and Seconds 5, so "Pause 2:05"; 3700 seconds
                // gives "Pause 61:40".
                TimeSpan time = new TimeSpan(0, 0, _alarmPausedSeconds);
                AlarmPauseButtonText = $"{Translator.gettextTranslate("Pause")} {(int)time.TotalMinutes}:{time.Seconds.ToString("00")}";
            }
            else
            {
                AlarmPauseButtonText = Translator.gettextTranslate("Pause");
            }
        }

        private void OnLayoutIndexChanged(int layoutIndex)
        {
            // Any index other than 5 and 6 is treated as the ordinary patient monitor layout.
            bool isAedMode = layoutIndex == 6; // 6 = LAYOUT_AED_INDEX
            bool isDefibMode = layoutIndex == 5; // 5 = LAYOUT_DEFIB_INDEX

            // The AED layout hides ECG2, NBP and all alarm controls and shows the defibrillator
            // volume instead.
            IsEcg2Visible = !isAedMode;
            IsNbpVisible = !isAedMode;
            IsAlarmsLabelVisible = !isAedMode;
            IsSilenceAlarmsVisible = !isAedMode;
            IsPauseAlarmsVisible = !isAedMode;
            IsAlarmVolumeVisible = !isAedMode;

            IsDefibVolumeVisible = isAedMode;
            // The metronome appears only in the defibrillator or AED layouts, and only when the
            // service reports one.
            IsMetronomeVisible = (isDefibMode || isAedMode) && _service.HasMetronome;
            // Uses the service's defib monitor flag here; OnMonitorLayoutChanged overwrites this
            // with its own argument right after calling this method.
            IsCprFeedbackVisible = !_isConnectedToLinkBox && _isCprFeedbackCapable && _service.IsDefibMonitor;

            // Power button visibility depends on LayoutIndex, which has just changed.
            NotifyPropertyChanged(nameof(IsPowerButtonVisible));

            // The title is only updated when the view has set the delegate; each title comes from
            // a resource key with an English fallback.
            if (AlterTitleDelegate != null)
            {
                string title;
                if (isAedMode)
                {
                    title = GetPropertiesString("PaneName_AEDMonitorButtons") ?? "Learner AED Monitor Buttons";
                }
                else if (isDefibMode)
                {
                    title = GetPropertiesString("PaneName_DefibMonitorButtons") ?? "Learner Defibrillation Monitor Buttons";
                }
                else
                {
                    title = GetPropertiesString("PaneName_MonitorButtons") ?? "Learner Patient Monitor Buttons";
                }
                AlterTitleDelegate(title);
            }
        }

        private void OnMonitorLayoutChanged(List<string> activeSensors, bool isDefibMonitor)
        {
            // All nine sensor flags are cleared first so any sensor missing from the new list is
            // hidden; ECG2 and NBP are not handled here because they follow the layout index.
            IsEcgVisible = false;
            IsPadsVisible = false;
            IsSpo2Visible = false;
            IsAbpVisible = false;
            IsPapVisible = false;
            IsCo2Visible = false;
            IsCvpVisible = false;
            IsTperiVisible = false;
            IsTbloodVisible = false;

            foreach (var sensor in activeSensors)
            {
                // Matching is exact and case-sensitive; unknown names are ignored and duplicates
                // just set the same flag again. For example ["ECG", "SpO2"] shows only those two
                // buttons.
                switch (sensor)
                {
                    case "ECG":
                        IsEcgVisible = true;
                        break;
                    case "Pads":
                        IsPadsVisible = true;
                        break;
                    case "SpO2":
                        IsSpo2Visible = true;
                        break;
                    case "ABP":
                        IsAbpVisible = true;
                        break;
                    case "PAP":
                        IsPapVisible = true;
                        break;
                    case "CO2":
                        IsCo2Visible = true;
                        break;
                    case "CVP":
                        IsCvpVisible = true;
                        break;
                    case "Tperi":
                        IsTperiVisible = true;
                        break;
                    case "Tblood":
                        IsTbloodVisible = true;
                        break;
                }
            }

            // Reapplies the layout-dependent flags, then replaces the CPR feedback flag with one
            // computed from this event's isDefibMonitor argument.
            OnLayoutIndexChanged(_service.LayoutIndex);
            IsCprFeedbackVisible = !_isConnectedToLinkBox && _isCprFeedbackCapable && isDefibMonitor;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns null when no resource manager has been supplied, or when
        /// ResourceManager.GetString finds no entry for the key, so callers fall back to their
        /// English text.
        /// </summary>
        private string GetPropertiesString(string key)
        {
            if (_propertiesResources == null) return null;
            return _propertiesResources.GetString(key);
        }

        #endregion
    }
}
