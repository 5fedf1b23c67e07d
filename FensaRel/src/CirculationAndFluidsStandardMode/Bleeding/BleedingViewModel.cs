/*
 * Connects a bleeding and circulation panel to five simulator services. Property setters send user
 * edits to the services, and service events write straight into backing fields and raise change
 * notifications without calling the services back. The constructor subscribes to the services, a
 * warning manager and a messenger, and starts a 100 ms timer. UpdateGUIFromCapabilities must then
 * run: it initializes the services once, replays their current state through the event handlers,
 * and sets the feature flags for the chosen manikin. The uterus tone text is recomputed on uterus
 * events, massage log events and timer ticks, and its change is raised only once it has stayed the
 * same for a full tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lleap.Ui.Base.Bases;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SimulatorService;
using SimulatorService.EventArgTypes;
using SapsCommonResources;
using SimulatorService.Events;
using FensaRel.LogView;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding
{
    public class BleedingViewModel : PropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Time the computed uterus text last changed. Starting at MinValue means that while the
        /// text never leaves its initial null, every update passes the debounce check at once.
        /// </summary>
        private DateTime _becomingUterusTextChange = DateTime.MinValue;
        /// <summary>
        /// Smallest gap between target and actual uterus tone that produces a "becoming" text; for
        /// example, tone 50 against actual 55 gives 5, which is under 10, so no text.
        /// </summary>
        private const int MASSAGE_RESPONSE_MIN_RANGE = 10;
        /// <summary>
        /// Used both as the timer period and as the debounce window in UpdateBecomingUterusText.
        /// </summary>
        private const int TICK_PERIOD_MS = 100;
        /// <summary>
        /// Runs UpdateBecomingUterusText on a thread-pool thread every tick; disposed in
        /// Dispose(bool).
        /// </summary>
        private readonly System.Threading.Timer _tickTimer;

        public CirculationService CirculationService => _circulationService;
        public UterusService UterusService => _uterusService;
        private readonly BleedingService _bleedingService;
        private readonly CirculationService _circulationService;
        private readonly UterusService _uterusService;
        private readonly MiscService _miscService;
        private readonly SecretionService _secretionService;
        /// <summary>
        /// Floor for the lower port value: 60 when the lower-port uterus bleeding feature is
        /// present, otherwise 0. OnBleedingChanged clamps to it, and the lower-port setters use it
        /// as the threshold for enabling the port.
        /// </summary>
        private int _minLowerPortValue = 0;
        /// <summary>
        /// Makes sure the services' Initialize calls run only on the first
        /// UpdateGUIFromCapabilities.
        /// </summary>
        private bool _servicesInitialized = false;
        private bool _disposed = false;

        private bool _hasFluidLeak;
        /// <summary>
        /// Raises a notification only on a real change; written by OnStateAlertsUpdated each time
        /// the alerts update.
        /// </summary>
        public bool HasFluidLeak
        {
            get => _hasFluidLeak;
            set
            {
                if (value != _hasFluidLeak)
                {
                    _hasFluidLeak = value;
                    NotifyPropertyChanged(nameof(HasFluidLeak));
                }
            }
        }

        /// <summary>
        /// Keeps this placeholder value until UpdateGUIFromCapabilities assigns a manikin.
        /// </summary>
        private ManikinNameEnum _currentManikin = ManikinNameEnum.NONE_THIS_ONE_HAS_NO_NAME_IN_TEXT_FILE;
        public ManikinNameEnum CurrentManikin
        {
            get => _currentManikin;
            private set
            {
                _currentManikin = value;
                NotifyPropertyChanged(nameof(CurrentManikin));
            }
        }

        private bool _showFluids = true;
        public bool ShowFluids
        {
            get => _showFluids;
            set
            {
                _showFluids = value;
                NotifyPropertyChanged(nameof(ShowFluids));
            }
        }

        /// <summary>
        /// Pairs of translated display text and mapped value, rebuilt in UpdateGUIFromCapabilities.
        /// The auto-property raises no notification, so the code that fills it must notify.
        /// </summary>
        public List<KeyValuePair<string, string>> UrineChoices { get; set; }

        private string _urineChoice;
        public string UrineChoice
        {
            get => _urineChoice;
            set
            {
                _urineChoice = value;
                NotifyPropertyChanged(nameof(UrineChoice));
                // Sends only the urine flow type, as the sixth argument, and passes null for every
                // other secretion value. The setter sends even when the value is unchanged;
                // OnSecretionsChanged writes the field directly, so service updates do not come
                // back here.
                _secretionService.SetSecretionValues(null, null, null, null, null, value, null);
            }
        }

        private bool _hasCapillaryRefill;
        public bool HasCapillaryRefill
        {
            get => _hasCapillaryRefill;
            set
            {
                _hasCapillaryRefill = value;
                NotifyPropertyChanged(nameof(HasCapillaryRefill));
            }
        }

        private bool _hasFontanelleBulge;
        public bool HasFontanelleBulgeFeature
        {
            get
            {
                return _hasFontanelleBulge;
            }
            set
            {
                _hasFontanelleBulge = value;
                NotifyPropertyChanged(nameof(HasFontanelleBulgeFeature));
            }
        }

        private bool _hasEnlargedLiver;
        public bool HasEnlargedLiverFeature
        {
            get
            {
                return _hasEnlargedLiver;
            }
            set
            {
                _hasEnlargedLiver = value;
                NotifyPropertyChanged(nameof(HasEnlargedLiverFeature));
            }
        }

        private bool _hasUterusBleeding;
        public bool HasUterusBleedingFeature
        {
            get
            {
                return _hasUterusBleeding;
            }
            set
            {
                _hasUterusBleeding = value;
                NotifyPropertyChanged(nameof(HasUterusBleedingFeature));
                // HasBleedingFeature is computed from three flags, so each of their setters also
                // raises its notification.
                NotifyPropertyChanged(nameof(HasBleedingFeature));
            }
        }

        private bool _hasUterus;
        public bool HasUterusFeature
        {
            get
            {
                return _hasUterus;
            }
            set
            {
                _hasUterus = value;
                NotifyPropertyChanged(nameof(HasUterusFeature));
            }
        }

        private bool _has3GBleeding;
        public bool Has3GBleedingFeature
        {
            get
            {
                return _has3GBleeding;
            }
            set
            {
                _has3GBleeding = value;
                NotifyPropertyChanged(nameof(Has3GBleedingFeature));
                NotifyPropertyChanged(nameof(HasBleedingFeature));
            }
        }

        private bool _hasLowerPortUterusBleeding;
        public bool HasLowerPortUterusBleedingFeature
        {
            get
            {
                return _hasLowerPortUterusBleeding;
            }
            set
            {
                _hasLowerPortUterusBleeding = value;
                NotifyPropertyChanged(nameof(HasLowerPortUterusBleedingFeature));
                NotifyPropertyChanged(nameof(HasBleedingFeature));
            }
        }

        private bool _hasBloodLoss;
        public bool HasBloodLossFeature
        {
            get
            {
                return _hasBloodLoss;
            }
            set
            {
                _hasBloodLoss = value;
                NotifyPropertyChanged(nameof(HasBloodLossFeature));
            }
        }

        /// <summary>
        /// True when any of the 3G, uterus or lower-port uterus bleeding features is present.
        /// </summary>
        public bool HasBleedingFeature
        {
            get
            {
                return this.Has3GBleedingFeature ||
                       this.HasUterusBleedingFeature ||
                       this.HasLowerPortUterusBleedingFeature;
            }
        }

        /// <summary>
        /// Starts disabled with zero times. Each set sends the enabled flag and both refill times
        /// to the circulation service; OnCapillaryRefillChanged writes the field directly so
        /// service data is not sent back.
        /// </summary>
        private CapillaryRefillTimeEventArgs _capillaryRefillData = new(false, 0, 0);
        public CapillaryRefillTimeEventArgs CapillaryRefillData
        {
            get => _capillaryRefillData;
            set
            {
                _capillaryRefillData = value;
                NotifyPropertyChanged(nameof(CapillaryRefillData));
                _circulationService.SetCapillaryRefillTimeEnabled(value.IsEnabled);
                _circulationService.SetCapillaryRefillTimeLeftHand(value.CapillaryRefillTimeLeftHand);
                _circulationService.SetCapillaryRefillTimeSternum(value.CapillaryRefillTimeSternum);
            }
        }

        /// <summary>
        /// The constructor gives this initial instance its attention action, and
        /// UpdateBloodLossData changes this same instance in place rather than replacing it.
        /// </summary>
        private BloodLossData _bloodLossData = new();
        public BloodLossData BloodLossData
        {
            get => _bloodLossData;
            set
            {
                _bloodLossData = value;
                NotifyPropertyChanged(nameof(BloodLossData));
            }
        }

        /// <summary>
        /// Initial all-false, all-zero state. The argument order matches OnBleedingChanged:
        /// lower/upper enabled, lower/upper value, lower/upper venous, blood flow, has bleeding,
        /// uterus ml/min, blood loss, tank loss, filled tank volume.
        /// </summary>
        private BleedingEventArgs _bleedingData = new BleedingEventArgs(
            false, false, 0, 0, false, false, 0, false, 0, 0, 0, 0);
        public BleedingEventArgs BleedingData {
            get => _bleedingData;
            set
            {
                // Each port field below is written directly, not through its setter, so incoming
                // service data is shown without being sent back through SetBleedingValues.
                _bleedingData = value;
                NotifyPropertyChanged(nameof(BleedingData));

                // Update BloodLossData
                UpdateBloodLossData();

                // Update the other properties
                _uterusBleedingRateMlPerMin = value.UterusBleedingMlPerMin;
                NotifyPropertyChanged(nameof(UterusBleedingRateMlPerMin));
                _upperPortBleedingRatePercentage = value.UpperPortValue;
                NotifyPropertyChanged(nameof(UpperPortBleedingRatePercentage));
                _lowerPortBleedingRatePercentage = value.LowerPortValue;
                NotifyPropertyChanged(nameof(LowerPortBleedingRatePercentage));
                _isUpperPortVenous = value.UpperPortIsVenous;
                NotifyPropertyChanged(nameof(IsUpperPortVenous));
                _isLowerPortVenous = value.LowerPortIsVenous;
                NotifyPropertyChanged(nameof(IsLowerPortVenous));
                _isLowerPortEnabled = value.LowerPortEnabled;
                NotifyPropertyChanged(nameof(IsLowerPortEnabled));
            }
        }

        private int _uterusBleedingRateMlPerMin = 0;
        /// <summary>
        /// Sends the uterus rate only when it changes, and passes no port values.
        /// </summary>
        public int UterusBleedingRateMlPerMin { 
            get => _uterusBleedingRateMlPerMin; 
            set
            {
                if (_uterusBleedingRateMlPerMin != value)
                {
                    _uterusBleedingRateMlPerMin = value;
                    NotifyPropertyChanged(nameof(UterusBleedingRateMlPerMin));
                    _bleedingService.SetBleedingValues(uterusBleedingMlPerMin: value);
                }
            }
        }

        private int _upperPortBleedingRatePercentage = 0;
        /// <summary>
        /// The upper port is enabled exactly when the value is above 0: setting 0 sends
        /// enabled=false, and setting 25 sends enabled=true with value 25.
        /// </summary>
        public int UpperPortBleedingRatePercentage
        {
            get => _upperPortBleedingRatePercentage; 
            set
            {
                if (_upperPortBleedingRatePercentage != value)
                {
                    _upperPortBleedingRatePercentage = value;
                    NotifyPropertyChanged(nameof(UpperPortBleedingRatePercentage));
                    _bleedingService.SetBleedingValues(upperPortEnabled: value > 0, upperPortValue: value);
                }
            }
        }


        private int _lowerPortBleedingRatePercentage = 0;
        /// <summary>
        /// The port is enabled only above the floor. With floor 60, setting 60 sends enabled=false
        /// and 61 sends enabled=true; with floor 0, any positive value enables it.
        /// </summary>
        public int LowerPortBleedingRatePercentage
        {
            get => _lowerPortBleedingRatePercentage;
            set
            {
                if (_lowerPortBleedingRatePercentage != value)
                {
                    _lowerPortBleedingRatePercentage = value;
                    NotifyPropertyChanged(nameof(LowerPortBleedingRatePercentage));
                    _bleedingService.SetBleedingValues(lowerPortEnabled: value > _minLowerPortValue, lowerPortValue: value);
                }
            }
        }

        private int _lowerPortBleedingRatePercentageFeedback = 0;
        /// <summary>
        /// Makes the same service call as LowerPortBleedingRatePercentage but keeps its own field,
        /// which BleedingData does not update.
        /// </summary>
        public int LowerPortBleedingRatePercentageFeedback
        {
            get => _lowerPortBleedingRatePercentageFeedback;
            set
            {
                if (_lowerPortBleedingRatePercentageFeedback != value)
                {
                    _lowerPortBleedingRatePercentageFeedback = value;
                    NotifyPropertyChanged(nameof(LowerPortBleedingRatePercentageFeedback));
                    _bleedingService.SetBleedingValues(lowerPortEnabled: value > _minLowerPortValue, lowerPortValue: value);
                }
            }
        }

        private bool _isLowerPortEnabled = false;
        /// <summary>
        /// Sends only the enabled flag; the lower port value is not passed.
        /// </summary>
        public bool IsLowerPortEnabled
        {
            get => _isLowerPortEnabled;
            set
            {
                if (_isLowerPortEnabled != value)
                {
                    _isLowerPortEnabled = value;
                    NotifyPropertyChanged(nameof(IsLowerPortEnabled));
                    _bleedingService.SetBleedingValues(lowerPortEnabled: value);
                }
            }
        }

        private bool _isLowerPortVenous = false;
        public bool IsLowerPortVenous {
            get => _isLowerPortVenous;
            set
            {
                if (_isLowerPortVenous != value)
                {
                    _isLowerPortVenous = value;
                    NotifyPropertyChanged(nameof(IsLowerPortVenous));
                    _bleedingService.SetBleedingValues(lowerPortIsVenous: value);
                }
            }
        }

        private bool _isUpperPortVenous = false;
        public bool IsUpperPortVenous
        {
            get => _isUpperPortVenous;
            set
            {
                if (_isUpperPortVenous != value)
                {
                    _isUpperPortVenous = value;
                    NotifyPropertyChanged(nameof(IsUpperPortVenous));
                    _bleedingService.SetBleedingValues(upperPortIsVenous: value);
                }
            }
        }

        private int _bleedingRateFactor = 0;
        /// <summary>
        /// User changes go to the hardware factor on the bleeding service.
        /// OnBleedingRateFactorChanged writes the field directly, so reported factors are not sent
        /// back.
        /// </summary>
        public int BleedingRateFactor {
            get => _bleedingRateFactor; 
            set
            {
                if (_bleedingRateFactor != value) {
                    _bleedingRateFactor = value;
                    NotifyPropertyChanged(nameof(BleedingRateFactor));
                    _bleedingService.SetBleedingRateHardwareFactor(value);
                }
            }
        }

        /// <summary>
        /// Set to the uterus bleeding rate choices, or to null when the manikin lacks that feature.
        /// </summary>
        private List<string> _validBleedingRateValues = new();
        public List<string> ValidBleedingRateValues { 
            get => _validBleedingRateValues; 
            set
            {
                _validBleedingRateValues = value;
                NotifyPropertyChanged(nameof(ValidBleedingRateValues));
            }
        }

        private bool _hasActualUterusValue = false;
        /// <summary>
        /// True only when the manikin is UterusNewcollVP.
        /// </summary>
        public bool HasActualUterusValue
        {
            get => _hasActualUterusValue;
            set
            {
                _hasActualUterusValue = value;
                NotifyPropertyChanged(nameof(HasActualUterusValue));
            }
        }

        private bool _isMassageDetected;
        /// <summary>
        /// Toggled by massage log events. A change recomputes the text because massage combined
        /// with a soften response forces the firm text.
        /// </summary>
        public bool IsMassageDetected
        {
            get => _isMassageDetected;
            set
            {
                _isMassageDetected = value; 
                NotifyPropertyChanged(nameof(IsMassageDetected));
                UpdateBecomingUterusText();
            }
        }

        private string _becomingUterusText;
        /// <summary>
        /// The update path writes _becomingUterusText directly and notifies only after the
        /// debounce, so this setter is not used there.
        /// </summary>
        public string BecomingUterusText
        {
            get => _becomingUterusText;
            set
            {
                _becomingUterusText = value;
                NotifyPropertyChanged(nameof(BecomingUterusText));
            }
        }

        private UterusEventArgs _uterusData;
        public UterusEventArgs UterusData
        {
            get => _uterusData;
            set
            {
                _uterusData = value;
                NotifyPropertyChanged(nameof(UterusData));
            }
        }

        /// <summary>
        /// Holds the adjusted pulse arguments from OnPulsesChanged, while PulseTarget holds the
        /// unadjusted ones.
        /// </summary>
        private PulseEventArgs _pulseData;
        public PulseEventArgs PulseData
        {
            get => _pulseData;
            set
            {
                _pulseData = value;
                NotifyPropertyChanged(nameof(PulseData));
            }
        }

        private PulseEventArgs _pulseTarget;
        public PulseEventArgs PulseTarget
        {
            get => _pulseTarget;
            set
            {
                _pulseTarget = value;
                NotifyPropertyChanged(nameof(PulseTarget));
            }
        }

        /// <summary>
        /// Shares _pulseTarget with PulseTarget but raises a notification only under its own name,
        /// so setting either property does not notify the other.
        /// </summary>
        public PulseEventArgs PulseTargets
        {
            get => _pulseTarget;
            set
            {
                _pulseTarget = value;
                NotifyPropertyChanged(nameof(PulseTargets));
            }
        }

        private bool _silencePulsesEnabled;
        /// <summary>
        /// Sent to the circulation service only on change. OnSilencePulsesUpdate writes the field
        /// directly.
        /// </summary>
        public bool SilencePulsesEnabled
        {
            get => _silencePulsesEnabled;
            set
            {
                if (_silencePulsesEnabled != value)
                {
                    _silencePulsesEnabled = value;
                    NotifyPropertyChanged(nameof(SilencePulsesEnabled));
                    _circulationService.SetSilencePulses(value);
                }
            }
        }

        private bool _pulseRulesEnabled;
        public bool PulseRulesEnabled
        {
            get => _pulseRulesEnabled;
            set
            {
                if (_pulseRulesEnabled != value)
                {
                    _pulseRulesEnabled = value;
                    NotifyPropertyChanged(nameof(PulseRulesEnabled));
                    _circulationService.SetPulseRulesEnabled(value);
                }
            }
        }

        /// <summary>
        /// The current liver state, not the capability; HasEnlargedLiverFeature says whether the
        /// manikin supports it at all.
        /// </summary>
        private bool _enlargedLiver;
        public bool EnlargedLiver
        {
            get => _enlargedLiver;
            set
            {
                if (_enlargedLiver != value)
                {
                    _enlargedLiver = value;
                    NotifyPropertyChanged(nameof(EnlargedLiver));
                    _miscService.SetEnlargedLiver(value);
                }
            }
        }

        private bool _fontanelleBulge;
        public bool FontanelleBulge
        {
            get => _fontanelleBulge;
            set
            {
                if (_fontanelleBulge != value)
                {
                    _fontanelleBulge = value;
                    NotifyPropertyChanged(nameof(FontanelleBulge));
                    _miscService.SetFontanelleIsFull(value);
                }
            }
        }


        /// <summary>
        /// Each service argument is optional, and null creates a new default instance. The view
        /// argument is not used by the constructor.
        /// </summary>
        public BleedingViewModel(
            IBleedingViewBase view, 
            Action attentionAction, 
            BleedingService bleedingService = null,
            CirculationService circulationService = null,
            UterusService uterusService = null,
            MiscService miscService = null,
            SecretionService secretionService = null)
        {
            _bleedingService = bleedingService ?? new BleedingService();
            _circulationService = circulationService ?? new CirculationService();
            _uterusService = uterusService ?? new UterusService();
            _miscService = miscService ?? new MiscService();
            _secretionService = secretionService ?? new SecretionService();
            
            // Given to the initial BloodLossData instance, which later updates change in place.
            BloodLossData.AttentionAction = attentionAction;
            
            // Handlers are attached before the services are initialized, so the replay in
            // UpdateGUIFromCapabilities reaches them.
            SubscribeToServices();
            
            WarningManager.Instance.StateAlertsUpdated += OnStateAlertsUpdated;
            ObsaVex.Messenger.Subscribe<LogEventNotification>(LogEventNotify);

            // The first tick comes after 100 ms and then every 100 ms, which drives the debounced
            // uterus text.
            _tickTimer = new System.Threading.Timer(
                _ => UpdateBecomingUterusText(),
                null, 
                TICK_PERIOD_MS,
                TICK_PERIOD_MS);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Safe to call more than once because of _disposed. Cleanup happens only when disposing:
        /// it stops the timer and removes the same handlers that SubscribeToServices and the
        /// constructor attached to the warning manager.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _tickTimer?.Dispose();

                WarningManager.Instance.StateAlertsUpdated -= OnStateAlertsUpdated;
                
                _bleedingService.BleedingChanged -= OnBleedingChanged;
                _bleedingService.BleedingRateFactorChanged -= OnBleedingRateFactorChanged;
                
                _circulationService.PulsesChanged -= OnPulsesChanged;
                _circulationService.CapillaryRefillChanged -= OnCapillaryRefillChanged;
                _circulationService.SilencePulsesUpdate -= OnSilencePulsesUpdate;
                _circulationService.PulseRulesUpdate -= OnPulseRulesUpdate;
                
                _uterusService.UterusChanged -= OnUterusChanged;
                
                _miscService.FontanelleChanged -= OnFontanelleChanged;
                _miscService.EnlargedLiverChanged -= OnEnlargedLiverChanged;
                
                _secretionService.SecretionsChanged -= OnSecretionsChanged;
            }
            
            _disposed = true;
        }

        /// <summary>
        /// Each handler here is paired with a removal in Dispose(bool); any event added here needs
        /// a matching removal there.
        /// </summary>
        private void SubscribeToServices()
        {
            _bleedingService.BleedingChanged += OnBleedingChanged;
            _bleedingService.BleedingRateFactorChanged += OnBleedingRateFactorChanged;
            _circulationService.PulsesChanged += OnPulsesChanged;
            _circulationService.CapillaryRefillChanged += OnCapillaryRefillChanged;
            _circulationService.SilencePulsesUpdate += OnSilencePulsesUpdate;
            _circulationService.PulseRulesUpdate += OnPulseRulesUpdate;
            _uterusService.UterusChanged += OnUterusChanged;
            _miscService.FontanelleChanged += OnFontanelleChanged;
            _miscService.EnlargedLiverChanged += OnEnlargedLiverChanged;
            _secretionService.SecretionsChanged += OnSecretionsChanged;
        }

        /// <summary>
        /// HasFluidLeak is true when either of two state alerts is active. While it stays true,
        /// every alert update sends another stop to the bleeding service.
        /// </summary>
        private void OnStateAlertsUpdated()
        {
            HasFluidLeak = WarningManager.Instance.IsStateAlertActive("{priority:0,function:1,errorCode:1}")
                        || WarningManager.Instance.IsStateAlertActive("{priority:0,function:3,errorCode:4}");
            if (HasFluidLeak)
                StopAllBleeding();
        }

        /// <summary>
        /// Order matters: services are initialized once, the manikin is set, service state is
        /// replayed, and only then are the feature flags and the lower-port floor set. So the
        /// replayed bleeding state is clamped with the floor left by the previous call (0 on the
        /// first call), and later events use the new floor.
        /// </summary>
        public void UpdateGUIFromCapabilities(Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum manikin)
        {
            if (!_servicesInitialized)
            {
                _bleedingService.Initialize();
                _circulationService.Initialize();
                _uterusService.Initialize();
                _miscService.Initialize();
                _secretionService.Initialize();
                _servicesInitialized = true;
            }

            CurrentManikin = manikin;
            // Exact match on one manikin value; every other manikin gets false.
            HasActualUterusValue = manikin == ManikinNameEnum.UterusNewcollVP;

            ManikinCapabilitiesModel model = Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get();

            InitializeFromServices();

            Has3GBleedingFeature = model.HasFeature(AllResponsesEnum.Bleeding, manikin);
            HasUterusBleedingFeature = model.HasFeature(AllResponsesEnum.UterusBleedingRateMlPerMinute, manikin);
            HasUterusFeature = model.HasFeature(AllResponsesEnum.UterusTone, manikin);
            // Needs the uterus tone feature as well. A manikin with lower-port rate but no uterus
            // tone gets false here and a floor of 0.
            HasLowerPortUterusBleedingFeature = model.HasFeature(AllResponsesEnum.UterusBleedingLowerPortRate, manikin) && this.HasUterusFeature;
            // For example, a manikin with the lower-port feature gets 60, so a lower-port value of
            // 40 from the service is shown as 60.
            _minLowerPortValue = this.HasLowerPortUterusBleedingFeature ? 60 : 0;
            HasBloodLossFeature = model.HasFeature(AllResponsesEnum.BloodLoss, manikin);
            HasEnlargedLiverFeature = model.HasFeature(AllResponsesEnum.EnlargedLiver, manikin);
            HasFontanelleBulgeFeature = model.HasFeature(AllResponsesEnum.FontanelleBulge, manikin);
            HasCapillaryRefill = model.HasFeature(AllResponsesEnum.CapillaryRefillTime, manikin);

            if (HasUterusBleedingFeature)
            {
                ValidBleedingRateValues = model.GetChoices(AllResponsesEnum.UterusBleedingRateMlPerMinute, manikin);
            }
            else
            {
                ValidBleedingRateValues = null;
            }

            // Fluids stay hidden for one excluded manikin value even when it reports the urine
            // flow feature.
            ShowFluids = model.HasFeature(AllResponsesEnum.UrineFlowType, manikin) && manikin != ManikinNameEnum.BabyAnneSimulator;
            if (ShowFluids)
            {
                // A fresh list is built on each call that shows fluids; when fluids are hidden,
                // the previous list is kept.
                UrineChoices = new();

                string currentEnum;
                // The enum map turns each raw choice string into its value through LookUp.
                IEnumMap urineValues = model.GetEnumMap(AllResponsesEnum.UrineFlowType, out currentEnum, manikin);
                List<string> urineChoices = model.GetChoices(AllResponsesEnum.UrineFlowType, manikin);

                if (urineChoices != null)
                {
                    foreach (var choice in urineChoices)
                    {
                        // The key is the choice translated for the urine flow response, and the
                        // value is the choice's mapped value.
                        KeyValuePair<string, string> choiceValue = new(
                            Translator.responseValueTranslate(
                                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(AllResponsesEnum.UrineFlowType), choice),
                            urineValues.LookUp(choice));
                        UrineChoices.Add(choiceValue);
                    }
                }
                // Needed because the UrineChoices auto-property raises no notification when its
                // list is replaced.
                NotifyPropertyChanged(nameof(UrineChoices));
            }

            // Recomputes the text so it matches the newly set manikin and replayed uterus data.
            UpdateBecomingUterusText();
        }

        /// <summary>
        /// Asks each service to raise its events with its current state, so the handlers fill this
        /// model. Because handlers write fields directly, the replay sends nothing back to the
        /// services.
        /// </summary>
        private void InitializeFromServices()
        {
            _bleedingService.TriggerEventsWithInitialState();
            _circulationService.TriggerEventsWithInitialState();
            _uterusService.TriggerEventsWithInitialState();
            _miscService.TriggerEventsWithInitialState();
            _secretionService.TriggerEventsWithInitialState();
        }

        /// <summary>
        /// Normalizes the data before storing it. An enabled lower port is raised to the floor and
        /// a disabled one is set to the floor; a disabled upper port gets 0. With floor 60: enabled
        /// 40 becomes 60, disabled 80 becomes 60, and a disabled upper port at 30 becomes 0.
        /// </summary>
        private void OnBleedingChanged(object sender, BleedingEventArgs args)
        {
            BleedingData = new BleedingEventArgs(args.LowerPortEnabled, 
                args.UpperPortEnabled, 
                args.LowerPortEnabled ? Math.Max(args.LowerPortValue, _minLowerPortValue) : _minLowerPortValue, 
                args.UpperPortEnabled ? args.UpperPortValue : 0,
                args.LowerPortIsVenous, 
                args.UpperPortIsVenous, 
                args.BloodFlow,
                args.HasBleeding,
                args.UterusBleedingMlPerMin,
                args.BloodLossMl,
                args.BloodTankLossMl,
                args.FilledBloodInTankMl);

            UpdateBloodLossData();
        }

        /// <summary>
        /// Narrows the reported long to int and writes the field directly, so
        /// SetBleedingRateHardwareFactor is not called back.
        /// </summary>
        private void OnBleedingRateFactorChanged(object sender, long bleedingFactor)
        {
            _bleedingRateFactor = (int)bleedingFactor;
            NotifyPropertyChanged(nameof(BleedingRateFactor));
        }

        /// <summary>
        /// The adjusted pulses are shown as current data, and the unadjusted ones as the target.
        /// </summary>
        private void OnPulsesChanged(object sender, PulseEventArgs args, PulseEventArgs adjustedArgs)
        {
            PulseData = adjustedArgs;
            PulseTarget = args;
        }

        /// <summary>
        /// Direct write so the three capillary refill values are not sent back to the circulation
        /// service.
        /// </summary>
        private void OnCapillaryRefillChanged(object sender, CapillaryRefillTimeEventArgs args)
        {
            _capillaryRefillData = args;
            NotifyPropertyChanged(nameof(CapillaryRefillData));
        }

        private void OnSilencePulsesUpdate(bool silencePulses)
        {
            _silencePulsesEnabled = silencePulses;
            NotifyPropertyChanged(nameof(SilencePulsesEnabled));
        }

        private void OnPulseRulesUpdate(bool rulesEnabled)
        {
            _pulseRulesEnabled = rulesEnabled;
            NotifyPropertyChanged(nameof(PulseRulesEnabled));
        }

        /// <summary>
        /// Every uterus update recomputes the tone text, with the same debounce as the timer.
        /// </summary>
        private void OnUterusChanged(UterusEventArgs args)
        {
            UterusData = args;
            UpdateBecomingUterusText();
        }

        private void OnFontanelleChanged(bool isFull)
        {
            _fontanelleBulge = isFull;
            NotifyPropertyChanged(nameof(FontanelleBulge));
        }

        private void OnEnlargedLiverChanged(bool isEnlarged)
        {
            _enlargedLiver = isEnlarged;
            NotifyPropertyChanged(nameof(EnlargedLiver));
        }

        /// <summary>
        /// Takes only the urine flow type. Exceptions are logged at Info level and swallowed so
        /// they do not reach the raising service.
        /// </summary>
        private void OnSecretionsChanged(SecretionsEventArgs args)
        {
            try
            {
                _urineChoice = args.UrineFlowType;
                NotifyPropertyChanged(nameof(UrineChoice));
            }
            catch(Exception ex)
            {
                ElteNoPublic.Tools.Log.Info($"Error in secretions callback: {ex}");
            }
        }

        /// <summary>
        /// Scans every event in the batch, and later matches override earlier ones: "massage"
        /// followed by "stop massage" in one batch leaves the flag false. Read errors are logged
        /// and swallowed.
        /// </summary>
        private void LogEventNotify(LogEventNotification list)
        {
            try
            {
                if (list?.Events != null)
                {
                    foreach (LogElementBase_VM message in list.Events)
                    {
                        if (message is LogElementEvent_VM ev)
                        {
                            if (ev.EventId == "Zalrevel.Event.Massage uterus")
                            {
                                IsMassageDetected = true;
                            }
                            else if (ev.EventId == "Zalrevel.Event.Stop massage uterus")
                            {
                                IsMassageDetected = false;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ElteNoPublic.Tools.Log.Error(ex, "Error reading log");
            }
        }

        /// <summary>
        /// Copies tank loss, total loss, flow rate and filled volume from the current BleedingData
        /// into the same BloodLossData instance. Blood flow becomes the ml/min rate, and one
        /// notification covers all four values.
        /// </summary>
        private void UpdateBloodLossData()
        {
            BloodLossData.BloodTankLossMl = BleedingData.BloodTankLossMl;
            BloodLossData.BloodLossMl = BleedingData.BloodLossMl;
            BloodLossData.BleedingRateMlPerMin = BleedingData.BloodFlow;
            BloodLossData.BloodTankFilledVolumeMl = BleedingData.FilledBloodInTankMl;
            NotifyPropertyChanged(nameof(BloodLossData));
        }

        /// <summary>
        /// Called by the timer, uterus events, massage changes and capability updates. A new text
        /// at t=0 is stored but not raised; the tick near t=100 finds it unchanged with at least
        /// 100 ms elapsed and raises it, and it is raised again on each later tick while stable.
        /// </summary>
        private void UpdateBecomingUterusText()
        {
            try
            {
                string text = CalculateBecomingUterusText();
                if (text != _becomingUterusText)
                {
                    _becomingUterusText = text;
                    _becomingUterusTextChange = DateTime.Now;
                }
                // Wait some time, so it is not flickering between choices asynchronously with message from simulator,
                // which again gives message to GUI....
                if ((DateTime.Now - _becomingUterusTextChange).TotalMilliseconds >= TICK_PERIOD_MS)
                {
                    NotifyPropertyChanged(nameof(BecomingUterusText));
                }
            }
            catch (Exception ex)
            {
                ElteNoPublic.Tools.Log.Info($"Error updating {nameof(BecomingUterusText)}: {ex}");
            }
        }

        /// <summary>
        /// Checks run in this order: no uterus data gives null; massage with the soften response
        /// gives firm text whatever the tones; a gap under 10 gives null; otherwise actual above
        /// target gives boggy and actual below target gives firm. For example, target 40 and actual
        /// 60 gives boggy, and target 60 and actual 40 gives firm.
        /// </summary>
        private string CalculateBecomingUterusText()
        {
            if (UterusData == null)
            {
                return null;
            }

            if (IsMassageDetected && _uterusService.UterusMassageResponse == UterusMassageResponseEnum.UTERUS_SOFTEN)
            {
                return FensaRel.Properties.Resources.UterusBecomingFirmText;
            }

            if (Math.Abs(UterusData.UterusTone - UterusData.UterusActualTone) < MASSAGE_RESPONSE_MIN_RANGE)
            {
                return null;
            }

            if (UterusData.UterusActualTone > UterusData.UterusTone)
            {
                return FensaRel.Properties.Resources.UterusBecomingBoggyText;
            }

            if (UterusData.UterusActualTone < UterusData.UterusTone)
            {
                return FensaRel.Properties.Resources.UterusBecomingFirmText;
            }

            return _becomingUterusText;

        }

        /// <summary>
        /// Sets the uterus rate and both port values to 0 in one call. No enabled flags are passed,
        /// so the service keeps its own.
        /// </summary>
        private void StopAllBleeding()
        {
            _bleedingService.SetBleedingValues(uterusBleedingMlPerMin: 0, upperPortValue: 0, lowerPortValue: 0);
        }
    }
}
