/*
 * Mirrors five simulator services (circulation, bleeding, convulsion, secretion and misc) into
 * bindable properties, and sends the user's edits back to those services.
 * UpdateGUIFromCapabilities reads the manikin's capability model first: it decides which controls
 * are visible, fills the choice lists and sets the slider ranges. Only then does it ask every
 * service to replay its current state through its Changed events. Each event handler writes
 * properties while settingFromServer is true, and setters that check that flag skip the service
 * call, so a value received from the server is not sent straight back. Pulse values go through the
 * slider mapping (slider = 4 − enum value) and a per-manikin allowed-value check before they are
 * sent.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Windows.Input;
using Lleap.Ui.Base.Tools;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using System.Windows;
using NetClientLib;
using SapsCommonResources;
using Lleap.EventHub.Handler;


using NetDataLib;
using SimulatorService;
using SimulatorService.Events;
using SimulatorService.EventArgTypes;
using SimulatorService.Circulation;
using FensaRel.CirculationAndFluidsStandardMode;
using ManikinCapabilitiesHelperCsNet;



namespace FensaRel
{
    /// <summary>
    /// View model for the circulation and fluids panel, built on Base_VM for NotifyPropertyChanged.
    /// Most properties fall into three groups: values sent to a service, visibility flags driven by
    /// manikin capabilities, and min/max ranges taken from capability ranges.
    /// </summary>
    public class Circulation_FluidsViewModel : Base_VM
    {


        /// <summary>
        /// Font size used instead of the default 12 when the locale is zh, ko or ja;
        /// HandleSpecificLanguageFontSizes applies it from the constructor.
        /// </summary>
        private const int SpecialLanguageFontSize = 18;

        /// <summary>
        /// Services come from SimulatorServiceFactory in the constructor. The constructor
        /// subscribes to events on all five and also dereferences them without a null check, while
        /// most setters call them through ?. so that a missing service makes the call a no-op.
        /// </summary>
        private readonly SimulatorService.CirculationService circulationService;
        private readonly SimulatorService.BleedingService bleedingService;
        private readonly SimulatorService.ConvulsionService convulsionService;
        private readonly SimulatorService.SecretionService secretionService;
        private readonly SimulatorService.MiscService miscService;

        #region Backing Variables

        /// <summary>
        /// Both stay unset until UpdateGUIFromCapabilities runs. The pulse slider setters
        /// dereference currentCapabilities, so those setters must not run before that call.
        /// </summary>
        protected ManikinNameEnum currentManikin;
        protected ManikinCapabilitiesModel currentCapabilities;
        /// <summary>
        /// Starting from default pulse args gives the sliders and the first pulse menu headers a
        /// value to read before the first PulsesChanged event arrives.
        /// </summary>
        private PulseEventArgs currentPulses = PulseEventArgs.CreateDefaultPulseEventArgs();
        private PulseEventArgs currentAdjustedPulses = PulseEventArgs.CreateDefaultPulseEventArgs();

        private bool silencePulses = false;
        private bool enablePulseRules = true;
        private bool pulseSliderVisibility = true;
        private bool pulseMenuVisibility = false;
        private double rightFootSliderValue = 0;
        private double rightHandSliderValue = 0;
        private double torsoSliderValue = 0;
        private double leftHandSliderValue = 0;
        private double leftFootSliderValue = 0;
        private double umbilicalSliderValue = 0;
        private double rightFootSliderMinHeight = 0;
        private double rightHandSliderMinHeight = 0;
        private double torsoSliderMinHeight = 0;
        private double leftHandSliderMinHeight = 0;
        private double leftFootSliderMinHeight = 0;
        private double umbilicalSliderMinHeight = 0;
        private bool rightFootVisibility = true;
        private bool rightHandVisibility = true;
        private bool torsoVisibility = true;
        private bool leftHandVisibility = true;
        private bool leftFootVisibility = true;
        private bool umbilicalVisibility = true;
        private bool silencePulseVisibility = true;
        /// <summary>
        /// Default slider maximum; UpdatePulseGUI replaces it with the number of allowed pulse enum
        /// choices for the carotid pulse on the current manikin.
        /// </summary>
        private int pulseSlidersMaxValue = 4;
        /// <summary>
        /// Built once by InitializePulseMenu and refreshed in place by UpdatePulsesMenu; it stays
        /// null until the first UpdateGUIFromCapabilities call.
        /// </summary>
        private ObservableCollection<PulseMenuItem> pulseMenuItems;
        /// <summary>
        /// Guards InitializePulseMenu, so the pulse menu is built on the first capabilities update
        /// only and is not rebuilt for later manikins.
        /// </summary>
        private bool pulseMenuInitialized;

        private bool enableCapillaryRefill = false;
        private int capillarySternumSeconds = 0;
        private int capillaryLeftHandSeconds = 0;
        private bool linkedCapillaryRefill = true;
        /// <summary>
        /// Sternum minus left-hand refill time, captured from the service whenever
        /// LinkedCapillaryRefill is set; UpdateLinkedCapillaryRefill uses it to keep that gap when
        /// one side is edited.
        /// </summary>
        private double linkedCapillaryRefillDelta = 0;
        /// <summary>
        /// Capillary refill slider limits, filled from the manikin's Win32 capability ranges; the
        /// linked-refill clamping also reads them directly.
        /// </summary>
        private int capillarySternumMin;
        private int capillarySternumMax;
        private int capillaryLeftHandMin;
        private int capillaryLeftHandMax;
        private bool capillaryLinkVisibility = true;
        private bool enableCapillaryRefillVisibility = true;
        private bool capillaryRefillSternumVisibility = true;
        private bool capillaryRefillLeftHandVisibility = true;

        private int upperPortValue = 0;
        /// <summary>
        /// Set by the view while a port slider is dragged; bleeding events from the server do not
        /// overwrite the port value during that time.
        /// </summary>
        private bool upperPortDragging = false;
        private bool upperPortEnabled = false;
        private int lowerPortValue = 0;
        private bool lowerPortDragging = false;
        private bool lowerPortEnabled = false;
        private bool lowerPortIsVenous = true;
        private bool upperPortIsVenous = true;
        /// <summary>
        /// Text form of the blood flow last reported by the bleeding service.
        /// </summary>
        private string bleedingFlowText = "";
        /// <summary>
        /// Hardware bleeding rate factor; the server reports it as a long, and it is narrowed to
        /// int when applied.
        /// </summary>
        private int selectedBleedingFactor = 1;
        private int upperPortMin = 0;
        private int upperPortMax = 100;
        private int lowerPortMin = 0;
        private int lowerPortMax = 100;
        private bool bleedingBorderVisibility = true;
        private bool bleedingFlowVisibility = true;
        private bool upperPortVisibility = true;
        private bool upperBleedingSliderBackgroundVisibility = true;
        private bool upperPortComboVisibility = true;
        private bool upperPortCheckVisibility = true;
        private bool lowerPortVisibility = true;
        private bool lowerBleedingSliderBackgroundVisibility = true;
        private bool lowerPortComboVisibility = true;
        private bool lowerPortCheckVisibility = true;
        /// <summary>
        /// Default label; UpdateBleedingGUI swaps in a resource text for the Mama manikin variants.
        /// </summary>
        private string lowerPortCheckLabel = "Lower port";

        private bool secretionEyesEnabled = false;
        private bool secretionSweatEnabled = false;
        private bool secretionEarsEnabled = false;
        private bool secretionNoseEnabled = false;
        private bool secretionMouthEnabled = false;
        private bool secretionFrothEnabled = false;
        /// <summary>
        /// Starts at the string form of UrineFlowEnum.Null, the same value forced while froth
        /// secretion is on.
        /// </summary>
        private string selectedUrineFlowType = UrineFlowEnumToString(UrineFlowEnum.Null);
        public ObservableCollection<UrineFlowItem> UrineFlowChoices { get; private set; } = new ObservableCollection<UrineFlowItem>();
        private bool secretionsVisibility = true;
        private bool sweatVisibility = true;
        private bool earsVisibility = true;
        private bool eyesVisibility = true;
        private bool noseVisibility = true;
        private bool mouthVisibility = true;
        private bool frothVisibility = true;
        private bool urineVisibility = true;
        private bool secretionControlsEnabled = true;

        private bool fontanelleBulge = false;
        private bool enlargedLiver = false;
        private bool fontanelleVisibility = true;
        private bool enlargedLiverVisibility = true;

        private int seizureIntensityPercent = 0;
        private int seizureIntensityMin = 0;
        private int seizureIntensityMax = 100;
        private ConvulsionTypeEnum selectedConvulsionType = ConvulsionTypeEnum.None;
        public ObservableCollection<ConvulsionTypeItem> ConvulsionTypes { get; private set; } = new ObservableCollection<ConvulsionTypeItem>();
        /// <summary>
        /// Torso motion is stored as the integer mapped from the capability enum map, not as an
        /// enum, and is passed as a percent to the convulsion service.
        /// </summary>
        private int selectedTorsoMotion = 0;
        public ObservableCollection<TorsoMotionItem> TorsoMotionItems { get; private set; } = new ObservableCollection<TorsoMotionItem>();
        private MuscleToneTypeEnum selectedMuscleTone = MuscleToneTypeEnum.Flaccid;
        public ObservableCollection<MuscleToneItem> MuscleToneItems { get; private set; } = new ObservableCollection<MuscleToneItem>();
        private bool limpHeadActive = false;
        private bool headSeizureActive = false;
        private bool eyeSeizureActive = false;
        private bool convulsionTypeVisibility = true;
        private bool torsoMotionVisibility = true;
        private bool muscleToneVisibility = true;
        private bool seizureIntensityVisibility = true;
        private bool limpHeadVisibility = true;
        private bool headSeizureVisibility = true;
        private bool eyeSeizureVisibility = true;

        /// <summary>
        /// Bound font size for the panel; HandleSpecificLanguageFontSizes may raise it to
        /// SpecialLanguageFontSize.
        /// </summary>
        private int fontSize = 12;
        #endregion Backing Variables

        #region Public Properties

        /// <summary>
        /// True only while a server event handler is copying values into properties. Setters that
        /// check it skip their service call so the update does not loop back; the handlers set it
        /// back to false afterwards.
        /// </summary>
        public bool settingFromServer {
            get;
            private set;
        } = false;

        //
        // Circulation
        //
        public PulseEventArgs CurrentPulses {
            get { return currentPulses; }
            // Replacing the raw pulse snapshot recomputes all six slider values from it. The
            // slider setters run inside this call, and it is reached from the server handler while
            // settingFromServer is true, so they do not send pulses back.
            set {
                currentPulses = value;
                NotifyPropertyChanged("CurrentPulses");
                UpdatePulseSliderValues();
            }
        }

        /// <summary>
        /// Adjusted pulses drive the slider minimum heights, not the slider values; each body area
        /// is recomputed through UpdatePulseSliderAdjustedValues.
        /// </summary>
        public PulseEventArgs CurrentAdjustedPulses {
            get { return currentAdjustedPulses; }
            set {
                currentAdjustedPulses = value;
                NotifyPropertyChanged("CurrentAdjustedPulses");
                UpdatePulseSliderAdjustedValues();
            }
        }

        public bool SilencePulses {
            get { return silencePulses; }
            // Applies a local change or a server change; only a local change is forwarded to the
            // circulation service.
            set {
                silencePulses = value;
                if (!settingFromServer)
                {
                    circulationService?.SetSilencePulses(value);
                }
                NotifyPropertyChanged("SilencePulses");
            }
        }

        public bool EnablePulseRules {
            get { return enablePulseRules; }
            // Toggling pulse rules switches the panel between the pulse sliders (rules on) and the
            // pulse menu (rules off) through UpdatePulseRulesVisibility.
            set {
                enablePulseRules = value;
                if (!settingFromServer)
                {
                    circulationService?.SetPulseRulesEnabled(value);
                }
                UpdatePulseRulesVisibility();
                NotifyPropertyChanged("EnablePulseRules");
            }
        }

        public bool PulseSliderVisibility {
            get { return pulseSliderVisibility; }
            set {
                pulseSliderVisibility = value;
                NotifyPropertyChanged("PulseSliderVisibility");
            }
        }

        public bool PulseMenuVisibility {
            get { return pulseMenuVisibility; }
            set {
                pulseMenuVisibility = value;
                NotifyPropertyChanged("PulseMenuVisibility");
            }
        }

        /// <summary>
        /// The right-foot slider covers two capabilities. A manikin may have a foot pulse, an ankle
        /// pulse or both, and each one present gets its own SetPulseValues call. SetPulseValues
        /// takes twelve positional pulses in this order: carotid, heart, radial, left ankle, right
        /// ankle, left foot, right foot, left wrist, right wrist, left hand, right hand, umbilical;
        /// every null leaves that pulse unchanged.
        /// </summary>
        public double RightFootSliderValue {
            get { return rightFootSliderValue; }
            set {
                rightFootSliderValue = value;
                if (!settingFromServer)
                {
                    // Slot 7 (right foot) is sent only if the manikin has the foot feature.
                    // ConvertFromSliderToPulse falls back to the current right-foot pulse when the
                    // slider value maps to a value that is not allowed.
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueRightLegRightFoot, currentManikin))
                    {
                        circulationService.SetPulseValues(null, null, null, null, null, null, ConvertFromSliderToPulse(RightFootSliderValue, CurrentPulses.PulseRightFoot, AllResponsesEnum.PulseValueRightLegRightFoot), null, null, null, null, null);
                    }
                    // The ankle value is sent in slot 5, and its fallback is still the current
                    // foot pulse, so one slider value can resolve differently for the two
                    // capabilities.
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueRightLegAnkle, currentManikin))
                    {
                        circulationService.SetPulseValues(null, null, null, null, ConvertFromSliderToPulse(RightFootSliderValue, CurrentPulses.PulseRightFoot, AllResponsesEnum.PulseValueRightLegAnkle), null, null, null, null, null, null, null);
                    }
                }
                NotifyPropertyChanged("RightFootSliderValue");
            }
        }
        /// <summary>
        /// Same pattern as the right foot: the right hand goes to slot 11 and the right wrist to
        /// slot 9, each only when the manikin has that feature.
        /// </summary>
        public double RightHandSliderValue {
            get { return rightHandSliderValue; }
            set {
                rightHandSliderValue = value;
                if (!settingFromServer)
                {
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueRightArmRightHand, currentManikin))
                    {
                        circulationService.SetPulseValues(null, null, null, null, null, null, null, null, null, null, ConvertFromSliderToPulse(RightHandSliderValue, CurrentPulses.PulseRightHand, AllResponsesEnum.PulseValueRightArmRightHand), null);
                    }
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueRightArmWrist, currentManikin))
                    {
                        circulationService.SetPulseValues(null, null, null, null, null, null, null, null, ConvertFromSliderToPulse(RightHandSliderValue, CurrentPulses.PulseRightHand, AllResponsesEnum.PulseValueRightArmWrist), null, null, null);
                    }
                }
                NotifyPropertyChanged("RightHandSliderValue");
            }
        }

        /// <summary>
        /// The torso slider may send up to three central pulses (carotid, heart, radial, slots 1 to
        /// 3), each checked separately against the manikin and the allowed values.
        /// </summary>
        public double TorsoSliderValue {
            get { return torsoSliderValue; }
            set {
                torsoSliderValue = value;
                if (!settingFromServer)
                {
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueCentralCarotid, currentManikin))
                    {
                        circulationService.SetPulseValues(ConvertFromSliderToPulse(TorsoSliderValue, CurrentPulses.PulseCentral, AllResponsesEnum.PulseValueCentralCarotid), null, null, null, null, null, null, null, null, null, null, null);
                    }
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueCentralHeart, currentManikin))
                    {
                        circulationService.SetPulseValues(null, ConvertFromSliderToPulse(TorsoSliderValue, CurrentPulses.PulseCentral, AllResponsesEnum.PulseValueCentralHeart), null, null, null, null, null, null, null, null, null, null);
                    }
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueCentralRadial, currentManikin))
                    {
                        circulationService.SetPulseValues(null, null, ConvertFromSliderToPulse(TorsoSliderValue, CurrentPulses.PulseCentral, AllResponsesEnum.PulseValueCentralRadial), null, null, null, null, null, null, null, null, null);
                    }
                }
                NotifyPropertyChanged("TorsoSliderValue");
            }
        }
        /// <summary>
        /// The left hand goes to slot 10 and the left wrist to slot 8, with the current left-hand
        /// pulse as the fallback for both.
        /// </summary>
        public double LeftHandSliderValue {
            get { return leftHandSliderValue; }
            set {
                leftHandSliderValue = value;
                if (!settingFromServer)
                {
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueLeftArmLeftHand, currentManikin))
                    {
                        circulationService.SetPulseValues(null,null,null,null,null,null,null,null,null,ConvertFromSliderToPulse(LeftHandSliderValue, CurrentPulses.PulseLeftHand, AllResponsesEnum.PulseValueLeftArmLeftHand), null,null);
                    }
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueLeftArmWrist, currentManikin))
                    {
                        circulationService.SetPulseValues(null,null,null,null,null,null,null, ConvertFromSliderToPulse(LeftHandSliderValue, CurrentPulses.PulseLeftHand, AllResponsesEnum.PulseValueLeftArmWrist), null, null, null, null);
                    }
                }
                NotifyPropertyChanged("LeftHandSliderValue");
            }
        }
        /// <summary>
        /// The left foot goes to slot 6 and the left ankle to slot 4, with the current left-foot
        /// pulse as the fallback for both.
        /// </summary>
        public double LeftFootSliderValue {
            get { return leftFootSliderValue; }
            set {
                leftFootSliderValue = value;
                if (!settingFromServer)
                {
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueLeftLegLeftFoot, currentManikin))
                    {
                        circulationService.SetPulseValues(null,null,null,null,null,ConvertFromSliderToPulse(LeftFootSliderValue, CurrentPulses.PulseLeftFoot, AllResponsesEnum.PulseValueLeftLegLeftFoot), null,null,null,null,null,null);
                    }
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueLeftLegAnkle, currentManikin))
                    {
                        circulationService.SetPulseValues(null,null,null,ConvertFromSliderToPulse(LeftFootSliderValue, CurrentPulses.PulseLeftFoot, AllResponsesEnum.PulseValueLeftLegAnkle), null,null,null,null,null,null,null,null);
                    }
                }
                NotifyPropertyChanged("LeftFootSliderValue");
            }
        }
        /// <summary>
        /// The umbilical pulse has a single capability and fills the last of the twelve
        /// SetPulseValues slots.
        /// </summary>
        public double UmbilicalSliderValue {
            get { return umbilicalSliderValue; }
            set {
                umbilicalSliderValue = value;
                if (!settingFromServer)
                {
                    if (currentCapabilities.HasFeature(AllResponsesEnum.PulseValueUmbilical, currentManikin))
                    {
                        circulationService.SetPulseValues(null, null, null, null, null, null, null, null, null, null, null,
                            ConvertFromSliderToPulse(UmbilicalSliderValue, CurrentPulses.PulseUmbilical, AllResponsesEnum.PulseValueUmbilical));
                    }
                }
                NotifyPropertyChanged("UmbilicalSliderValue");
            }
        }

        /// <summary>
        /// Minimum heights come from the adjusted pulses through the same 4 − value slider mapping
        /// as the slider values.
        /// </summary>
        public double RightFootSliderMinHeight {
            get { return rightFootSliderMinHeight; }
            set{
                rightFootSliderMinHeight = value;
                NotifyPropertyChanged("RightFootSliderMinHeight");
            }
        }
        public double RightHandSliderMinHeight {
            get { return rightHandSliderMinHeight; }
            set{
                rightHandSliderMinHeight = value;
                NotifyPropertyChanged("RightHandSliderMinHeight");
            }
        }
        public double TorsoSliderMinHeight {
            get { return torsoSliderMinHeight; }
            set{
                torsoSliderMinHeight = value;
                NotifyPropertyChanged("TorsoSliderMinHeight");
            }
        }
        public double LeftHandSliderMinHeight {
            get { return leftHandSliderMinHeight; }
            set{
                leftHandSliderMinHeight = value;
                NotifyPropertyChanged("LeftHandSliderMinHeight");
            }
        }
        public double LeftFootSliderMinHeight {
            get { return leftFootSliderMinHeight; }
            set{
                leftFootSliderMinHeight = value;
                NotifyPropertyChanged("LeftFootSliderMinHeight");
            }
        }
        public double UmbilicalSliderMinHeight {
            get { return umbilicalSliderMinHeight; }
            set{
                umbilicalSliderMinHeight = value;
                NotifyPropertyChanged("UmbilicalSliderMinHeight");
            }
        }

        public bool RightFootVisibility{
            get { return rightFootVisibility; }
            set{
                rightFootVisibility = value;
                NotifyPropertyChanged("RightFootVisibility");
            }
        }
        public bool RightHandVisibility{
            get { return rightHandVisibility; }
            set{
                rightHandVisibility = value;
                NotifyPropertyChanged("RightHandVisibility");
            }
        }
        public bool TorsoVisibility{
            get { return torsoVisibility; }
            set{
                torsoVisibility = value;
                NotifyPropertyChanged("TorsoVisibility");
            }
        }
        public bool LeftHandVisibility{
            get { return leftHandVisibility; }
            set{
                leftHandVisibility = value;
                NotifyPropertyChanged("LeftHandVisibility");
            }
        }
        public bool LeftFootVisibility{
            get { return leftFootVisibility; }
            set{
                leftFootVisibility = value;
                NotifyPropertyChanged("LeftFootVisibility");
            }
        }
        public bool UmbilicalVisibility{
            get { return umbilicalVisibility; }
            set{
                umbilicalVisibility = value;
                NotifyPropertyChanged("UmbilicalVisibility");
            }
        }
        public bool SilencePulseVisibility{
            get { return silencePulseVisibility; }
            set{
                silencePulseVisibility = value;
                NotifyPropertyChanged("SilencePulseVisibility");
            }
        }

        /// <summary>
        /// Upper bound of the pulse sliders; it equals the count of allowed carotid pulse choices.
        /// </summary>
        public int PulseSlidersMaxValue {
            get { return pulseSlidersMaxValue; }
            set {
                pulseSlidersMaxValue = value;
                NotifyPropertyChanged("PulseSlidersMaxValue");
            }
        }

        public ObservableCollection<PulseMenuItem> PulseMenuItems {
            get { return pulseMenuItems; }
            set {
                pulseMenuItems = value;
                NotifyPropertyChanged("PulseMenuItems");
            }
        }

        /// <summary>
        /// Bound to the pulse menu; only PulseSubMenuItem parameters trigger a pulse change.
        /// </summary>
        public ICommand PulseMenuItemClickCommand {
            get;
            private set;
        }

        //
        // Capillary refill
        // 
        public bool EnableCapillaryRefill {
            get {
                return enableCapillaryRefill;
            }
            // Enabling refill also changes CapillaryRefillControlsEnabled, which is derived from
            // the same field, so both names are notified.
            set {
                enableCapillaryRefill = value;
                if (!settingFromServer)
                {
                    circulationService?.SetCapillaryRefillTimeEnabled(value);
                }
                NotifyPropertyChanged("EnableCapillaryRefill");
                NotifyPropertyChanged("CapillaryRefillControlsEnabled");
            }
        }

        public bool CapillaryRefillControlsEnabled {
            get {
                return enableCapillaryRefill;
            }
        }

        public int CapillarySternumSeconds {
            get {
                return capillarySternumSeconds;
            }
            // A local sternum edit is sent, and when the two times are linked the left-hand time
            // is also sent so the stored gap is kept. Server updates skip both steps.
            set {
                capillarySternumSeconds = value;
                if (!settingFromServer) {
                    circulationService?.SetCapillaryRefillTimeSternum(value);
                    if (linkedCapillaryRefill) {
                        UpdateLinkedCapillaryRefill(value, true);
                    }
                }
                NotifyPropertyChanged("CapillarySternumSeconds");
            }
        }

        public int CapillaryLeftHandSeconds {
            get {
                return capillaryLeftHandSeconds;
            }
            // Mirror of the sternum setter: a local left-hand edit drives the sternum value
            // through UpdateLinkedCapillaryRefill when linked.
            set {
                capillaryLeftHandSeconds = value;
                if (!settingFromServer) {
                    circulationService?.SetCapillaryRefillTimeLeftHand(value);
                    if (linkedCapillaryRefill) {
                        UpdateLinkedCapillaryRefill(value, false);
                    }
                }
                NotifyPropertyChanged("CapillaryLeftHandSeconds");
            }
        }

        public bool LinkedCapillaryRefill {
            get {
                return linkedCapillaryRefill;
            }
            // Each toggle re-captures the gap from the service's current times. For example,
            // sternum 5 and left hand 3 give a delta of 2, which later linked edits preserve. The
            // service is used here without a null check.
            set {
                linkedCapillaryRefill = value;
                linkedCapillaryRefillDelta = circulationService.CapillaryRefillTimeSternum - circulationService.CapillaryRefillTimeLeftHand;

                NotifyPropertyChanged("LinkedCapillaryRefill");
                NotifyPropertyChanged("InvertedLinkedCapillaryRefill");
            }
        }

        /// <summary>
        /// Inverse of the link flag, so the view can bind the opposite state without a converter.
        /// </summary>
        public bool InvertedLinkedCapillaryRefill {
            get {
                return !linkedCapillaryRefill;
            }
        }

        public int CapillarySternumMin {
            get {
                return capillarySternumMin;
            }
            set {
                capillarySternumMin = value;
                NotifyPropertyChanged("CapillarySternumMin");
            }
        }

        public int CapillarySternumMax {
            get {
                return capillarySternumMax;
            }
            set {
                capillarySternumMax = value;
                NotifyPropertyChanged("CapillarySternumMax");
            }
        }

        public int CapillaryLeftHandMin {
            get {
                return capillaryLeftHandMin;
            }
            set {
                capillaryLeftHandMin = value;
                NotifyPropertyChanged("CapillaryLeftHandMin");
            }
        }

        public int CapillaryLeftHandMax {
            get {
                return capillaryLeftHandMax;
            }
            set {
                capillaryLeftHandMax = value;
                NotifyPropertyChanged("CapillaryLeftHandMax");
            }
        }

        public bool CapillaryLinkVisibility {
            get { return capillaryLinkVisibility; }
            set {
                capillaryLinkVisibility = value;
                NotifyPropertyChanged("CapillaryLinkVisibility");
            }
        }
        public bool EnableCapillaryRefillVisibility {
            get { return enableCapillaryRefillVisibility; }
            set {
                enableCapillaryRefillVisibility = value;
                NotifyPropertyChanged("EnableCapillaryRefillVisibility");
            }
        }
        public bool CapillaryRefillSternumVisibility {
            get { return capillaryRefillSternumVisibility; }
            set {
                capillaryRefillSternumVisibility = value;
                NotifyPropertyChanged("CapillaryRefillSternumVisibility");
            }
        }
        public bool CapillaryRefillLeftHandVisibility {
            get { return capillaryRefillLeftHandVisibility; }
            set {
                capillaryRefillLeftHandVisibility = value;
                NotifyPropertyChanged("CapillaryRefillLeftHandVisibility");
            }
        }

        //
        // Bleeding
        // 
        public int UpperPortValue {
            get {
                return upperPortValue;
            }
            // Updates only the display while dragging; SendUpperPortValue is what transmits the
            // value.
            set {
                upperPortValue = value;
                NotifyPropertyChanged("UpperPortValue");
                NotifyPropertyChanged("UpperPortValueText");
            }
        }

        public string UpperPortValueText {
            get {
                return UpperPortValue.ToString();
            }
        }

        public bool UpperPortDragging {
            get {
                return upperPortDragging;
            }
            set {
                upperPortDragging = value;
                NotifyPropertyChanged("UpperPortDragging");
            }
        }

        /// <summary>
        /// Sends the current upper port value in slot 4 of SetBleedingValues. The order of the
        /// slots is: lower enabled, upper enabled, lower value, upper value, lower venous, upper
        /// venous, then six unused ones here.
        /// </summary>
        public void SendUpperPortValue() {
            bleedingService?.SetBleedingValues(null, null, null, UpperPortValue, null, null, null, null, null, null, null, null);
        }

        public bool UpperPortEnabled {
            get {
                return upperPortEnabled;
            }
            set {
                upperPortEnabled = value;
                if (!settingFromServer) {
                    bleedingService?.SetBleedingValues(null, value, null, null, null, null, null, null, null, null, null, null);
                }
                NotifyPropertyChanged("UpperPortEnabled");
            }
        }

        public int LowerPortValue {
            get {
                return lowerPortValue;
            }
            set {
                lowerPortValue = value;
                NotifyPropertyChanged("LowerPortValue");
                NotifyPropertyChanged("LowerPortValueText");
            }
        }

        public string LowerPortValueText {
            get {
                return LowerPortValue.ToString();
            }
        }

        public bool LowerPortDragging {
            get {
                return lowerPortDragging;
            }
            set {
                lowerPortDragging = value;
                NotifyPropertyChanged("LowerPortDragging");
            }
        }

        /// <summary>
        /// Sends the current lower port value in slot 3; the view calls it separately from setting
        /// LowerPortValue.
        /// </summary>
        public void SendLowerPortValue() {
            bleedingService?.SetBleedingValues(null, null, LowerPortValue, null, null, null, null, null, null, null, null, null);
        }

        public bool LowerPortEnabled {
            get {
                return lowerPortEnabled;
            }
            set {
                lowerPortEnabled = value;
                if (!settingFromServer) {
                  bleedingService?.SetBleedingValues(value, null, null, null, null, null, null, null, null, null, null, null);
                }
                NotifyPropertyChanged("LowerPortEnabled");
            }
        }

        public bool LowerPortIsVenous {
            get {
                return lowerPortIsVenous;
            }
            set {
                lowerPortIsVenous = value;
                if (!settingFromServer) {
                    bleedingService?.SetBleedingValues(null, null, null, null, value, null, null, null, null, null, null, null);
                }
                NotifyPropertyChanged("LowerPortIsVenous");
            }
        }

        public bool UpperPortIsVenous {
            get {
                return upperPortIsVenous;
            }
            set {
                upperPortIsVenous = value;
                if (!settingFromServer) {
                    bleedingService?.SetBleedingValues(null, null, null, null, null, value, null, null, null, null, null, null);
                }
                NotifyPropertyChanged("UpperPortIsVenous");
            }
        }

        public string BleedingFlowText {
            get {
                return bleedingFlowText;
            }
            set {
                bleedingFlowText = value;
                NotifyPropertyChanged("BleedingFlowText");
            }
        }

        /// <summary>
        /// Forwards the hardware rate factor only for local edits; server updates arrive through
        /// Instance_BleedingFactorChangedFromServer.
        /// </summary>
        public int SelectedBleedingFactor {
            get {
                return selectedBleedingFactor;
            }
            set {
                selectedBleedingFactor = value;
                if (!settingFromServer) {
                    bleedingService?.SetBleedingRateHardwareFactor(value);
                }
                NotifyPropertyChanged("SelectedBleedingFactor");
            }
        }

        public int UpperPortMin {
            get {
                return upperPortMin;
            }
            set {
                upperPortMin = value;
                NotifyPropertyChanged("UpperPortMin");
            }
        }

        public int UpperPortMax {
            get {
                return upperPortMax;
            }
            set {
                upperPortMax = value;
                NotifyPropertyChanged("UpperPortMax");
            }
        }

        public int LowerPortMin {
            get {
                return lowerPortMin;
            }
            set {
                lowerPortMin = value;
                NotifyPropertyChanged("LowerPortMin");
            }
        }

        public int LowerPortMax {
            get {
                return lowerPortMax;
            }
            set {
                lowerPortMax = value;
                NotifyPropertyChanged("LowerPortMax");
            }
        }

        public bool BleedingBorderVisibility {
            get { return bleedingBorderVisibility; }
            set{
                bleedingBorderVisibility = value;
                NotifyPropertyChanged("BleedingBorderVisibility");
            }
        }
        public bool BleedingFlowVisibility {
            get { return bleedingFlowVisibility; }
            set{
                bleedingFlowVisibility = value;
                NotifyPropertyChanged("BleedingFlowVisibility");
            }
        }
        public bool UpperPortVisibility {
            get { return upperPortVisibility; }
            set{
                upperPortVisibility = value;
                NotifyPropertyChanged("UpperPortVisibility");
            }
        }
        public bool UpperBleedingSliderBackgroundVisibility {
            get { return upperBleedingSliderBackgroundVisibility; }
            set{
                upperBleedingSliderBackgroundVisibility = value;
                NotifyPropertyChanged("UpperBleedingSliderBackgroundVisibility");
            }
        }
        public bool UpperPortComboVisibility {
            get { return upperPortComboVisibility; }
            set{
                upperPortComboVisibility = value;
                NotifyPropertyChanged("UpperPortComboVisibility");
            }
        }
        public bool UpperPortCheckVisibility {
            get { return upperPortCheckVisibility; }
            set{
                upperPortCheckVisibility = value;
                NotifyPropertyChanged("UpperPortCheckVisibility");
            }
        }
        public bool LowerPortVisibility {
            get { return lowerPortVisibility; }
            set{
                lowerPortVisibility = value;
                NotifyPropertyChanged("LowerPortVisibility");
            }
        }
        public bool LowerBleedingSliderBackgroundVisibility {
            get { return lowerBleedingSliderBackgroundVisibility; }
            set{
                lowerBleedingSliderBackgroundVisibility = value;
                NotifyPropertyChanged("LowerBleedingSliderBackgroundVisibility");
            }
        }
        public bool LowerPortComboVisibility {
            get { return lowerPortComboVisibility; }
            set{
                lowerPortComboVisibility = value;
                NotifyPropertyChanged("LowerPortComboVisibility");
            }
        }
        public bool LowerPortCheckVisibility {
            get { return lowerPortCheckVisibility; }
            set{
                lowerPortCheckVisibility = value;
                NotifyPropertyChanged("LowerPortCheckVisibility");
            }
        }
        public string LowerPortCheckLabel {
            get { return lowerPortCheckLabel; }
            set{
                lowerPortCheckLabel = value;
                NotifyPropertyChanged("LowerPortCheckLabel");
            }
        }



        //
        // Secretions
        //
        public bool SecretionEyesEnabled {
            get {
                return secretionEyesEnabled;
            }
            // SetSecretionValues slots are eyes, ears, nose, mouth, froth, urine flow string and
            // sweat level; each secretion setter fills one slot. These setters do not check
            // settingFromServer.
            set {
                secretionEyesEnabled = value;
                NotifyPropertyChanged("SecretionEyesEnabled");
                secretionService?.SetSecretionValues(value, null, null, null, null, null, null);
            }
        }

        public bool SecretionSweatEnabled {
            get {
                return secretionSweatEnabled;
            }
            // Sweat is sent as a level rather than a flag: GetSecretionSweatValue turns true into
            // 50 and false into 0.
            set {
                secretionSweatEnabled = value;
                NotifyPropertyChanged("SecretionSweatEnabled");
                secretionService?.SetSecretionValues(null, null, null, null, null, null, GetSecretionSweatValue(value));
            }
        }

        public bool SecretionEarsEnabled {
            get {
                return secretionEarsEnabled;
            }
            set {
                secretionEarsEnabled = value;
                NotifyPropertyChanged("SecretionEarsEnabled");
                secretionService?.SetSecretionValues(null, value, null, null, null, null, null);
            }
        }

        public bool SecretionNoseEnabled {
            get {
                return secretionNoseEnabled;
            }
            set {
                secretionNoseEnabled = value;
                NotifyPropertyChanged("SecretionNoseEnabled");
                secretionService?.SetSecretionValues(null, null, value, null, null, null, null);
            }
        }

        public bool SecretionMouthEnabled {
            get {
                return secretionMouthEnabled;
            }
            set {
                secretionMouthEnabled = value;
                NotifyPropertyChanged("SecretionMouthEnabled");
                secretionService?.SetSecretionValues(null, null, null, value, null, null, null);
            }
        }

        public bool SecretionFrothEnabled {
            get {
                return secretionFrothEnabled;
            }
            // Turning froth on also disables the other secretion controls through
            // UpdateSecretionControlsFromFroth before the froth flag is sent.
            set {
                secretionFrothEnabled = value;
                NotifyPropertyChanged("SecretionFrothEnabled");
                UpdateSecretionControlsFromFroth();
                secretionService?.SetSecretionValues(null, null, null, null, value, null, null);
            }
        }

        public string SelectedUrineFlowType {
            get {
                return selectedUrineFlowType;
            }
            set {
                // The urine value is the string stored in a UrineFlowItem.Value, which comes from
                // the capability enum map.
                selectedUrineFlowType = value;
                NotifyPropertyChanged("SelectedUrineFlowType");
                secretionService?.SetSecretionValues(null, null, null, null, null, value, null);
            }
        }

        public bool SecretionsVisibility {
            get {
                return secretionsVisibility;
            }
            set {
                secretionsVisibility = value;
                NotifyPropertyChanged("SecretionsVisibility");
            }
        }

        public bool SweatVisibility {
            get { return sweatVisibility; }
            set {
                sweatVisibility = value;
                NotifyPropertyChanged("SweatVisibility");
            }
        }

        public bool EarsVisibility {
            get { return earsVisibility; }
            set {
                earsVisibility = value;
                NotifyPropertyChanged("EarsVisibility");
            }
        }

        public bool EyesVisibility {
            get { return eyesVisibility; }
            set {
                eyesVisibility = value;
                NotifyPropertyChanged("EyesVisibility");
            }
        }

        public bool NoseVisibility {
            get { return noseVisibility; }
            set {
                noseVisibility = value;
                NotifyPropertyChanged("NoseVisibility");
            }
        }

        public bool MouthVisibility {
            get { return mouthVisibility; }
            set {
                mouthVisibility = value;
                NotifyPropertyChanged("MouthVisibility");
            }
        }

        public bool FrothVisibility {
            get { return frothVisibility; }
            set {
                frothVisibility = value;
                NotifyPropertyChanged("FrothVisibility");
            }
        }

        public bool UrineVisibility {
            get { return urineVisibility; }
            set {
                urineVisibility = value;
                NotifyPropertyChanged("UrineVisibility");
            }
        }

        /// <summary>
        /// False while froth secretion is on. The froth setter and the secretions server handler
        /// both set it.
        /// </summary>
        public bool SecretionControlsEnabled {
            get {
                return secretionControlsEnabled;
            }
            set {
                secretionControlsEnabled = value;
                NotifyPropertyChanged("SecretionControlsEnabled");
            }
        }

        //
        // Misc
        //
        public bool FontanelleBulge {
            get {
                return fontanelleBulge;
            }
            // Fontanelle and liver setters send on every set, including values applied from their
            // server handlers.
            set {
                fontanelleBulge = value;
                NotifyPropertyChanged("FontanelleBulge");
                miscService?.SetFontanelleIsFull(value);
            }
        }

        public bool EnlargedLiver {
            get {
                return enlargedLiver;
            }
            set {
                enlargedLiver = value;
                NotifyPropertyChanged("EnlargedLiver");
                miscService?.SetEnlargedLiver(value);
            }
        }

        public bool FontanelleVisibility {
            get { return fontanelleVisibility; }
            set {
                fontanelleVisibility = value;
                NotifyPropertyChanged("FontanelleVisibility");
            }
        }

        public bool EnlargedLiverVisibility {
            get { return enlargedLiverVisibility; }
            set {
                enlargedLiverVisibility = value;
                NotifyPropertyChanged("EnlargedLiverVisibility");
            }
        }

        //
        // Convulsions
        //
        public int SeizureIntensityPercent {
            get {
                return seizureIntensityPercent;
            }
            // The value is meant to stay inside SeizureIntensityMin and SeizureIntensityMax, which
            // UpdateConvulsionGUI sets from the Win32 capability range.
            set {
                seizureIntensityPercent = value;
                NotifyPropertyChanged("SeizureIntensityPercent");
                convulsionService?.SetSeizureIntensityPercent(value);
            }
        }

        public int SeizureIntensityMin {
            get {
                return seizureIntensityMin;
            }
            set {
                seizureIntensityMin = value;
                NotifyPropertyChanged("SeizureIntensityMin");
            }
        }

        public int SeizureIntensityMax {
            get {
                return seizureIntensityMax;
            }
            set {
                seizureIntensityMax = value;
                NotifyPropertyChanged("SeizureIntensityMax");
            }
        }

        public ConvulsionTypeEnum SelectedConvulsionType {
            get {
                return selectedConvulsionType;
            }
            // The convulsion setters notify the view first and then pass the value to the
            // convulsion service on every set.
            set {
                selectedConvulsionType = value;
                NotifyPropertyChanged("SelectedConvulsionType");
                convulsionService?.SetConvulsionType(value);
            }
        }

        public int SelectedTorsoMotion {
            get {
                return selectedTorsoMotion;
            }
            set {
                selectedTorsoMotion = value;
                NotifyPropertyChanged("SelectedTorsoMotion");
                convulsionService?.SetTorsoMotionPercent(value);
            }
        }

        public MuscleToneTypeEnum SelectedMuscleTone {
            get {
                return selectedMuscleTone;
            }
            set {
                selectedMuscleTone = value;
                NotifyPropertyChanged("SelectedMuscleTone");
                convulsionService?.SetMuscleToneType(value);
            }
        }

        public bool LimpHeadActive {
            get {
                return limpHeadActive;
            }
            set {
                limpHeadActive = value;
                NotifyPropertyChanged("LimpHeadActive");
                convulsionService?.SetIsHeadLimpActive(value);
            }
        }

        public bool HeadSeizureActive {
            get {
                return headSeizureActive;
            }
            set {
                headSeizureActive = value;
                NotifyPropertyChanged("HeadSeizureActive");
                convulsionService?.SetIsHeadSeizureActive(value);
            }
        }

        public bool EyeSeizureActive {
            get {
                return eyeSeizureActive;
            }
            set {
                eyeSeizureActive = value;
                NotifyPropertyChanged("EyeSeizureActive");
                convulsionService?.SetIsEyeSeizureActive(value);
            }
        }

        public bool ConvulsionTypeVisibility {
            get {
                return convulsionTypeVisibility;
            }
            set {
                convulsionTypeVisibility = value;
                NotifyPropertyChanged("ConvulsionTypeVisibility");
            }
        }

        public bool TorsoMotionVisibility {
            get {
                return torsoMotionVisibility;
            }
            set {
                torsoMotionVisibility = value;
                NotifyPropertyChanged("TorsoMotionVisibility");
            }
        }

        public bool MuscleToneVisibility {
            get {
                return muscleToneVisibility;
            }
            set {
                muscleToneVisibility = value;
                NotifyPropertyChanged("MuscleToneVisibility");
            }
        }

        public bool SeizureIntensityVisibility {
            get {
                return seizureIntensityVisibility;
            }
            set {
                seizureIntensityVisibility = value;
                NotifyPropertyChanged("SeizureIntensityVisibility");
            }
        }

        public bool LimpHeadVisibility {
            get {
                return limpHeadVisibility;
            }
            set {
                limpHeadVisibility = value;
                NotifyPropertyChanged("LimpHeadVisibility");
            }
        }

        public bool HeadSeizureVisibility {
            get {
                return headSeizureVisibility;
            }
            set {
                headSeizureVisibility = value;
                NotifyPropertyChanged("HeadSeizureVisibility");
            }
        }

        public bool EyeSeizureVisibility {
            get {
                return eyeSeizureVisibility;
            }
            set {
                eyeSeizureVisibility = value;
                NotifyPropertyChanged("EyeSeizureVisibility");
            }
        }


        public int FontSize {
            get { return fontSize; }
            set
            {
                fontSize = value;
                NotifyPropertyChanged("FontSize");
            }
        }

        public ICommand ToggleCapillaryLinkCommand {
            get;
            private set;
        }

        #endregion Public Properties

        /// <summary>
        /// Services are resolved before commands and event subscriptions, because
        /// SubscribeToServiceEvents attaches handlers to all five.
        /// </summary>
        public Circulation_FluidsViewModel()
        {
            circulationService = SimulatorServiceFactory.Instance.GetService<CirculationService>() as CirculationService;
            bleedingService = SimulatorServiceFactory.Instance.GetService<BleedingService>() as BleedingService;
            convulsionService = SimulatorServiceFactory.Instance.GetService<ConvulsionService>() as ConvulsionService;
            secretionService = SimulatorServiceFactory.Instance.GetService<SecretionService>() as SecretionService;
            miscService = SimulatorServiceFactory.Instance.GetService<MiscService>() as MiscService;

            SetupRelayCommands();
            SubscribeToServiceEvents();

            HandleSpecificLanguageFontSizes();
        }

        /// <summary>
        /// Initializes each available service; the null-conditional calls skip services the factory
        /// did not return.
        /// </summary>
        public override void SetupParameters()
        {
          circulationService?.Initialize();
          bleedingService?.Initialize();
          convulsionService?.Initialize();
          secretionService?.Initialize();
          miscService?.Initialize();
        }

        private void SetupRelayCommands()
        {
            // The link toggle goes through the LinkedCapillaryRefill property, so the refill gap
            // is re-captured on every toggle.
            ToggleCapillaryLinkCommand = new RelayCommand(p => { LinkedCapillaryRefill = !LinkedCapillaryRefill; });
            PulseMenuItemClickCommand = new RelayCommand(
                p => {
                    if (p is PulseSubMenuItem subMenuItem) {
                        HandlePulseMenuItemClick(subMenuItem);
                    }
                }
            );
        }

        /// <summary>
        /// Wires every server-side Changed event to a handler that copies the value into the
        /// matching property under the settingFromServer flag.
        /// </summary>
        private void SubscribeToServiceEvents()
        {
            // Circulation events
            circulationService.SilencePulsesUpdate += Instance_SilencePulsesUpdate;
            circulationService.PulseRulesUpdate += Instance_PulseRulesUpdate;
            circulationService.PulsesChanged += Instance_PulsesChangedFromServer;
            circulationService.CapillaryRefillChanged += Instance_CapillaryRefillTimeChangedFromServer;

            // Bleeding events
            bleedingService.BleedingChanged += Instance_BleedingChangedFromServer;
            bleedingService.BleedingRateFactorChanged += Instance_BleedingFactorChangedFromServer;

            // Secretions events
            secretionService.SecretionsChanged += Instance_SecretionsChangeFromServer;

            // Conculsions events
            convulsionService.ConvulsionTypeChanged += Instance_ConvulsionChangedFromServer;
            convulsionService.TorsoMotionPercentChanged += Instance_TorsoMotionChangedFromServer;
            convulsionService.MuscleToneTypeChanged += Instance_MuscleToneChangedFromServer;
            convulsionService.IsHeadLimpActiveChanged += Instance_LimpHeadChangedFromServer;
            convulsionService.IsHeadSeizureActiveChanged += Instance_HeadSeizuresChangedFromServer;
            convulsionService.IsEyeSeizureActiveChanged += Instance_EyeSeizuresChangedFromServer;
            convulsionService.SeizureIntensityPercentChanged += Instance_SeizureIntensity_PercentChangedFromServer;

            // Misc events
            miscService.FontanelleChanged += Instance_FontanellesChangedFromServer;
            miscService.EnlargedLiverChanged += Instance_EnlargedLiverChangedFromServer;
        }

        /// <summary>
        /// The submenu Tag holds the raw pulse value string and PulseType selects one of the twelve
        /// SetPulseValues slots, matching the slot order used by the slider setters. Parse or
        /// service exceptions are reported to the warning manager instead of propagating to the
        /// command.
        /// </summary>
        private void HandlePulseMenuItemClick(PulseSubMenuItem subMenuItem)
        {
            try {
                PulseEnum newValue = PulseEnumFromString((string)subMenuItem.Tag);
                // Pulse types outside the twelve listed cases fall through without sending
                // anything.
                switch (subMenuItem.PulseType) {
                    case AllResponsesEnum.PulseValueRightLegRightFoot:
                        circulationService?.SetPulseValues(null, null, null, null, null, null, newValue, null, null, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueRightLegAnkle:
                        circulationService?.SetPulseValues(null, null, null, null, newValue, null, null, null, null, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueRightArmRightHand:
                        circulationService?.SetPulseValues(null, null, null, null, null, null, null, null, null, null, newValue, null);
                        break;
                    case AllResponsesEnum.PulseValueRightArmWrist:
                        circulationService?.SetPulseValues(null, null, null, null, null, null, null, null, newValue, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueLeftLegLeftFoot:
                        circulationService?.SetPulseValues(null, null, null, null, null, newValue, null, null, null, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueLeftLegAnkle:
                        circulationService?.SetPulseValues(null, null, null, newValue, null, null, null, null, null, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueLeftArmLeftHand:
                        circulationService?.SetPulseValues(null, null, null, null, null, null, null, null, null, newValue, null, null);
                        break;
                    case AllResponsesEnum.PulseValueLeftArmWrist:
                        circulationService?.SetPulseValues(null, null, null, null, null, null, null, newValue, null, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueCentralCarotid:
                        circulationService?.SetPulseValues(newValue, null, null, null, null, null, null, null, null, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueCentralHeart:
                        circulationService?.SetPulseValues(null, newValue, null, null, null, null, null, null, null, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueCentralRadial:
                        circulationService?.SetPulseValues(null, null, newValue, null, null, null, null, null, null, null, null, null);
                        break;
                    case AllResponsesEnum.PulseValueUmbilical:
                        circulationService?.SetPulseValues(null, null, null, null, null, null, null, null, null, null, null, newValue);
                        break;
                }
            }
            catch (Exception e) {
                ClientWarningManager.Instance.reportException(e);
            }
        }

        private void HandleSpecificLanguageFontSizes()
        {
            // Japanese and Chinese have tiny fonts
            if (Translator.Locale == "zh" || Translator.Locale == "ko" || Translator.Locale == "ja")
            {
                // Applied for the zh, ko and ja locales, raising the panel font from 12 to 18.
                FontSize = SpecialLanguageFontSize;
            }
        }

        #region Circulation
        private void Instance_SilencePulsesUpdate(bool silencePulses)
        {
            // The flag is raised around the assignment, so SilencePulses updates the view without
            // calling back into the service.
            settingFromServer = true;

            SilencePulses = silencePulses;

            settingFromServer = false;
        }

        private void Instance_PulseRulesUpdate(bool rulesEnabled)
        {
            settingFromServer = true;

            EnablePulseRules = rulesEnabled;

            settingFromServer = false;
        }

        /// <summary>
        /// Raw and adjusted pulses arrive together. Raw pulses set the slider values and adjusted
        /// pulses set the slider minimum heights. The menu headers are then refreshed, all under
        /// the server flag.
        /// </summary>
        private void Instance_PulsesChangedFromServer(object sender, PulseEventArgs args, PulseEventArgs adjustedArgs)
        {
            settingFromServer = true;

            CurrentPulses = args;
            CurrentAdjustedPulses = adjustedArgs;

            UpdatePulsesMenu();

            settingFromServer = false;
        }

        private void Instance_CapillaryRefillTimeChangedFromServer(object sender, CapillaryRefillTimeEventArgs e)
        {
            settingFromServer = true;

            // Service times are doubles rounded to whole seconds for the integer sliders, e.g. 2.5
            // rounds to 2 under Math.Round's default to-even rule. With the flag raised, the
            // linked update is skipped, so the incoming pair is taken as it is.
            CapillarySternumSeconds = (int)Math.Round(e.CapillaryRefillTimeSternum);
            CapillaryLeftHandSeconds = (int)Math.Round(e.CapillaryRefillTimeLeftHand);
            EnableCapillaryRefill = e.IsEnabled;

            settingFromServer = false;
        }
        #endregion

        #region Bleeding
        /// <summary>
        /// Copies the bleeding state field by field under the server flag so the port setters do
        /// not resend it.
        /// </summary>
        private void Instance_BleedingChangedFromServer(object sender, BleedingEventArgs args)
        {
            settingFromServer = true;

            BleedingFlowText = args.BloodFlow.ToString();
            LowerPortEnabled = args.LowerPortEnabled;
            LowerPortIsVenous = args.LowerPortIsVenous;
            // A port value is taken only if it lies in the port's configured range and the user is
            // not dragging that slider. For example, with a range of 0 to 100, a reported 120 is
            // ignored and the slider keeps its value.
            if (args.LowerPortValue >= lowerPortMin && args.LowerPortValue <= lowerPortMax && !LowerPortDragging)
            {
                LowerPortValue = args.LowerPortValue;
            }
            UpperPortEnabled = args.UpperPortEnabled;
            UpperPortIsVenous = args.UpperPortIsVenous;
            if (args.UpperPortValue >= upperPortMin && args.UpperPortValue <= upperPortMax && !UpperPortDragging)
            {
                UpperPortValue = args.UpperPortValue;
            }

            settingFromServer = false;
        }

        /// <summary>
        /// The long factor is cast to int without a range check before it is stored.
        /// </summary>
        private void Instance_BleedingFactorChangedFromServer(object sender, long bleedingFactor)
        {
            settingFromServer = true;

            SelectedBleedingFactor = ((int)bleedingFactor);

            settingFromServer = false;
        }

        #endregion

        #region Secretions
        /// <summary>
        /// While froth is on, every other secretion is forced off and the urine flow reset to Null,
        /// whatever the event reports; otherwise each flag is copied from the event.
        /// </summary>
        private void Instance_SecretionsChangeFromServer(SecretionsEventArgs args)
        {
            settingFromServer = true;

            if (args.SecretionFrothEnabled)
            {
                SecretionControlsEnabled = false;
                SecretionEarsEnabled = false;
                SecretionEyesEnabled = false;
                SecretionMouthEnabled = false;
                SecretionNoseEnabled = false;
                SecretionSweatEnabled = false;
                SelectedUrineFlowType = UrineFlowEnumToString(UrineFlowEnum.Null);
            }
            else
            {
                SecretionControlsEnabled = true;
                SecretionEarsEnabled = args.SecretionEarsEnabled;
                SecretionEyesEnabled = args.SecretionEyesEnabled;
                SecretionMouthEnabled = args.SecretionMouthEnabled;
                SecretionNoseEnabled = args.SecretionNoseEnabled;
                SecretionSweatEnabled = args.SecretionSweatEnabled;
                SelectedUrineFlowType = args.UrineFlowType;
            }

            // Froth is applied last. Its setter recomputes SecretionControlsEnabled from the froth
            // flag, which agrees with the value set just above.
            SecretionFrothEnabled = args.SecretionFrothEnabled;

            settingFromServer = false;
        }
        #endregion

        #region Convulsions
        /// <summary>
        /// The convulsion and misc handlers all follow the same pattern: raise the flag, assign one
        /// property, lower the flag.
        /// </summary>
        private void Instance_ConvulsionChangedFromServer(ConvulsionTypeEnum serverValue)
        {
            settingFromServer = true;

            SelectedConvulsionType = serverValue;

            settingFromServer = false;
        }

        private void Instance_TorsoMotionChangedFromServer(int serverValue)
        {
            settingFromServer = true;

            SelectedTorsoMotion = serverValue;

            settingFromServer = false;
        }

        private void Instance_MuscleToneChangedFromServer(MuscleToneTypeEnum serverValue)
        {
            settingFromServer = true;

            SelectedMuscleTone = serverValue;

            settingFromServer = false;
        }

        private void Instance_LimpHeadChangedFromServer(bool serverValue)
        {
            settingFromServer = true;

            LimpHeadActive = serverValue;

            settingFromServer = false;
        }

        private void Instance_HeadSeizuresChangedFromServer(bool serverValue)
        {
            settingFromServer = true;

            HeadSeizureActive = serverValue;

            settingFromServer = false;
        }

        private void Instance_EyeSeizuresChangedFromServer(bool serverValue)
        {
            settingFromServer = true;

            EyeSeizureActive = serverValue;

            settingFromServer = false;
        }

        private void Instance_SeizureIntensity_PercentChangedFromServer(int serverValue)
        {
            settingFromServer = true;

            SeizureIntensityPercent = serverValue;

            settingFromServer = false;
        }
        #endregion

        #region Misc
        private void Instance_FontanellesChangedFromServer(bool fontanelleIsFull)
        {
            settingFromServer = true;

            FontanelleBulge = fontanelleIsFull;

            settingFromServer = false;
        }

        private void Instance_EnlargedLiverChangedFromServer(bool enlargedLiver)
        {
            settingFromServer = true;

            EnlargedLiver = enlargedLiver;

            settingFromServer = false;
        }
        #endregion

        /// <summary>
        /// Setup the GUI from the current manikin
        /// </summary>
        /// <param name="manikin"></param>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            // Ranges and choice lists are set up before GetAllServerValues runs at the end. The
            // replayed server events are then checked against the new bleeding ranges and land in
            // the populated choice lists. It also sets currentCapabilities, which the pulse
            // setters need.
            currentManikin = manikin;
            currentCapabilities = ManikinCapabilitiesModel.Instance;

            //
            // Convulsion
            //
            UpdateConvulsionGUI(manikin, currentCapabilities);

            //
            // Secretions
            //
            UpdateSecretionGUI(manikin, currentCapabilities);

            //
            // Bleeding
            //
            UpdateBleedingGUI(manikin, currentCapabilities);

            //
            // Pulse
            //
            UpdatePulseGUI(manikin, currentCapabilities);

            //
            // Capillary refill
            //
            UpdateCapillaryRefillGUI(manikin, currentCapabilities);

            //
            // Misc
            //
            UpdateMiscGUI(manikin, currentCapabilities);

            //
            // Get the current values from the server
            //
            GetAllServerValues();
        }

        /// <summary>
        /// Rebuilds the convulsion, torso motion and muscle tone lists from capability choices.
        /// Each list's visibility is true only when it has at least one choice.
        /// </summary>
        private void UpdateConvulsionGUI(ManikinNameEnum manikin, ManikinCapabilitiesModel capabilities)
        {
            ConvulsionTypes.Clear();
            var types = capabilities.GetChoices(AllResponsesEnum.VideoChoice, manikin);
            if (types != null)
            {
                foreach (var responseValue in types)
                {
                    // Convulsion names are translated from the VideoChoice response, and the enum
                    // comes straight from the raw response value.
                    var translated = Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.VideoChoice), responseValue);
                    ConvulsionTypes.Add(new ConvulsionTypeItem {
                        Name = translated,
                        Type = ConvulsionTypeEnumFromString(responseValue)
                    });
                }
            }
            ConvulsionTypeVisibility = (types != null && types.Count > 0);

            TorsoMotionItems.Clear();
            string mapFeature;
            // Torso motion choices pass through the capability enum map, and each mapped string is
            // parsed as an int. A mapped value that is not numeric makes int.Parse throw here.
            var eMap = capabilities.GetEnumMap(AllResponsesEnum.SeizureTorsoMotion, out mapFeature, manikin);
            var torsoMotionChoices = capabilities.GetChoices(AllResponsesEnum.SeizureTorsoMotion, manikin);
            if (torsoMotionChoices != null)
            {
                foreach (var responseValue in torsoMotionChoices)
                {
                    var translated = Translator.responseMappingEnumTranslate(AllResponsesEnumToString(AllResponsesEnum.SeizureTorsoMotion), responseValue);
                    TorsoMotionItems.Add(new TorsoMotionItem {
                        Name = translated,
                        Value = int.Parse(eMap.LookUp(responseValue))
                    });
                }
            }
            TorsoMotionVisibility = (torsoMotionChoices != null && torsoMotionChoices.Count > 0);

            MuscleToneItems.Clear();
            // The muscle tone enum is parsed from the mapped string, while the display name is
            // translated from the raw choice.
            eMap = capabilities.GetEnumMap(AllResponsesEnum.MuscleToneType, out mapFeature, manikin);
            var muscleToneChoices = capabilities.GetChoices(AllResponsesEnum.MuscleToneType, manikin);
            if(muscleToneChoices != null)
            {
                foreach (var responseValue in muscleToneChoices)
                {
                    var translated = Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.MuscleToneType), responseValue);
                    MuscleToneItems.Add(new MuscleToneItem {
                        Name = translated,
                        Type = MuscleToneTypeEnumFromString(eMap.LookUp(responseValue))
                    });
                }
            }
            MuscleToneVisibility = (muscleToneChoices != null && muscleToneChoices.Count > 0);

            // The intensity range is read even when the feature is missing; visibility is then
            // decided by HasFeature on its own.
            var range = capabilities.GetRange(AllResponsesEnum.SeizureIntensity_Percent, PlatformNameEnum.Win32, manikin);
            SeizureIntensityMin = (int)range.Min;
            SeizureIntensityMax = (int)range.Max;
            SeizureIntensityVisibility = (capabilities.HasFeature(AllResponsesEnum.SeizureIntensity_Percent, manikin));

            LimpHeadVisibility = (capabilities.HasFeature(AllResponsesEnum.SeizureLimpHead, manikin));

            HeadSeizureVisibility = (capabilities.HasFeature(AllResponsesEnum.SeizureHeadSeizure, manikin));

            // Eye seizure has no feature of its own; its control shows only when the manikin's eye
            // blink rate choices include Seizure.
            var eyeBlinkRates = capabilities.GetEnumChoices(typeof(EyeBlinkRateEnum), AllResponsesEnum.EyeBlinkRate, currentManikin);
            bool hasEyeSeizure = eyeBlinkRates.Contains(EyeBlinkRateEnum.Seizure);
            EyeSeizureVisibility = hasEyeSeizure;
        }

        /// <summary>
        /// Each secretion control is shown per capability, and the whole secretions group is shown
        /// if any of them is available.
        /// </summary>
        private void UpdateSecretionGUI(ManikinNameEnum manikin, ManikinCapabilitiesModel capabilities)
        {
            SweatVisibility = capabilities.HasFeature(AllResponsesEnum.SecretionSweat, manikin);
            EarsVisibility = capabilities.HasFeature(AllResponsesEnum.SecretionEars, manikin);
            EyesVisibility = capabilities.HasFeature(AllResponsesEnum.SecretionEyes, manikin);
            NoseVisibility = capabilities.HasFeature(AllResponsesEnum.SecretionNose, manikin);
            MouthVisibility = capabilities.HasFeature(AllResponsesEnum.SecretionMouth, manikin);
            FrothVisibility = capabilities.HasFeature(AllResponsesEnum.SecretionFroth, manikin);
            bool urineFlowVisibility = capabilities.HasFeature(AllResponsesEnum.UrineFlow, currentManikin);
            UrineVisibility = urineFlowVisibility;
            UrineFlowChoices.Clear();
            if (urineFlowVisibility)
            {
                string mapFeature;
                // Urine choices hold the mapped value, which SelectedUrineFlowType later sends as
                // the urine flow string. The list is left empty when the manikin has no urine flow
                // feature.
                var eMap = capabilities.GetEnumMap(AllResponsesEnum.UrineFlow, out mapFeature, manikin);
                var urineFlowChoices = capabilities.GetChoices(AllResponsesEnum.UrineFlow, manikin);
                if (urineFlowChoices != null)
                {
                    foreach (var responseValue in urineFlowChoices)
                    {
                        var translated = Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.UrineFlow), responseValue);
                        UrineFlowChoices.Add(new UrineFlowItem {
                            Name = translated,
                            Value = eMap.LookUp(responseValue)
                        });
                    }
                }
            }

            SecretionsVisibility = (SweatVisibility || EarsVisibility || EyesVisibility || NoseVisibility || MouthVisibility || FrothVisibility || UrineVisibility);
        }

        /// <summary>
        /// Upper and lower ports each have three optional controls: a dial (slider), an enum combo
        /// and an enabled check box. A port is shown when it has any of the three.
        /// </summary>
        private void UpdateBleedingGUI(ManikinNameEnum manikin, ManikinCapabilitiesModel capabilities)
        {
            bool hasUpperPortDial = capabilities.HasFeature(AllResponsesEnum.BleedingUpperPort, currentManikin);
            bool hasUpperPortCombo = capabilities.HasFeature(AllResponsesEnum.BleedingUpperPortEnumValue, currentManikin);
            bool hasUpperPortCheck = capabilities.HasFeature(AllResponsesEnum.BleedingUpperPortIsEnabled, currentManikin);
            bool hasLowerPortCheck = capabilities.HasFeature(AllResponsesEnum.BleedingLowerPortIsEnabled, currentManikin);
            bool hasLowerPortCombo = capabilities.HasFeature(AllResponsesEnum.BleedingLowerPortEnumValue, currentManikin);
            bool hasLowerPortDial = capabilities.HasFeature(AllResponsesEnum.BleedingLowerPort, currentManikin);

            BleedingBorderVisibility = (hasUpperPortCheck || hasUpperPortCombo || hasUpperPortDial
                || hasLowerPortCheck || hasLowerPortCombo || hasLowerPortDial);

            // When no bleeding feature exists, only the border is hidden; the inner visibilities
            // and ranges keep their earlier values.
            if (BleedingBorderVisibility)
            {
                if (hasUpperPortDial)
                {
                    // The dial range is read only when the dial exists; otherwise the earlier min
                    // and max (0 to 100 by default) remain.
                    var range = capabilities.GetRange(AllResponsesEnum.BleedingUpperPort, PlatformNameEnum.AllPlatforms, currentManikin);
                    UpperPortMin = (int)range.Min;
                    UpperPortMax = (int)range.Max;
                }
                UpperBleedingSliderBackgroundVisibility = (hasUpperPortDial);
                UpperPortComboVisibility = (hasUpperPortCombo);
                UpperPortCheckVisibility = (hasUpperPortCheck);
                UpperPortVisibility = (hasUpperPortCheck || hasUpperPortCombo || hasUpperPortDial);

                if (hasLowerPortDial)
                {
                    var range = capabilities.GetRange(AllResponsesEnum.BleedingLowerPort, PlatformNameEnum.AllPlatforms, currentManikin);
                    LowerPortMin = (int)range.Min;
                    LowerPortMax = (int)range.Max;
                }
                LowerBleedingSliderBackgroundVisibility = (hasLowerPortDial);
                LowerPortComboVisibility = (hasLowerPortCombo);
                LowerPortCheckVisibility = (hasLowerPortCheck);

                if (currentManikin == ManikinNameEnum.ManikinMama
                    || currentManikin == ManikinNameEnum.ManikinMama_Hardware
                    || currentManikin == ManikinNameEnum.ManikinMama_Simulation)
                {
                    LowerPortCheckLabel = Properties.Resources.UterusBleedingText;
                }
                else
                {
                    LowerPortCheckLabel = "Lower port";
                }

                LowerPortVisibility = (hasLowerPortCheck || hasLowerPortCombo || hasLowerPortDial);
                // Blood flow text is shown for the TCCC, Chester and Chester Junior manikins, and
                // only when the session is not on the fly.
                bool bleedingFlowVisibility = (currentManikin == ManikinNameEnum.ManikinTCCC || currentManikin == ManikinNameEnum.ManikinTCCC_Hardware || currentManikin == ManikinNameEnum.ManikinChester || currentManikin == ManikinNameEnum.ManikinChesterJunior) && !ObsaVex.SessionManager.Instance.IsOnTheFly;
                BleedingFlowVisibility = bleedingFlowVisibility;
            }
        }

        /// <summary>
        /// A body area is visible if the manikin has either of its two pulse capabilities. The
        /// torso uses heart or radial, and the umbilical area uses its own feature.
        /// </summary>
        private void UpdatePulseGUI(ManikinNameEnum manikin, ManikinCapabilitiesModel capabilities)
        {
            bool rightFootVisibility = (capabilities.HasFeature(AllResponsesEnum.PulseValueRightLegAnkle, manikin) || capabilities.HasFeature(AllResponsesEnum.PulseValueRightLegRightFoot, manikin));
            RightFootVisibility = rightFootVisibility;
            bool leftFootVisibility = (capabilities.HasFeature(AllResponsesEnum.PulseValueLeftLegAnkle, manikin) || capabilities.HasFeature(AllResponsesEnum.PulseValueLeftLegLeftFoot, manikin));
            LeftFootVisibility = leftFootVisibility;
            bool rightHandVisibility = (capabilities.HasFeature(AllResponsesEnum.PulseValueRightArmWrist, manikin) || capabilities.HasFeature(AllResponsesEnum.PulseValueRightArmRightHand, manikin));
            RightHandVisibility = rightHandVisibility;
            bool leftHandVisibility = (capabilities.HasFeature(AllResponsesEnum.PulseValueLeftArmWrist, manikin) || capabilities.HasFeature(AllResponsesEnum.PulseValueLeftArmLeftHand, manikin));
            LeftHandVisibility = leftHandVisibility;
            bool torsoVisibility = (capabilities.HasFeature(AllResponsesEnum.PulseValueCentralHeart, manikin) || capabilities.HasFeature(AllResponsesEnum.PulseValueCentralRadial, manikin));
            TorsoVisibility = torsoVisibility;
            // For the Sam manikin, torso visibility is replaced by the right wrist pulse
            // capability.
            if (manikin == ManikinNameEnum.ManikinSam)
            {
                TorsoVisibility = capabilities.HasFeature(AllResponsesEnum.PulseValueRightArmWrist, manikin);
            }
            bool umbilicalVisibility = capabilities.HasFeature(AllResponsesEnum.PulseValueUmbilical, manikin);
            UmbilicalVisibility = umbilicalVisibility;
            bool silencePulseVisibility = capabilities.HasFeature(AllResponsesEnum.PulseDeactivate, manikin);
            SilencePulseVisibility = silencePulseVisibility;

            // The carotid pulse choice count sets the maximum of every pulse slider. For example,
            // four allowed values give a range that ends at 4.
            var enumEntries = capabilities.GetEnumChoices(typeof(PulseEnum), AllResponsesEnum.PulseValueCentralCarotid, manikin);
            PulseSlidersMaxValue = enumEntries.Count;
            // The menu is built here only on the first call because of the pulseMenuInitialized
            // guard.
            InitializePulseMenu(manikin, capabilities);
        }

        /// <summary>
        /// The link, enable and sternum controls all depend on the sternum capability; the
        /// left-hand control has its own capability.
        /// </summary>
        private void UpdateCapillaryRefillGUI(ManikinNameEnum manikin, ManikinCapabilitiesModel capabilities)
        {
            bool hasCapillaryRefill = capabilities.HasFeature(AllResponsesEnum.CapillaryRefillTimeSternum, currentManikin);
            bool hasSecondCapillaryRefill = capabilities.HasFeature(AllResponsesEnum.CapillaryRefillTimeLeftHand, currentManikin);
            CapillaryLinkVisibility = hasCapillaryRefill;
            EnableCapillaryRefillVisibility = hasCapillaryRefill;
            CapillaryRefillSternumVisibility = hasCapillaryRefill;
            CapillaryRefillLeftHandVisibility = hasSecondCapillaryRefill;

            // Each range is set only when its feature exists, so a missing side keeps min and max
            // at 0, which also bounds the linked clamping.
            if (hasCapillaryRefill)
            {
                var range = capabilities.GetRange(AllResponsesEnum.CapillaryRefillTimeSternum, PlatformNameEnum.Win32, manikin);
                CapillarySternumMin = (int)range.Min;
                CapillarySternumMax = (int)range.Max;
            }

            if (hasSecondCapillaryRefill)
            {
                var range = capabilities.GetRange(AllResponsesEnum.CapillaryRefillTimeLeftHand, PlatformNameEnum.Win32, manikin);
                CapillaryLeftHandMin = (int)range.Min;
                CapillaryLeftHandMax = (int)range.Max;
            }
        }

        private void UpdateMiscGUI(ManikinNameEnum manikin, ManikinCapabilitiesModel capabilities)
        {
            FontanelleVisibility = (capabilities.HasFeature(AllResponsesEnum.FontanelleFull, currentManikin));
            EnlargedLiverVisibility = (capabilities.HasFeature(AllResponsesEnum.EnlargedLiver, currentManikin));
        }

        /// <summary>
        /// Pulse rules on shows the sliders and hides the menu; rules off shows the menu and hides
        /// the sliders.
        /// </summary>
        private void UpdatePulseRulesVisibility()
        {
            if(enablePulseRules)
            {
                PulseSliderVisibility = true;
                PulseMenuVisibility = false;
            }
            else
            {
                PulseSliderVisibility = false;
                PulseMenuVisibility = true;
            }
        }

        /// <summary>
        /// Limbs combine the ankle or wrist pulse with the foot or hand pulse through
        /// CalculatePulseSum before mapping to the slider. Torso and umbilical map a single pulse.
        /// </summary>
        private void UpdatePulseSliderValues()
        {
            RightFootSliderValue = ConvertFromPulseToSlider(CalculatePulseSum(currentPulses.PulseRightLeg, AllResponsesEnum.PulseValueRightLegAnkle, currentPulses.PulseRightFoot, AllResponsesEnum.PulseValueRightLegRightFoot));
            RightHandSliderValue = ConvertFromPulseToSlider(CalculatePulseSum(currentPulses.PulseRightArm, AllResponsesEnum.PulseValueRightArmWrist, currentPulses.PulseRightHand, AllResponsesEnum.PulseValueRightArmRightHand));
            LeftFootSliderValue = ConvertFromPulseToSlider(CalculatePulseSum(currentPulses.PulseLeftLeg, AllResponsesEnum.PulseValueLeftLegAnkle, currentPulses.PulseLeftFoot, AllResponsesEnum.PulseValueLeftLegLeftFoot));
            LeftHandSliderValue = ConvertFromPulseToSlider(CalculatePulseSum(currentPulses.PulseLeftArm, AllResponsesEnum.PulseValueLeftArmWrist, currentPulses.PulseLeftHand, AllResponsesEnum.PulseValueLeftArmLeftHand));
            TorsoSliderValue = ConvertFromPulseToSlider(currentPulses.PulseCentral);
            UmbilicalSliderValue = ConvertFromPulseToSlider(currentPulses.PulseUmbilical);
        }

        /// <summary>
        /// Same combination as UpdatePulseSliderValues but over the adjusted pulses, and the
        /// results set the minimum heights.
        /// </summary>
        private void UpdatePulseSliderAdjustedValues()
        {
            RightFootSliderMinHeight = ConvertFromPulseToSlider(CalculatePulseSum(currentAdjustedPulses.PulseRightLeg, AllResponsesEnum.PulseValueRightLegAnkle, currentAdjustedPulses.PulseRightFoot, AllResponsesEnum.PulseValueRightLegRightFoot));
            RightHandSliderMinHeight = ConvertFromPulseToSlider(CalculatePulseSum(currentAdjustedPulses.PulseRightArm, AllResponsesEnum.PulseValueRightArmWrist, currentAdjustedPulses.PulseRightHand, AllResponsesEnum.PulseValueRightArmRightHand));
            LeftFootSliderMinHeight = ConvertFromPulseToSlider(CalculatePulseSum(currentAdjustedPulses.PulseLeftLeg, AllResponsesEnum.PulseValueLeftLegAnkle, currentAdjustedPulses.PulseLeftFoot, AllResponsesEnum.PulseValueLeftLegLeftFoot));
            LeftHandSliderMinHeight = ConvertFromPulseToSlider(CalculatePulseSum(currentAdjustedPulses.PulseLeftArm, AllResponsesEnum.PulseValueLeftArmWrist, currentAdjustedPulses.PulseLeftHand, AllResponsesEnum.PulseValueLeftArmLeftHand));
            TorsoSliderMinHeight = ConvertFromPulseToSlider(CalculatePulseSum(currentAdjustedPulses.PulseCentral, AllResponsesEnum.PulseValueCentralCarotid, currentAdjustedPulses.PulseCentral, AllResponsesEnum.PulseValueCentralCarotid));
            UmbilicalSliderMinHeight = ConvertFromPulseToSlider(currentAdjustedPulses.PulseUmbilical);
        }

        /// <summary>
        /// When only one of the two capabilities exists, its pulse is returned. When both or
        /// neither exist, the comparison below decides.
        /// </summary>
        private PulseEnum CalculatePulseSum(PulseEnum pulse1, AllResponsesEnum pulse1Type, PulseEnum pulse2, AllResponsesEnum pulse2Type)
        {
            bool pulse1Enabled = ManikinCapabilitiesModel.Instance.HasFeature(pulse1Type, currentManikin);
            bool pulse2Enabled = ManikinCapabilitiesModel.Instance.HasFeature(pulse2Type, currentManikin);

            if (pulse1Enabled && !pulse2Enabled)
            {
                return pulse1;
            }
            else if (pulse2Enabled && !pulse1Enabled)
            {
                return pulse2;
            }

            //
            // If we get here, both are enabled.
            //
            if (pulse1 == PulseEnum.None || pulse2 == PulseEnum.None)
            {
                // None on either side gives None. Otherwise the larger enum value wins: pulse1 = 2
                // and pulse2 = 3 give 3, and equal values return pulse2.
                return PulseEnum.None;
            }
            else if (pulse1 <= pulse2)
            {
                return pulse2;
            }
            else
            {
                return pulse1;
            }
        }

        /// <summary>
        /// Computes 4 − value, so enum value 1 becomes slider 3 and 4 becomes 0.
        /// ConvertFromSliderToPulse reverses it.
        /// </summary>
        private int ConvertFromPulseToSlider(PulseEnum pulseValue)
        {
            return (3 - (int)pulseValue + 1);
        }

        /// <summary>
        /// The double slider value is rounded with Convert.ToInt32 (to even on .5) before the
        /// integer conversion.
        /// </summary>
        protected PulseEnum ConvertFromSliderToPulse(double dval, PulseEnum fallback, AllResponsesEnum pulse)
        {
            return ConvertFromSliderToPulse(Convert.ToInt32(dval), fallback, pulse);
        }
        protected PulseEnum ConvertFromSliderToPulse(int val, PulseEnum fallback, AllResponsesEnum pulse)
        {
            var allowedValues = ManikinCapabilitiesModel.Instance.GetChoices(pulse, currentManikin);

            // Inverse of ConvertFromPulseToSlider: slider 3 gives enum value 1.
            PulseEnum result = (PulseEnum)(4 - val);
            // The result is accepted only if its enum name is one of the manikin's allowed choices
            // for this pulse. With no choices, or a name not in the list, the fallback is
            // returned, which the setters pass as the current pulse, so the pulse stays unchanged.
            if (allowedValues == null || !allowedValues.Contains(result.ToString()))
            {
                return fallback;
            }
            return result;
        }

        /// <summary>
        /// Computes the other side's time from the edited one and the stored gap, clamped to the
        /// other side's range. The result goes straight to the service, not through the other
        /// property.
        /// </summary>
        private void UpdateLinkedCapillaryRefill(int value, bool fromSternum)
        {
            double delta;
            // The gap is sternum minus left hand, so the left hand becomes value − gap. With a gap
            // of 2, sternum 4 gives left hand 2; if the left-hand minimum is 3, the delta becomes
            // −1 and 3 is sent.
            if (fromSternum) {
                delta = -linkedCapillaryRefillDelta;
                if (value + delta > capillaryLeftHandMax) {
                    delta = capillaryLeftHandMax - value;
                }
                if (value + delta < capillaryLeftHandMin) {
                    delta = capillaryLeftHandMin - value;
                }
                circulationService?.SetCapillaryRefillTimeLeftHand(value + delta);
            } else {
                // A left-hand edit gives sternum = value + gap, clamped to the sternum range. With
                // a gap of 2 and a sternum maximum of 5, left hand 4 gives 6, which is clamped to
                // 5.
                delta = linkedCapillaryRefillDelta;
                if (value + delta > capillarySternumMax) {
                    delta = capillarySternumMax - value;
                }
                if (value + delta < capillarySternumMin) {
                    delta = capillarySternumMin - value;
                }
                circulationService?.SetCapillaryRefillTimeSternum(value + delta);
            }
        }

        /// <summary>
        /// Maps the sweat flag to the level the secretion service expects: 0 when off, 50 when on.
        /// </summary>
        private static int GetSecretionSweatValue(bool isEnabled)
        {
            if (!isEnabled)
            {
                return 0;
            }
            return 50;
        }

        /// <summary>
        /// Controls are enabled exactly when froth secretion is off.
        /// </summary>
        private void UpdateSecretionControlsFromFroth()
        {
            SecretionControlsEnabled = !secretionFrothEnabled;
        }

        /// <summary>
        /// Builds one menu entry per available pulse capability in slider slot order and raises a
        /// single change notification at the end. Items are added through the property onto the
        /// field set here.
        /// </summary>
        private void InitializePulseMenu(ManikinNameEnum manikin, ManikinCapabilitiesModel capabilities)
        {
            if (pulseMenuInitialized) {
                return;
            }
            pulseMenuInitialized = true;
            pulseMenuItems = new ObservableCollection<PulseMenuItem>();
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueRightLegRightFoot, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueRightLegAnkle, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueRightArmRightHand, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueRightArmWrist, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueLeftLegLeftFoot, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueLeftLegAnkle, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueLeftArmLeftHand, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueLeftArmWrist, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueCentralCarotid, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueCentralHeart, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueCentralRadial, capabilities, manikin);
            AddPulseMenuItemIfAvailable(AllResponsesEnum.PulseValueUmbilical, capabilities, manikin);
            NotifyPropertyChanged("PulseMenuItems");
        }

        /// <summary>
        /// A pulse is skipped when the manikin lacks its feature or it has no allowed choices.
        /// Otherwise the header shows the translated name and current value, and the Tag keeps the
        /// response name.
        /// </summary>
        private void AddPulseMenuItemIfAvailable(AllResponsesEnum pulseType, ManikinCapabilitiesModel capabilities, ManikinNameEnum manikin)
        {
            //
            // Make sure the pulse is enabled for the manikin
            //
            if (!capabilities.HasFeature(pulseType, manikin))
            {
                return;
            }

            //
            // Make sure the pulse has pulse choices available
            //
            var allowedValues = capabilities.GetChoices(pulseType, manikin);
            if (allowedValues == null || allowedValues.Count == 0)
            {
                return;
            }

            //
            // Add the pulse
            //
            var tag = AllResponsesEnumToString(pulseType);
            // The current value is read from currentPulses. On the first build this may still be
            // the default, until a PulsesChanged event refreshes the headers.
            var pulseStrValue = PulseEnumToString(currentPulses.getPulse(pulseType));
            var currentValue = Translator.responseValueTranslate(tag, pulseStrValue);

            var menuItem = new PulseMenuItem {
                Header = Translator.responseTranslate(tag) + " : " + currentValue,
                Tag = tag
            };

            //
            // Add possible sub values
            //
            foreach (var value in allowedValues)
            {
                var translatedValue = Translator.responseValueTranslate(tag, value);
                // Each submenu item carries the raw choice as its Tag for
                // HandlePulseMenuItemClick. It is disabled when that raw choice equals the current
                // pulse string.
                var subItem = new PulseSubMenuItem {
                    Header = translatedValue,
                    Tag = value,
                    IsEnabled = (pulseStrValue != value), //Disable the menuItem which is the current pulse value
                    PulseType = pulseType
                };
                menuItem.SubItems.Add(subItem);
            }

            PulseMenuItems.Add(menuItem);
        }

        /// <summary>
        /// Refreshes the headers and submenu enabled states after each pulse update, without
        /// rebuilding the menu.
        /// </summary>
        private void UpdatePulsesMenu()
        {
            if (PulseMenuItems == null)
            {
                return; // Menu items hasn't been created yet so no need the update it
            }
            foreach (PulseMenuItem item in PulseMenuItems)
            {
                // The item Tag is turned back into the response enum to look up the matching pulse
                // in currentPulses.
                var itemTag = AllResponsesEnumFromString(item.Tag);
                var pulseStrValue = PulseEnumToString(currentPulses.getPulse(itemTag));
                var currentValue = Translator.responseValueTranslate(item.Tag, pulseStrValue);
                item.Header = Translator.responseTranslate(item.Tag) + " : " + currentValue;

                //Update SubItems
                foreach (PulseSubMenuItem subItem in item.SubItems)
                {
                    // Unlike the initial build, this compares translated headers, so a submenu
                    // item is disabled when its header equals the translated current value.
                    subItem.IsEnabled = (subItem.Header != currentValue); //Disable the menuItem which is the current pulse value
                }
            }

            NotifyPropertyChanged("PulseMenuItems");
        }

        /// <summary>
        /// Asks each service to raise its Changed events with its present state, which runs the
        /// server handlers above; any exception is reported instead of thrown.
        /// </summary>
        private void GetAllServerValues()
        {
            try {
                // Causes each to send all their values via their Changed events
                circulationService?.TriggerEventsWithInitialState();
                bleedingService?.TriggerEventsWithInitialState();
                secretionService?.TriggerEventsWithInitialState();
                convulsionService?.TriggerEventsWithInitialState();
                miscService?.TriggerEventsWithInitialState();
            }
            catch (Exception exc) {
                ClientWarningManager.Instance.reportException(exc);
            }
        }

        /// <summary>
        /// Send the specified properties effective immediately to the scenario server.
        /// </summary>
        public void SendSecretionChanges(bool secretionEyesEnabled, bool secretionEarsEnabled, bool secretionNoseEnabled, bool secretionMouthEnabled, bool secretionFrothEnabled, string urineFlowType, int v)
        {
            // Sends the given eyes, ears, nose, mouth, froth and urine values in one call, with
            // the sweat level taken from the current SecretionSweatEnabled property. Exceptions,
            // including a missing service, are reported to the warning manager.
            try {
                secretionService.SetSecretionValues(secretionEyesEnabled, secretionEarsEnabled, secretionNoseEnabled, secretionMouthEnabled, secretionFrothEnabled, urineFlowType, GetSecretionSweatValue(SecretionSweatEnabled));
            }
            catch (Exception exc) {
                ClientWarningManager.Instance.reportException(exc);
            }
        }
    }


}
