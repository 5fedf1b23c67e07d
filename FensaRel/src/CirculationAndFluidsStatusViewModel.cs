/*
 * Turns events from the simulator's circulation, secretion and bleeding services into panel state:
 * heart rate, pulses and pause go to a Circulation control, secretion flags go to a Fluids
 * control, and bleeding and urine entries become a sorted StatusItems list. The constructor
 * fetches the services and subscribes at once, but pushes reach the controls only after
 * SetControls. SetupParameters then initializes the services, enables list rebuilding and asks
 * each service to replay its state. Bleeding entries sit in a keyed dictionary and the urine entry
 * in its own field, and UpdateStatusDisplay rebuilds the list from both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SapsCommonResources;
using SimulatorService;
using SimulatorService.EventArgTypes;

namespace FensaRel
{
    public class CirculationAndFluidsStatusViewModel : Base_VM
    {
        private const string BleedingUnit = "ml/min";

        private readonly CirculationService _circulationService;
        private readonly SecretionService   _secretionService;
        private readonly BleedingService    _bleedingService;

        /// <summary>
        /// Holds one entry per body location under a fixed key. Each bleeding event replaces whole
        /// entries rather than changing them, and UpdateStatusDisplay reads only the values.
        /// </summary>
        private readonly Dictionary<string, StatusItem> _bleedingStatusItems = new Dictionary<string, StatusItem>();

        /// <summary>
        /// False until SetupParameters runs. While false, UpdateStatusDisplay leaves StatusItems
        /// untouched, so events that arrive earlier only update the stored items.
        /// </summary>
        private bool       _initialized;
        private StatusItem _urineFlowStatusItem;

        /// <summary>
        /// Both stay null until SetControls. Every push into them checks for null, so updates
        /// before then reach only this view model's own properties.
        /// </summary>
        private Circulation _circulationControl;
        private Fluids      _fluidsControl;

        #region Properties

        /// <summary>
        /// Rebuilt from scratch by UpdateStatusDisplay and never edited in place elsewhere.
        /// </summary>
        public ObservableCollection<StatusItem> StatusItems { get; } = new ObservableCollection<StatusItem>();

        private double _heartRate = 75;

        public double HeartRate
        {
            get => _heartRate;
            set
            {
                _heartRate = value;
                NotifyPropertyChanged("HeartRate");
                // Assigning the property both notifies bindings and forwards the value, so service
                // events and bindings stay in step with the control.
                if (_circulationControl != null) _circulationControl.HeartRate = value;
            }
        }

        private bool _secretionEars;
        private bool _secretionEyes;
        private bool _secretionNose;
        private bool _secretionMouth;
        private bool _secretionFroth;
        private bool _secretionSweat;

        public bool SecretionEars
        {
            get => _secretionEars;
            set
            {
                _secretionEars = value;
                NotifyPropertyChanged("SecretionEars");
                // Each secretion setter pushes all eleven secretion slots again, not only its own.
                // Setting all six in a row, as the secretion event handler does, therefore writes
                // the control six times.
                UpdateFluidsControl();
            }
        }

        public bool SecretionEyes
        {
            get => _secretionEyes;
            set
            {
                _secretionEyes = value;
                NotifyPropertyChanged("SecretionEyes");
                UpdateFluidsControl();
            }
        }

        public bool SecretionNose
        {
            get => _secretionNose;
            set
            {
                _secretionNose = value;
                NotifyPropertyChanged("SecretionNose");
                UpdateFluidsControl();
            }
        }

        public bool SecretionMouth
        {
            get => _secretionMouth;
            set
            {
                _secretionMouth = value;
                NotifyPropertyChanged("SecretionMouth");
                UpdateFluidsControl();
            }
        }

        public bool SecretionFroth
        {
            get => _secretionFroth;
            set
            {
                _secretionFroth = value;
                NotifyPropertyChanged("SecretionFroth");
                UpdateFluidsControl();
            }
        }

        public bool SecretionSweat
        {
            get => _secretionSweat;
            set
            {
                _secretionSweat = value;
                NotifyPropertyChanged("SecretionSweat");
                UpdateFluidsControl();
            }
        }

        private bool _fluidsVisible = true;

        public bool FluidsVisible
        {
            get => _fluidsVisible;
            set
            {
                _fluidsVisible = value;
                NotifyPropertyChanged("FluidsVisible");
            }
        }

        private bool _isPaused;

        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                _isPaused = value;
                NotifyPropertyChanged("IsPaused");
                // BackgroundBrush is derived from IsPaused, so it has to be announced here as
                // well, or bound backgrounds keep the old color.
                NotifyPropertyChanged("BackgroundBrush");
                if (_circulationControl != null) _circulationControl.Paused = value;
            }
        }

        private static readonly Color pauseBackgroundColor   = Color.FromArgb(255, 90, 90, 90);
        private static readonly Color defaultBackgroundColor = Colors.Black;

        /// <summary>
        /// A new brush is built on every read. Paused gives the opaque grey with all channels at
        /// 90, otherwise black.
        /// </summary>
        public Brush BackgroundBrush => new SolidColorBrush(IsPaused ? pauseBackgroundColor : defaultBackgroundColor);

        #endregion

        public CirculationAndFluidsStatusViewModel()
        {
            _circulationService = SimulatorServiceFactory.Instance.GetService<CirculationService>();
            _secretionService   = SimulatorServiceFactory.Instance.GetService<SecretionService>();
            _bleedingService    = SimulatorServiceFactory.Instance.GetService<BleedingService>();

            // Placeholder shown in the list until the first secretion event replaces it with text
            // and a timestamp.
            _urineFlowStatusItem = new StatusItem("Urine flow", "", "", SeverityLevel.Blue);

            // Subscribing here, before SetControls, means early pulse and secretion events update
            // only stored values until the controls are attached.
            InitializeBleedingStatusItems();
            SubscribeToServiceEvents();
        }

        public void SetControls(Circulation circulation, Fluids fluids)
        {
            _circulationControl = circulation;
            _fluidsControl      = fluids;
        }

        public override void SetupParameters()
        {
            // Each service is null-checked, so a service the factory did not return is skipped
            // here and was never subscribed.
            _circulationService?.Initialize();
            _secretionService?.Initialize();
            _bleedingService?.Initialize();

            // Set between Initialize and the replay, so the events triggered next already rebuild
            // StatusItems.
            _initialized = true;

            _circulationService?.TriggerEventsWithInitialState();
            _secretionService?.TriggerEventsWithInitialState();
            _bleedingService?.TriggerEventsWithInitialState();

            // Final rebuild covers the case where no replayed event reached UpdateStatusDisplay,
            // so the urine placeholder still shows.
            UpdateStatusDisplay();
        }

        public void SetPaused(bool paused)
        {
            IsPaused = paused;
        }

        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            var model = ManikinCapabilitiesModel.get();
            // The fluids panel shows if the manikin has at least one of the seven listed features
            // and hides only when it has none of them.
            FluidsVisible = model.HasFeature(AllResponsesEnum.SkinSecretionPupilLeft, manikin) ||
                             model.HasFeature(AllResponsesEnum.SkinSecretionPupilRight, manikin) ||
                             model.HasFeature(AllResponsesEnum.SkinSecretionNose, manikin) ||
                             model.HasFeature(AllResponsesEnum.SkinSecretionMouth, manikin) ||
                             model.HasFeature(AllResponsesEnum.SkinSecretionFroth, manikin) ||
                             model.HasFeature(AllResponsesEnum.SkinSecretionStomacKub1, manikin) ||
                             model.HasFeature(AllResponsesEnum.SkinSecretionStomacKub2, manikin);

            // The circulation control applies its own capability rules; this step is skipped if
            // SetControls has not run yet.
            _circulationControl?.UpdateGUIFromCapabilities(manikin);
        }

        private void SubscribeToServiceEvents()
        {
            if (_circulationService != null)
            {
                _circulationService.PulsesChanged        += OnPulsesChangedFromService;
                _circulationService.HeartRateChanged     += OnHeartRateChangedFromService;
            }

            if (_secretionService != null)
            {
                _secretionService.SecretionsChanged    += OnSecretionsChangedFromService;
            }

            if (_bleedingService != null)
            {
                _bleedingService.ModelModeBleedingChanged += OnModelModeBleedingChangedFromService;
            }
        }

        /// <summary>
        /// Only the raw args are used and adjustedArgs is ignored. One neck value and one femoral
        /// value drive both sides, and each foot value drives both the posterior tibial and the
        /// dorsalis pedis slot on its side.
        /// </summary>
        private void OnPulsesChangedFromService(object sender, PulseEventArgs args, PulseEventArgs adjustedArgs)
        {
            if (_circulationControl == null) return;

            _circulationControl[Circulation.PulseType.NeckLeft]              = ConvertPulseStrength(args.PulseNeck);
            _circulationControl[Circulation.PulseType.NeckRight]             = ConvertPulseStrength(args.PulseNeck);
            _circulationControl[Circulation.PulseType.FemoralisLeft]         = ConvertPulseStrength(args.PulseFemoral);
            _circulationControl[Circulation.PulseType.FemoralisRight]        = ConvertPulseStrength(args.PulseFemoral);
            _circulationControl[Circulation.PulseType.RadialisLeft]          = ConvertPulseStrength(args.PulseLeftHand);
            _circulationControl[Circulation.PulseType.RadialisRight]         = ConvertPulseStrength(args.PulseRightHand);
            _circulationControl[Circulation.PulseType.BrachialisLeft]        = ConvertPulseStrength(args.PulseLeftArm);
            _circulationControl[Circulation.PulseType.PoplitealisLeft]       = ConvertPulseStrength(args.PulseLeftLeg);
            _circulationControl[Circulation.PulseType.PoplitealisRight]      = ConvertPulseStrength(args.PulseRightLeg);
            _circulationControl[Circulation.PulseType.PosteriorTibialisLeft]  = ConvertPulseStrength(args.PulseLeftFoot);
            _circulationControl[Circulation.PulseType.PosteriorTibialisRight] = ConvertPulseStrength(args.PulseRightFoot);
            _circulationControl[Circulation.PulseType.DorsalisPedisLeft]     = ConvertPulseStrength(args.PulseLeftFoot);
            _circulationControl[Circulation.PulseType.DorsalisPedisRight]    = ConvertPulseStrength(args.PulseRightFoot);
        }

        private void OnHeartRateChangedFromService(double heartRate)
        {
            HeartRate = heartRate;
        }

        private void OnSecretionsChangedFromService(SecretionsEventArgs args)
        {
            SecretionEars  = args.SecretionEarsEnabled;
            SecretionEyes  = args.SecretionEyesEnabled;
            SecretionNose  = args.SecretionNoseEnabled;
            SecretionMouth = args.SecretionMouthEnabled;
            SecretionFroth = args.SecretionFrothEnabled;
            SecretionSweat = args.SecretionSweatEnabled;

            // The urine entry is refreshed on every secretion event, and that refresh also
            // rebuilds the status list.
            UpdateUrineStatusFromService(args);
        }

        /// <summary>
        /// All twelve locations are replaced first and the list is rebuilt once at the end, not
        /// once per location.
        /// </summary>
        private void OnModelModeBleedingChangedFromService(ModelModeBleedingEventArgs args)
        {
            UpdateBleedingStatusItem("thorax", "Bleeding thorax", args.Thorax);
            UpdateBleedingStatusItem("neck", "Bleeding neck", args.Neck);
            UpdateBleedingStatusItem("head", "Bleeding head", args.Head);
            UpdateBleedingStatusItem("upperArm", "Bleeding u. arm", args.UpperArm);
            UpdateBleedingStatusItem("lowerArm", "Bleeding lo. arm", args.LowerArm);
            UpdateBleedingStatusItem("hand", "Bleeding hand", args.Hand);
            UpdateBleedingStatusItem("pelvis", "Bleeding pelvis", args.Pelvis);
            UpdateBleedingStatusItem("femur", "Bleeding femur", args.Femur);
            UpdateBleedingStatusItem("lowerLeg", "Bleeding lo. leg", args.LowerLeg);
            UpdateBleedingStatusItem("foot", "Bleeding foot", args.Foot);
            UpdateBleedingStatusItem("abdomen", "Bleeding abd.", args.Abdomen);
            UpdateBleedingStatusItem("retroperitoneal", "Bleeding retrop.", args.Retroperitoneal);

            UpdateStatusDisplay();
        }

        /// <summary>
        /// Every location starts with an empty amount and Green severity, so UpdateStatusDisplay
        /// hides it until an event assigns a colored bleeding type.
        /// </summary>
        private void InitializeBleedingStatusItems()
        {
            _bleedingStatusItems["thorax"]          = new StatusItem("Bleeding thorax", "",       BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["neck"]            = new StatusItem("Bleeding neck", "",         BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["head"]            = new StatusItem("Bleeding head", "",         BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["upperArm"]        = new StatusItem("Bleeding u. arm", "",       BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["lowerArm"]        = new StatusItem("Bleeding lo. arm", "",      BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["hand"]            = new StatusItem("Bleeding hand", "",         BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["pelvis"]          = new StatusItem("Bleeding pelvis", "",       BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["femur"]           = new StatusItem("Bleeding femur", "",        BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["lowerLeg"]        = new StatusItem("Bleeding lo. leg", "",      BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["foot"]            = new StatusItem("Bleeding foot", "",         BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["abdomen"]         = new StatusItem("Bleeding abd.", "",         BleedingUnit, SeverityLevel.Green);
            _bleedingStatusItems["retroperitoneal"] = new StatusItem("Bleeding retrop.", "",      BleedingUnit, SeverityLevel.Green);
        }

        private void UpdateBleedingStatusItem(string key, string displayName, ModelModeBleedingEventArgs.BleedingLocation location)
        {
            // N0 rounds to a whole number with group separators in the current culture, for
            // example 152.6 becomes "153" and 1234 becomes "1,234" under en-US.
            var amount = location.RatePerMinute.ToString("N0");
            // The type string picks a translated suffix and a severity. An unknown type gives an
            // empty suffix and Green, so that location drops out of the list.
            var (bleedingTypeDisplay, severity) = GetBleedingDisplayNameAndSeverity(location.BleedingType);
            var displayDeviceId           = $"{displayName} {bleedingTypeDisplay}";
            var timestamp                 = DateTime.Now.Ticks;

            // Assigning through the indexer replaces the entry for the key, and the current local
            // time in ticks goes into the new item.
            _bleedingStatusItems[key] = new StatusItem(displayDeviceId, amount, BleedingUnit, severity, timestamp);
        }

        private void UpdateUrineStatusFromService(SecretionsEventArgs args)
        {
            // A null flow type is treated as "none" before it is translated.
            var urineType      = args.UrineFlowType ?? "none";
            // Rounds to the nearest multiple of 5: 237 gives 47.4, then 47, then 235. Math.Round
            // rounds halves to even by default, so 62.5 gives 12.5, then 12, then 60.
            var urineVolume    = (int)(Math.Round(args.BagUrineVolume / 5.0) * 5.0);
            // Starts with ". " so the bag volume reads as a second sentence after the translated
            // flow type.
            var bagUrineVolume = $". {urineVolume} {Translator.gettextTranslate("mlInBag")}";
            var urineTypeText  = Translator.gettextTranslate(urineType) + bagUrineVolume;
            var timestamp      = DateTime.Now.Ticks;

            // Always Blue, so UpdateStatusDisplay places it in the last group.
            _urineFlowStatusItem = new StatusItem("Urine flow", urineTypeText, "", SeverityLevel.Blue, timestamp);

            UpdateStatusDisplay();
        }

        #region Private methods

        /// <summary>
        /// Any pulse value outside the four listed cases shows as Normal instead of failing.
        /// </summary>
        private static Circulation.PulseStrengthType ConvertPulseStrength(PulseEnum pulse)
        {
            switch (pulse)
            {
                case PulseEnum.Absent:  return Circulation.PulseStrengthType.Absent;
                case PulseEnum.Weak:    return Circulation.PulseStrengthType.Weak;
                case PulseEnum.Normal:  return Circulation.PulseStrengthType.Normal;
                case PulseEnum.Pounding:return Circulation.PulseStrengthType.Pounding;
                default:                return Circulation.PulseStrengthType.Normal;
            }
        }

        /// <summary>
        /// Returns the translated abbreviation and its severity. Arterial and all internal kinds
        /// are Red and venous is Orange. "none" and unrecognized strings are both Green, which
        /// keeps them out of the list.
        /// </summary>
        private static (string, SeverityLevel) GetBleedingDisplayNameAndSeverity(string bleedingType)
        {
            switch (bleedingType)
            {
                case "none":               return (Translator.gettextTranslate("None"), SeverityLevel.Green);
                case "arterial":           return (Translator.gettextTranslate("art."), SeverityLevel.Red);
                case "venous":             return (Translator.gettextTranslate("ven."), SeverityLevel.Orange);
                case "internal":           return (Translator.gettextTranslate("int."), SeverityLevel.Red);
                case "internalVenous":     return (Translator.gettextTranslate("int. ven."), SeverityLevel.Red);
                case "internalArterial":   return (Translator.gettextTranslate("int. art."), SeverityLevel.Red);
                default:                   return ("", SeverityLevel.Green);
            }
        }

        /// <summary>
        /// Left and right ears and eyes share one flag each, and one sweat flag drives four slots.
        /// All eleven slots are written on every call.
        /// </summary>
        private void UpdateFluidsControl()
        {
            if (_fluidsControl == null) return;

            _fluidsControl[Fluids.SecretionType.EarLeft]  = SecretionEars;
            _fluidsControl[Fluids.SecretionType.EarRight] = SecretionEars;
            _fluidsControl[Fluids.SecretionType.EyeLeft]  = SecretionEyes;
            _fluidsControl[Fluids.SecretionType.EyeRight] = SecretionEyes;
            _fluidsControl[Fluids.SecretionType.Nose]     = SecretionNose;
            _fluidsControl[Fluids.SecretionType.Mouth]    = SecretionMouth;
            _fluidsControl[Fluids.SecretionType.Froth]    = SecretionFroth;
            _fluidsControl[Fluids.SecretionType.Sweat1]   = SecretionSweat;
            _fluidsControl[Fluids.SecretionType.Sweat2]   = SecretionSweat;
            _fluidsControl[Fluids.SecretionType.Sweat3]   = SecretionSweat;
            _fluidsControl[Fluids.SecretionType.Sweat4]   = SecretionSweat;
        }

        /// <summary>
        /// Orders the list as red bleeding first, then orange bleeding, then the urine entry. Each
        /// group is sorted by StatusItem's own comparison.
        /// </summary>
        private void UpdateStatusDisplay()
        {
            if (!_initialized) return;

            var redItems    = new List<StatusItem>();
            var orangeItems = new List<StatusItem>();
            var otherItems  = new List<StatusItem>();

            foreach (var item in _bleedingStatusItems.Values)
            {
                // Green entries are skipped here, and any severity other than Red or Orange falls
                // through the switch and is dropped too.
                if (item.Severity == SeverityLevel.Green) continue;
                switch (item.Severity)
                {
                    case SeverityLevel.Red:    redItems.Add(item); break;
                    case SeverityLevel.Orange: orangeItems.Add(item); break;
                }
            }

            // The urine entry is added whatever its severity, so it always appears, below every
            // bleeding entry.
            otherItems.Add(_urineFlowStatusItem);

            redItems.Sort();
            orangeItems.Sort();
            otherItems.Sort();

            // The list is cleared and refilled rather than compared, so bound views get a reset
            // followed by one add per item.
            StatusItems.Clear();
            foreach (var item in redItems) StatusItems.Add(item);
            foreach (var item in orangeItems) StatusItems.Add(item);
            foreach (var item in otherItems) StatusItems.Add(item);
        }

        #endregion
    }
}
