/*
 * Drives the birthing screen by turning server-side birthing parameters into view flags and
 * commands, combined with the shared BirthingStates object, the CTG library and hardware warning
 * alerts. SetupParameters must run before the parameter-backed members work, because it creates
 * every parameter mirror and the listener that keeps the related flags in step; SessionStarting
 * then resets the per-session state. Nearly every parameter change, log event and CTG selection
 * ends in UpdateButtonStates, which recomputes the directive buttons, the edit and setup buttons
 * and the simulated clamp state. Commands write back to the parameters, send named events through
 * the net client, or open the delivery configuration window, whose result is applied in
 * DeliveryConfigResult. A forced delivery starts a polling worker on a background task; it clears
 * the force-push parameter when pushing stops, the sled reaches its end or retracts, or the time
 * limit passes.
 */
using CtgGUI;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Tools;
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.LogView;
using FensaRel.Manikin_PC_Status;
using FensaRel.Obstetrics;
using FensaRel.Obstetrics.BirthingAnimation;
using FensaRel.Obstetrics.ClampServices;
using FensaRel.Obstetrics.DeliveryConfiguration;
using FensaRel.Obstetrics.Timeline;
using FensaRel.Properties;
using FensaRel.Warnings;
using NetClientLib;
using NetParamLibCS;
using SapsCommonResources;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using ElteNo;
using Log = ElteNoPublic.Tools.Log;
using Resources = FensaRel.Properties.Resources;

namespace FensaRel
{
	/// <summary>
	/// The view model for "NEW" obstetrics view.
	/// </summary>
	public class Obstetrics_VM : PropertyChangedBase
	{
        #region Members
        /// <summary>
        /// Shared state object handed to the animation, timeline and configuration view models in
        /// the constructor; its PropertyChanged re-runs UpdateSelectedContractions and, through it,
        /// every button computation.
        /// </summary>
        readonly BirthingStates birthingStates = new BirthingStates();
        /// <summary>
        /// May be null, as the parameterless constructor passes null; each use here goes through a
        /// null check or ?. so the sync-sound features then do nothing.
        /// </summary>
        private readonly ISoundControl soundControl;
        private readonly Action showConfirmBabyInstallationAction;
        /// <summary>
        /// Default value until SetupCapabilities stores the session's manikin name.
        /// </summary>
        private string manikinType = "MamaAnne";
        /// <summary>
        /// True only while the delivering parameter is set and the pause-delivering parameter is
        /// not; a parameter not yet created counts as false, so this is false before
        /// SetupParameters.
        /// </summary>
        public bool IsDelivering => (isDeliveringDoc?.paramValue ?? false) && !(pauseDeliveringDoc?.paramValue ?? false);
        public BirthingStates BirthingStates => birthingStates;
        bool isBirthingVisible = true;
        bool isSetupVisible = true;
        bool hasContractionsSet = true; //Used to enable setup screen when resuming after pause. Initiated to true for R3 when the setup screen is not shown at first.
        string configTitleComplicationText = string.Empty;
        string configTitleText = string.Empty;
        /// <summary>
        /// Created once in the constructor and reused for every configuration window; the
        /// ConfigTitleText setter also pushes its title into it.
        /// </summary>
        private readonly DeliveryConfigWindowViewModel deliveryConfigWindowViewModel;
        /// <summary>
        /// Non-null only while a configuration window exists; DeliveryConfigResult sets it back to
        /// null so the next edit builds a new window.
        /// </summary>
        private DeliveryConfigWindow configWindow;
        /// <summary>
        /// Set by a Save result; while set, EditDeliveryConfigCommand skips reloading live
        /// simulation values, so the operator's unsaved inputs are shown again.
        /// </summary>
        private bool configWindowFrozen = false;
        /// <summary>
        /// An Anterior presentation counts as configured by itself; otherwise ClientConfigReady
        /// must be true and ClientConfigPerformed must equal exactly 1. Example: ready true with
        /// performed 2 gives false.
        /// </summary>
        public bool IsConfigDone => fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.Anterior) || ((clientConfigReadyDoc?.paramValue ?? false) && clientConfigPerformedDoc?.paramValue == 1);
        /// <summary>
        /// Compares the presentation string with the Breech enum text; a missing parameter or value
        /// gives false.
        /// </summary>
        private bool IsBreech => fetalPresentationDoc?.paramValue?.Equals(FetalPresentationEnumToString(FetalPresentationEnum.Breech)) == true;
        private readonly CtgLibraryViewModel ctgLibrary;
        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsClampLocked
        {
            get { return isClampLocked; }
            set
            {
                isClampLocked = value;
                NotifyPropertyChanged(nameof(IsClampLocked));
            }
        }
        
        public string ManikinType
        {
            get { return manikinType; }
            set
            {
                if (manikinType != value)
                {
                    manikinType = value;
                    NotifyPropertyChanged(nameof(ManikinType));
                }
            }
        }

        public bool IsPaused => pauseDoc?.paramValue ?? false;

        public Action<bool> IsADMActiveChangedCallback { get; set; }

        public BirthingTimelineViewModel BirthingTimelineViewModel { get; }

        public BirthingAnimationViewModel BirthingAnimationViewModel { get; }

        public bool IsBirthingVisible
        {
            // The stored flag is ANDed with IsConfigDone, so setting it true still shows nothing
            // until configuration is done; the config parameter listeners re-raise this property
            // for that reason.
            get { return isBirthingVisible && IsConfigDone; }
            set
            {
                isBirthingVisible = value;
                NotifyPropertyChanged(nameof(IsBirthingVisible));
            }
        }

        /// <summary>
        /// Mirrors the sound control's current selection and is refreshed by SynchSoundChanged.
        /// </summary>
        bool isSynchSoundActive = false;
        public bool IsSynchSoundActive
        {
            get { return isSynchSoundActive; }
            set
            {
                isSynchSoundActive = value;
                NotifyPropertyChanged(nameof(IsSynchSoundActive));
            }
        }

        /// <summary>
        /// Latches true once sync sound has been active this session; SessionStarting clears it,
        /// and ToggleSynchSoundCommand uses it to choose between first-time setup and a plain
        /// toggle.
        /// </summary>
        bool hasSyncSoundBeenActivated = false;

        public bool HasSyncSoundBeenActivated
        {
            get => hasSyncSoundBeenActivated;
            set
            {
                hasSyncSoundBeenActivated = value;
                NotifyPropertyChanged(nameof(HasSyncSoundBeenActivated));
            }
        }

        public bool IsSetupVisible
        {
            get { return isSetupVisible; }
            set
            {
                isSetupVisible = value;
                NotifyPropertyChanged(nameof(IsSetupVisible));
                // ShowComplicationsText depends on IsSetupVisible, so it is raised together with
                // it.
                NotifyPropertyChanged(nameof(ShowComplicationsText));
            }
        }

        bool isEditVisible = false;

        public bool IsEditVisible
        {
            get => isEditVisible;
            set
            {
                isEditVisible = value;
                NotifyPropertyChanged(nameof(IsEditVisible));
            }
        }

        bool isForcePushing = false;

        public bool IsForcePushing
        {
            get => isForcePushing;
            set 
            {
                // Only real changes go on, so assigning the same value again neither restarts the
                // timeout nor re-hides buttons; ExecuteDeliverNow relies on this after the
                // parameter listener has already set true.
                if (isForcePushing != value)
                {
                    // On the true-to-false edge the birthing states are told to override the
                    // head-delivered state before the new value is stored.
                    if (isForcePushing && !value)
                    {
                        // Display push character
                        birthingStates.OverrideHeadDeliveredDueToForcedDelivery();
                    }

                    isForcePushing = value;
                    NotifyPropertyChanged(nameof(IsForcePushing));

                    if (BirthingAnimationViewModel != null)
                    {
                        BirthingAnimationViewModel.IsForcePushing = value;
                    }

                    // Entering force push hides every directive and setup button at once; later
                    // UpdateButtonStates runs keep edit and setup hidden because the force-push
                    // parameter is set by then.
                    if (value)
                    {
                        // Hide buttons when we force push
                        ShowDeliverNow = false;
                        ShowConfirmBabyDelivery = false;
                        ShowConfirmPlacentaDelivery = false;
                        ShowPauseDelivery = false;
                        IsSetupVisible = false;
                        ShowResolveShoulderDystocia = false;

                        // Only a virtual manikin gets its remaining-contraction count zeroed.
                        if (ObsaVex.SessionManager.get().IsVirtualManikin
                            && deliverInXContractionsDoc != null)
                        {
                            // setting DeliverInXContractions = 0 will make the birthing logic associate it
                            // to "No contractions. Baby is delivering"
                            deliverInXContractionsDoc.paramValue = 0;
                        }

                        // Starts the background timeout that later clears the force-push
                        // parameter.
                        StartForcedDeliveryTimeout();
                    }
                }
            }
        }


        /// <summary>
        /// With no presentation parameter yet the answer is true; once it exists, Unknown and
        /// Anterior both give false and every other presentation gives true.
        /// </summary>
        public bool IsADMActive
        {
            get
            {
                if (fetalPresentationDoc != null)
                {
                    FetalPresentationEnum presentation = FetalPresentationEnumFromString(fetalPresentationDoc.paramValue);
                    return presentation != FetalPresentationEnum.Unknown
                        && presentation != FetalPresentationEnum.Anterior;
                }
                return true;
            }
        }

        /// <summary>
        /// True only for face presentation (MentoPosterior) while the setup button is visible;
        /// false before SetupParameters creates the parameter.
        /// </summary>
        public bool ShowComplicationsText => fetalPresentationDoc != null && IsSetupVisible && FetalPresentationEnumFromString(fetalPresentationDoc.paramValue) == FetalPresentationEnum.MentoPosterior;

        bool showPauseDelivery = false;
        public bool ShowPauseDelivery
        {
            get => showPauseDelivery;
            set
            {
                showPauseDelivery = value;
                NotifyPropertyChanged(nameof(ShowPauseDelivery));
            }
        }

        bool showResolveShoulderDystocia = false;
        public bool ShowResolveShoulderDystocia
        {
            get => showResolveShoulderDystocia;
            set
            {
                showResolveShoulderDystocia = value;
                NotifyPropertyChanged(nameof(ShowResolveShoulderDystocia));
            }
        }

        bool showConfirmBabyDelivery = false;
        public bool ShowConfirmBabyDelivery
        {
            get => showConfirmBabyDelivery;
            set
            {
                showConfirmBabyDelivery = value;
                NotifyPropertyChanged(nameof(ShowConfirmBabyDelivery));
            }
        }

        bool showConfirmPlacentaDelivery = false;
        public bool ShowConfirmPlacentaDelivery
        {
            get => showConfirmPlacentaDelivery;
            set
            {
                showConfirmPlacentaDelivery = value;
                NotifyPropertyChanged(nameof(ShowConfirmPlacentaDelivery));
            }
        }

        bool canResumeDelivery = false;
        public bool HasContractionsSet
        {
            get => hasContractionsSet;
            set
            {
                hasContractionsSet = value;
                NotifyPropertyChanged(nameof(HasContractionsSet));
            }
        }

        /// <summary>
        /// Recomputed in UpdateButtonStates as true when not delivering and at least one
        /// contraction remains; example: paused with 2 left gives true, 0 left gives false.
        /// </summary>
        public bool CanResumeDelivery
        {
            get => canResumeDelivery;
            set
            {
                canResumeDelivery = value;
                NotifyPropertyChanged(nameof(CanResumeDelivery));
            }
        }

        public string ConfigTitleComplicationText
        {
            get => configTitleComplicationText;
            set 
            { 
                configTitleComplicationText = value;
                NotifyPropertyChanged(nameof(ConfigTitleComplicationText));
            }
        }

        public string ConfigTitleText
        {
            get => configTitleText;
            private set 
            { 
             configTitleText = value;
                // The setter also copies the title into the shared configuration view model so an
                // open window shows the same text; being private, only UpdateConfigTitleText
                // writes it.
                deliveryConfigWindowViewModel.DeliveryConfigViewModel.ConfigTitleText = value;
                NotifyPropertyChanged(nameof(ConfigTitleText));
            }
        }

        bool _isEnabled = true;
        /// <summary>
        /// False whenever any delivery hardware alert flag is set; recomputed by the alert handler
        /// attached in the constructor.
        /// </summary>
        public bool IsEnabled 
        {
            get=> _isEnabled;
            set 
            { 
                _isEnabled = value;
                NotifyPropertyChanged(()=> IsEnabled);
            } 
        }

        private bool _isOverheated;
        private bool _isMissingDeliveryModule;
        private bool _isMissingDeliveryPuck;
        private bool _hasWrongPuck;
        private bool isClampLocked;
        /// <summary>
        /// Simulation time in milliseconds when a forced delivery started; 0 means none has started
        /// this session, and UpdateButtonStates keeps edit and setup hidden for any other value
        /// until SessionStarting resets it.
        /// </summary>
        private int forcedDeliverStartMs;
        /// <summary>
        /// Forced-push limits in milliseconds, 3 s on a virtual manikin and 45 s otherwise; the
        /// worker extends them while paused or disconnected.
        /// </summary>
        private const int FORCED_DELIVERY_PUSH_TIMEOUT_VIRTUAL_MS = 3000;
        private const int FORCED_DELIVERY_PUSH_TIMEOUT_SIMULATOR_MS = 45000;

        /// <summary>
        /// Mirrors of server parameters from the birthing parameter list; all stay null until
        /// SetupParameters creates them, which is why most reads use ?. with a fallback value.
        /// </summary>
        private ParameterDocValue<bool> clientConfigReadyDoc;
        private ParameterDocValue<int> clientConfigPerformedDoc;
        private ParameterDocValue<bool> deliveryClampLockedDoc;
        private ParameterDocValue<bool> forcePushDoc;
        private ParameterDocValue<string> fetalPresentationDoc;
        private ParameterDocValue<string> fetalPositionDoc;
        private ParameterDocValue<bool> isDeliveringDoc;
        private ParameterDocValue<bool> pauseDeliveringDoc;
        private ParameterDocValue<bool> shoulderDystociaDoc;
        private ParameterDocValue<int> deliverInXContractionsDoc;
        private ParameterDocValue<int> ctgUADuration;
        private ParameterDocValue<int> ctgUAInterval;
        private ParameterDocValue<double> ctgUAIntensity;
        private ParameterDocValue<string> contractionPhaseDoc;
        private ParameterDocEventBool pauseDoc;
        private ParameterDocValue<bool> isContinuousPushingDoc;
        private ParameterDocValue<bool> isAssistedDeliveryDoc;

        /// <summary>
        /// This and the next three alert flags notify only when their value changes; the
        /// constructor's alert handler assigns them.
        /// </summary>
        public bool IsOverheated
        {
            get => _isOverheated;
            set
            {
                if (value != _isOverheated)
                {
                    _isOverheated = value;
                    NotifyPropertyChanged(nameof(IsOverheated));
                }
            }
        }

        public bool IsMissingDeliveryModule
        {
            get => _isMissingDeliveryModule;
            set
            {
                if (value != _isMissingDeliveryModule)
                {
                    _isMissingDeliveryModule = value;
                    NotifyPropertyChanged(nameof(IsMissingDeliveryModule));
                }
            }
        }

        public bool IsMissingDeliveryPuck
        {
            get => _isMissingDeliveryPuck;
            set
            {
                if (value != _isMissingDeliveryPuck)
                {
                    _isMissingDeliveryPuck = value;
                    NotifyPropertyChanged(nameof(IsMissingDeliveryPuck));
                }
            }
        }

        public bool HasWrongPuck
        {
            get => _hasWrongPuck;
            set
            {
                if (value != _hasWrongPuck)
                {
                    _hasWrongPuck = value;
                    NotifyPropertyChanged(nameof(HasWrongPuck));
                }
            }
        }

        /// <summary>
        /// Live contraction duration, set from its parameter, from the CTG library selection or
        /// from an activated configuration; UpdateSelectedContractions reads it together with
        /// CTGInterval.
        /// </summary>
        int ctgDuration = 0;
        public int CTGDuration
        {
            get => ctgDuration;
            set
            {
                if (ctgDuration != value)
                {
                    ctgDuration = value;
                    NotifyPropertyChanged(nameof(CTGDuration));
                }
            }
        }

        int ctgInterval = 0;
        public int CTGInterval
        {
            get => ctgInterval;
            set
            {
                if (CTGInterval != value)
                {
                    ctgInterval = value;
                    NotifyPropertyChanged(nameof(CTGInterval));
                }
            }
        }

        double ctgIntensity = 0;
        public double CTGIntensity
        {
            get => ctgIntensity;
            set
            {
                if (CTGIntensity != value)
                {
                    ctgIntensity = value;
                    NotifyPropertyChanged(nameof(CTGIntensity));
                }
            }
        }

        /// <summary>
        /// Starts true so Deliver now is offered before the first UpdateButtonStates.
        /// </summary>
        bool showDeliverNow = true;
        public bool ShowDeliverNow
        {
            get => showDeliverNow;
            set
            {
                showDeliverNow = value;
                NotifyPropertyChanged(nameof(ShowDeliverNow));
            }
        }

        #endregion //Members

        #region Constructor
        /// <summary>
        /// As the program's obstetrics pane creates it: with its own CTG library and no
        /// synchronized-sound control or installation action handed in.
        /// </summary>
        public Obstetrics_VM() : this(new CtgLibraryViewModel(), null, null)
        {
        }

        /// <summary>
        /// This viewmodel keeps track of birthingtimelineviewmodel, animationviewmodel, and controls any other elements needed to render birthing page.
        /// </summary>
        /// <param name="ctgLibrary"></param>
        /// <param name="soundControl"></param>
        public Obstetrics_VM(CtgLibraryViewModel ctgLibrary, ISoundControl soundControl, Action showConfirmBabyInstallationAction)
        {
            // Stored first because the timeline and configuration view models below are built on
            // the same library.
            this.ctgLibrary = ctgLibrary;
            this.soundControl = soundControl;
            this.showConfirmBabyInstallationAction = showConfirmBabyInstallationAction;
            // Any birthing-state change re-runs UpdateSelectedContractions, which in turn
            // refreshes all buttons.
            birthingStates.PropertyChanged += BirthingStates_PropertyChanged;
            // Attached to the warning singleton for the life of the program; each alert update
            // recomputes all hardware flags from scratch.
            WarningManager.Instance.StateAlertsUpdated += () =>
            {
                // Cleared first so a condition skipped by the chain below ends as false instead of
                // keeping an old value; IsMissingDeliveryModule needs no reset because it is
                // always assigned next.
                IsOverheated = IsMissingDeliveryPuck = HasWrongPuck = false;

                // Note: Keep the active order of how the alerts are checked,
                // don't let the overheat condition overwrite the module missing state
                // and don't let the wrong puck condition overwrite the missing puck condition

                IsMissingDeliveryModule = WarningManager.Instance.IsStateAlertActive("DELIVERY_SYSTEM_MISSING");
                if (!IsMissingDeliveryModule) // if the module is not missing
                {
                    // Either of two state alert codes marks the module as overheated.
                    IsOverheated = WarningManager.Instance.IsStateAlertActive("{priority:1,function:2,errorCode:51}") ||
                        WarningManager.Instance.IsStateAlertActive("{priority:1,function:2,errorCode:101}");
                    if (!IsOverheated) // if it's not overheated
                    {
                        IsMissingDeliveryPuck = WarningManager.Instance.IsStateAlertActive("DELIVERY_PUCK_MISSING");
                        if (!IsMissingDeliveryPuck) // if the puck is not missing
                        {
                            // Both wrong-puck alerts, cephalic and breech, map to one flag,
                            // checked only when the puck is present.
                            HasWrongPuck =
                                WarningManager.Instance.IsStateAlertActive("DELIVERY_PUCK_CEPHALIC_WRONG") ||
                                WarningManager.Instance.IsStateAlertActive("DELIVERY_PUCK_BREECH_WRONG");
                        }
                    }
                }

                // Example: module present but puck missing gives IsMissingDeliveryPuck true,
                // HasWrongPuck left false, and IsEnabled false.
                IsEnabled = !IsMissingDeliveryModule && !IsMissingDeliveryPuck && !IsOverheated && !HasWrongPuck;
            };
            // The animation view model is built first because the timeline takes its
            // AnimationConfiguration.
            BirthingAnimationViewModel = new BirthingAnimationViewModel(birthingStates);
			BirthingTimelineViewModel = new BirthingTimelineViewModel(ctgLibrary, birthingStates, true, BirthingAnimationViewModel.AnimationConfiguration, soundControl);
            deliveryConfigWindowViewModel = new DeliveryConfigWindowViewModel(ctgLibrary, birthingStates, soundControl);
            
            // Log event notifications from the messenger reach LogEventNotify for the life of this
            // object.
            ObsaVex.Messenger.Subscribe<LogEventNotification>(LogEventNotify);

            // CTG preset selections update the live CTG values through CtgLibrary_PropertyChanged.
            ctgLibrary.PropertyChanged += CtgLibrary_PropertyChanged;

            // Each time the timeline creates its steps, the animation is handed the same step
            // list.
            BirthingTimelineViewModel.TimeLineStepsCreated += () =>
            {
                BirthingAnimationViewModel.UpdateTimelineSteps(BirthingTimelineViewModel.TimeLineSteps);
            };
        }
        #endregion //Constructor
        
        private void BirthingStates_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateSelectedContractions();
        }
        
        /// <summary>
        /// Each sub view model is set up for the manikin before ManikinType takes its string name.
        /// </summary>
        public void SetupCapabilities(ManikinNameEnum manikin)
        {
            BirthingTimelineViewModel.SetupCapabilities(manikin);
            BirthingAnimationViewModel.SetupCapabilities(manikin);
            deliveryConfigWindowViewModel.SetupCapabilities(manikin);

            ManikinType = ManikinNameEnumToString(manikin);
        }

        /// <summary>
        /// Re-reads the sound control's selection; with no sound control the flag becomes false.
        /// </summary>
        protected void SynchSoundChanged()
        {
            IsSynchSoundActive = soundControl?.IsSynchSoundSelected ?? false;

            // Only turns the latch on, never off; SessionStarting is the one place it is cleared.
            HasSyncSoundBeenActivated |= IsSynchSoundActive;
        }

        #region SessionStarting
        public void SessionStarting()
        {
            // Birthing states are reset first so the button computations below see fresh state.
            birthingStates.SessionStarting();
            forcedDeliverStartMs = 0; // reset the forced delivery timeout start time on new session start

            if (soundControl != null)
            {
                // Removing before adding keeps exactly one subscription when sessions start
                // repeatedly on the same object.
                soundControl.SynchSoundChangedEvent -= SynchSoundChanged;
                soundControl.SynchSoundChangedEvent += SynchSoundChanged;
                SynchSoundChanged();
            }

            // Cleared after the first read, so a sync sound that is already active latches again
            // only at the SynchSoundChanged call further down.
            HasSyncSoundBeenActivated = false;
            BirthingTimelineViewModel.SessionStarting();
            BirthingAnimationViewModel.SessionStarting();
            deliveryConfigWindowViewModel.SessionStarting();
            IsEditVisible = false;
            // Setup starts visible with contractions unset, then UpdateButtonStates recomputes
            // both from current values.
            IsSetupVisible = true;
            HasContractionsSet = false;
            UpdateConfigTitleText(true);
            // With initialization a virtual manikin starts with the clamp locked for a Posterior
            // presentation and unlocked otherwise.
            UpdateSimulatedClampState(initialization: true);
            SynchSoundChanged();
            UpdateButtonStates();
        }
        #endregion

        #region SetupParameters
        /// <summary>
        /// Must run before the parameter-backed members work: it prepares the CTG library and sub
        /// view models, creates each server mirror parameter with a listener for the flags that
        /// depend on it, then applies session capabilities and refreshes buttons and title.
        /// </summary>
        public void SetupParameters()
        {
            ctgLibrary.SetupParameters();
            BirthingTimelineViewModel.SetupParameters();
            BirthingAnimationViewModel.SetupParameters();
			deliveryConfigWindowViewModel.SetupParameters();

            ParameterMaker maker = ParameterMaker.sGet();
            // Each parameter is created by name from the birthing list and cast to the value type
            // read here; a direct cast throws on a mismatched type, while the as-casts further
            // down give null.
            forcePushDoc = (ParameterDocValue<bool>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.UI_BIRTH_FORCE_PUSH), ParameterType.IntType);
            forcePushDoc?.AddValueListener((e, a) =>
			{
                // Setup is hidden before IsForcePushing is applied, then the buttons are
                // recomputed.
                if (forcePushDoc.paramValue)
                {
                    IsSetupVisible = false;
                }

                IsForcePushing = forcePushDoc.paramValue;
                UpdateButtonStates();
            });
            IsForcePushing = forcePushDoc.paramValue; // Make sure that IsForcePushing triggers now in case it reloads while force pushing
            // Applies the same setup hiding as the listener for a value already set at load.
            if (forcePushDoc.paramValue)
            {
                IsSetupVisible = false;
            }

            clientConfigReadyDoc = (ParameterDocValue<bool>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "ClientConfigReady", ParameterType.IntType);
            // IsConfigDone reads both config parameters, so each listener re-raises it and
            // IsBirthingVisible, which depends on it.
            clientConfigReadyDoc?.AddValueListener((e, a) =>
            {
                NotifyPropertyChanged(nameof(IsConfigDone));
                NotifyPropertyChanged(nameof(IsBirthingVisible));
            });

            clientConfigPerformedDoc = (ParameterDocValue<int>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "ClientConfigPerformed", ParameterType.IntType);
            clientConfigPerformedDoc?.AddValueListener((e, a) =>
            {
                NotifyPropertyChanged(nameof(IsConfigDone));
                NotifyPropertyChanged(nameof(IsBirthingVisible));
            });

            deliveryClampLockedDoc = (ParameterDocValue<bool>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.UI_DELIVERY_CLAMP_LOCKED), ParameterType.IntType);
            deliveryClampLockedDoc?.AddValueListener((e, a) =>
            {
                // The lock flag follows the server parameter; on a virtual manikin
                // UpdateSimulatedClampState may overwrite it.
                IsClampLocked = deliveryClampLockedDoc?.paramValue ?? false;
            });

            fetalPresentationDoc = (ParameterDocValue<string>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_FETALPRESENTATION), ParameterType.IntType);
            fetalPresentationDoc?.AddValueListener((e, a) =>
            {
                // A presentation change rebuilds the title, updates birthing visibility, re-raises
                // the ADM and complication flags, passes IsADMActive to the optional callback and
                // resets the simulated clamp.
                UpdateConfigTitleText(true);
                IsBirthingVisible = fetalPresentationDoc.paramValue != FetalPresentationEnumToString(FetalPresentationEnum.Anterior); // enable birthing UI if we are not in R3/diagnosis
                NotifyPropertyChanged(nameof(IsADMActive));
                NotifyPropertyChanged(nameof(ShowComplicationsText));
                IsADMActiveChangedCallback?.Invoke(IsADMActive);
                NotifyPropertyChanged(nameof(IsConfigDone));
                NotifyPropertyChanged(nameof(IsBirthingVisible));

                UpdateSimulatedClampState(initialization: true);
            });
            IsBirthingVisible = fetalPresentationDoc?.paramValue != FetalPresentationEnumToString(FetalPresentationEnum.Anterior); // disable birthing UI if we are in R3/diagnosis on init.
            NotifyPropertyChanged(nameof(IsADMActive));
            IsADMActiveChangedCallback?.Invoke(IsADMActive);

            fetalPositionDoc = (ParameterDocValue<string>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_FETALPOSITION), ParameterType.IntType);
            // The fetal position only feeds the title text.
            fetalPositionDoc?.AddValueListener((e, a) =>
            {
                UpdateConfigTitleText(true);
            });

			isDeliveringDoc = (ParameterDocValue<bool>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_ISDELIVERING), ParameterType.IntType);
			// A start or stop of delivery changes IsDelivering, the title, the buttons and the
			// contraction flag.
			isDeliveringDoc?.AddValueListener((e, a) =>
			{
				NotifyPropertyChanged(nameof(IsDelivering));
                UpdateConfigTitleText(true);
				UpdateButtonStates();
                UpdateSelectedContractions();
            });
			
			pauseDeliveringDoc = (ParameterDocValue<bool>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_PAUSEDELIVERING), ParameterType.IntType);
			// A pause only changes IsDelivering and the contraction flag, which also refreshes the
			// buttons.
			pauseDeliveringDoc?.AddValueListener((e, a) =>
			{
				NotifyPropertyChanged(nameof(IsDelivering));
                UpdateSelectedContractions();
			});

            // Fetched with as, so a mismatched type leaves them null and reads fall back to false;
            // only assisted delivery gets a listener, the continuous-pushing value is read when
            // needed.
            isContinuousPushingDoc = maker.createServerMirrorParameter( BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_CONTINUOUSPUSHING), ParameterType.IntType) as ParameterDocValue<bool>;
            isAssistedDeliveryDoc = maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_ASSISTEDDELIVERY), ParameterType.IntType) as ParameterDocValue<bool>;
            isAssistedDeliveryDoc?.AddValueListener((sender, args) => NotifyPropertyChanged(nameof(IsAssistedDelivery)));

            shoulderDystociaDoc = maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_SHOULDERDYSTOCIA), ParameterType.IntType) as ParameterDocValue<bool>;
            shoulderDystociaDoc?.AddValueListener(OnShoulderDystociaChanged);
            // Called once with null arguments so the title reflects the dystocia value already
            // present.
            OnShoulderDystociaChanged(this, null);

            deliverInXContractionsDoc = (ParameterDocValue<int>)ParameterMaker.sGet().createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_DELIVERINXCONTRACTIONS), ParameterType.IntType);
            deliverInXContractionsDoc?.AddValueListener((e, a) =>
            {
                UpdateSelectedContractions();
                // Once delivery has begun and fewer than 3 contractions remain (0, 1 or 2),
                // editing in the configuration window is switched off; nothing here switches it
                // back on.
                if ((deliverInXContractionsDoc?.paramValue ?? 0) < 3 && birthingStates.HasADMBeenDelivering && this.deliveryConfigWindowViewModel != null)
                {
                    this.deliveryConfigWindowViewModel.CanEdit = false;
                }
            });

            ctgUADuration = (ParameterDocValue<int>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_CTGUADURATION), ParameterType.IntType);
            // Each new duration updates the live value, the contraction flag and the timeline; the
            // interval listener below does the same.
            ctgUADuration.AddValueListener((e, a) =>
            {
                CTGDuration = ctgUADuration.paramValue;
                UpdateSelectedContractions();
                BirthingTimelineViewModel.UpdateTimeline();
            });

            ctgUAInterval = (ParameterDocValue<int>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_CTGUAINTERVAL), ParameterType.IntType);
            ctgUAInterval.AddValueListener((e, a) =>
            {
                CTGInterval = ctgUAInterval.paramValue;
                UpdateSelectedContractions();
                BirthingTimelineViewModel.UpdateTimeline();
            });

            ctgUAIntensity = (ParameterDocValue<double>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_CTGUAINTENSITY), ParameterType.IntType);
            // Intensity only updates the live value and plays no part in HasContractionsSet.
            ctgUAIntensity.AddValueListener((e, a) =>
            {
                CTGIntensity = ctgUAIntensity.paramValue;
            });

            contractionPhaseDoc = (ParameterDocValue<string>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.SIM_CONTRACTIONPHASE), ParameterType.IntType);
            contractionPhaseDoc.AddValueListener((s, e) =>
            {
                NotifyPropertyChanged("ContractionPhase");
                // Passes the current simulation time, remaining contractions and phase plus the
                // delivering, continuous-pushing, dystocia and breech flags; missing parameters
                // are passed as 0, null or false.
                birthingStates.OnContractionPhaseChanged(
                    BirthingTimelineViewModel.SimulationTimeCentiSeconds,
                    deliverInXContractionsDoc?.paramValue ?? 0,
                    contractionPhaseDoc?.paramValue,
                    IsDelivering,
                    isContinuousPushingDoc?.paramValue ?? false,
                    shoulderDystociaDoc?.paramValue ?? false,
                    IsBreech);
                UpdateButtonStates();
            });
            NotifyPropertyChanged("ContractionPhase"); // Enforce UI update in case the doc value is already set when changing scenario

            pauseDoc = (ParameterDocEventBool)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "Pause Simulation", ParameterType.IntType);
            // Pause also re-reads the sync-sound selection.
            pauseDoc.AddValueListener((s, e) =>
            {
                NotifyPropertyChanged(nameof(IsPaused));
                SynchSoundChanged();
            });

            // Computes the contraction flag once from the values now present, which also refreshes
            // the buttons.
            UpdateSelectedContractions();

			// Capabilities come from the current session's manikin type.
			SetupCapabilities(ObsaVex.SessionManager.get().ManikinType);
			
			UpdateButtonStates();
            UpdateConfigTitleText(true);
		}
        #endregion //SetupParameters

        private void CtgLibrary_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only two changes matter: a new UA preset while no combined pattern is selected reads
            // the values without a preset, and a new combined preset with a pattern reads them
            // from that preset; any other property change is ignored.
            if (e.PropertyName == nameof(CtgLibraryViewModel.SelectedUaPreset) && ctgLibrary.SelectedCombinedPreset?.Pattern == null)
            {
                (int Interval, int Duration, double Intensity) = BirthingFunctions.ExtractCurrentCtgVariables(ctgLibrary, null);
                CTGDuration = Duration;
                CTGInterval = Interval;
                CTGIntensity = Intensity;
                UpdateSelectedContractions();

            }
            else if (e.PropertyName == nameof(CtgLibraryViewModel.SelectedCombinedPreset) && ctgLibrary.SelectedCombinedPreset?.Pattern != null)
            {
                (int Interval, int Duration, double Intensity) = BirthingFunctions.ExtractCurrentCtgVariables(ctgLibrary, ctgLibrary.SelectedCombinedPreset);
                CTGDuration = Duration;
                CTGInterval = Interval;
                CTGIntensity = Intensity;
                UpdateSelectedContractions();
            }
        }

        /// <summary>
        /// Matches the listener signature so it can also be called directly with null arguments.
        /// </summary>
        private void OnShoulderDystociaChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            UpdateConfigTitleText(true);
        }

        private void LogEventNotify(LogEventNotification list)
        {
            // A null notification is ignored.
            if (list == null)
            {
                return;
            }

            try
            {
                // OnLogChange returns whether the states changed enough to need the buttons
                // refreshed; any exception is logged as a warning and not rethrown into the
                // messenger.
                if (birthingStates.OnLogChange(
                    list.Events,
                    IsDelivering,
                    isContinuousPushingDoc?.paramValue ?? false,
                    shoulderDystociaDoc?.paramValue ?? false,
                    IsBreech))
                {
                    UpdateButtonStates();
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Excpetion trying to update state from logs: {ex}");
            }
        }

        /// <summary>
        /// Contractions count as set when both live duration and interval are positive, or both
        /// values from the CTG library selection are. Example: live 0 and 0 with library 60 and 180
        /// gives true; live 60 and 0 with library 0 and 0 gives false.
        /// </summary>
        void UpdateSelectedContractions()
        {
            (int operatorCTGDuration, int operatorCTGInterval, _) = BirthingFunctions.ExtractCurrentCtgVariables(ctgLibrary, ctgLibrary.SelectedCombinedPreset, true);
            HasContractionsSet =
                (CTGDuration > 0 && CTGInterval > 0) || (operatorCTGDuration > 0 && operatorCTGInterval > 0);

            // sometimes due to poor scheduling UpdateSelectedContractions may be called before UpdateButtonStates but needs values from it
            // re-evaluate (probably could make two seperate properties from this)
            UpdateButtonStates();
        }

        /// <summary>Closing the program closes the delivery configuration window and stops the birth animation.</summary>
        public void PrepareToClose()
        {
            // The configuration window is closed before the animation is disposed.
            CloseBirthSetupEditor();
            BirthingAnimationViewModel.Dispose();
        }

        /// <summary>The configuration title is made in code, so a new language makes it again.</summary>
        public void LanguageUpdated()
        {
            UpdateConfigTitleText(true);
        }

        /// <summary>
        /// Close failures are logged and swallowed; configWindow is not cleared here.
        /// </summary>
        public void CloseBirthSetupEditor()
		{
            if (configWindow != null)
            {
                try
                {
                    configWindow.Close();
                }
                catch(Exception ex)
                {
                    Log.Info(ex, "Error closing birth edit window");
                }
            }
		}

        /// <summary>
        /// Builds the title as the module name, plus ", " and the translated fetal position for a
        /// cephalic presentation other than face, and sets a separate complication suffix for
        /// shoulder dystocia.
        /// </summary>
        private void UpdateConfigTitleText(bool force)
        {
            // True only for MentoPosterior; it drops the position part of the title.
            bool forcedDelivery = fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.MentoPosterior);

            // don't change the complication title (Face Presentation, Breech Delivery, etc) after we delivered
            if (!force && !string.IsNullOrEmpty(ConfigTitleText) && birthingStates.HasADMBeenDelivering)
            {
                // This guard applies only when force is false and a title already exists.
                return;
            }

            // fetal presentation
            if (IsBreech)
            {
                ConfigTitleText = Resources.BirthingSetupGuide_BreechModule;
            }
            else
            {
                ConfigTitleText = Resources.BirthingSetupGuide_CephalicModule;
                if (!forcedDelivery)
                {
                    string positionText = "";
                    if (fetalPositionDoc?.paramValue != null)
                    {
                        // The translation key is "FetalPositionEnum_" plus the raw parameter
                        // value; positionText stays empty when the value is null.
                        SessionResources.Get().Translate("FetalPositionEnum_" + fetalPositionDoc.paramValue, null, out positionText);
                    }

                    ConfigTitleText += ", " + positionText;
                }
            }

            // The leading space lets the suffix follow the title directly.
            string complicationText = (shoulderDystociaDoc?.paramValue ?? false) ? " " + Resources.BirthingTimeline_WithShoulderDystocia : string.Empty; 
            ConfigTitleComplicationText = complicationText;
        }

        private void UpdateShowResolveShoulderDystocia()
        {
            // Resolve shoulder dystocia shows while the head is delivered and contractions
            // continue, the timeline has not marked dystocia resolved and no force push has
            // happened.
            ShowResolveShoulderDystocia = !BirthingTimelineViewModel.IsShoulderDystociaResolved 
                && !birthingStates.HasBeenForcePushed
                && birthingStates.IsHeadDeliveredAndContracting;
        }

        private void UpdateShowConfirmBabyDelivery()
        {
            // Confirm baby shows once the head is delivered, dystocia is resolved and the baby not
            // yet confirmed, unless force pushing or delivery is paused.
            ShowConfirmBabyDelivery = !IsForcePushing && !birthingStates.IsBabyDelivered
                && birthingStates.IsHeadDelivered
                && BirthingTimelineViewModel.IsShoulderDystociaResolved
                && !(pauseDeliveringDoc?.paramValue ?? false);
        }

        private void UpdateShowConfirmPlacentaDelivery()
        {
            // Confirm placenta shows only when the timeline counts zero contractions left, the
            // baby is delivered and the placenta is not.
            ShowConfirmPlacentaDelivery = BirthingTimelineViewModel.DeliverInXContractions == 0
                && birthingStates.IsBabyDelivered
                && !birthingStates.IsPlacentaDelivered;
        }

        private void UpdateShowPauseDelivery()
        {
            // Pause shows only during delivery before head delivery starts, when no directive
            // button or setup button is visible and no force push has happened; it reads the
            // directive results, so it must follow their updates.
            ShowPauseDelivery = BirthingTimelineViewModel.IsDelivering
                && !BirthingStates.HasStartedHeadDelivery
                && !ShowResolveShoulderDystocia
                && !ShowConfirmBabyDelivery
                && !ShowConfirmPlacentaDelivery
                && !birthingStates.HasBeenForcePushed
                && !IsSetupVisible;
        }

        private void UpdateShowDeliverNow()
        {
            // Needs no past force push and no confirm-baby button; after shoulder dystocia more
            // than 2 contractions must remain, otherwise more than 1, or exactly 1 with the head
            // not yet delivered and pushed. Example: 2 left without dystocia shows it; 1 left
            // after the head is delivered and pushed hides it.
            ShowDeliverNow = !birthingStates.HasBeenForcePushed &&
                !ShowConfirmBabyDelivery &&
                (!birthingStates.WasInShoulderDystocia || BirthingTimelineViewModel.DeliverInXContractions > 2) &&
                (BirthingTimelineViewModel.DeliverInXContractions > 1
                || (BirthingTimelineViewModel.DeliverInXContractions == 1 && !birthingStates.IsHeadDeliveredAndPushed));
        }

        /// <summary>
        /// Runs the action given to the constructor.
        /// </summary>
        public ICommand ConfirmBabyInstallationCommand => new RelayCommand(_ =>
        {
            showConfirmBabyInstallationAction();
        });


        // Updates the edit and setup buttons to be visible at the start and end of a birthing procedure.
        // This means the edit buttons need to trigger on several properties. 
        private void UpdateButtonStates()
        {
            // directive buttons (CoF mode)
            UpdateShowResolveShoulderDystocia();
            // The directive buttons are computed first because the pause and deliver-now rules
            // read them.
            UpdateShowConfirmBabyDelivery();
            UpdateShowConfirmPlacentaDelivery();

            // mutually exclusive buttons
            UpdateShowPauseDelivery();
            UpdateShowDeliverNow();

            int deliverInXContractions = deliverInXContractionsDoc?.paramValue ?? 0;
            // Edit and setup stay hidden while the force-push parameter is set and from the moment
            // a forced delivery starts until SessionStarting resets forcedDeliverStartMs.
            bool showEditSetupAllowed = 
                forcedDeliverStartMs == 0 &&
                !(forcePushDoc?.paramValue ?? false);

            // A breech delivery needs 4 contractions left to keep editing, a cephalic one 3.
            int inOnXToEdgeLimitContractions = IsBreech ? 4 : 3;
            // Example: cephalic, delivery started, contractions set, baby not delivered, 2 left
            // and simulation time running hides edit; 3 left or simulation time 0 shows it.
            IsEditVisible = showEditSetupAllowed &&
                birthingStates.HasADMBeenDelivering && HasContractionsSet && !birthingStates.IsBabyDelivered && // show edit (ie. resume) after pause
                (deliverInXContractions >= inOnXToEdgeLimitContractions || ObsaVex.SessionManager.get().getSimulationTime() == 0);

            // && binds tighter than ||, so setup shows when contractions are unset with the baby
            // undelivered, or when ADM has never delivered, in both cases only if edit and setup
            // are allowed.
            IsSetupVisible =
                showEditSetupAllowed &&
                (!HasContractionsSet && !birthingStates.IsBabyDelivered ||
                !birthingStates.HasADMBeenDelivering);

            CanResumeDelivery = !IsDelivering && deliverInXContractions > 0;
            
            // close config window when conditions to configure no longer exist
            if (!IsEditVisible && !IsSetupVisible && configWindow != null)
            {
                Log.Info("Closing delivery setup window");
                CloseBirthSetupEditor();
            }

            // Runs last so the clamp check sees the final ShowConfirmBabyDelivery.
            UpdateSimulatedClampState();
        }

        void UpdateSimulatedClampState(bool initialization = false)
        {
            // Acts only on a virtual manikin after the presentation parameter exists; later calls
            // can only unlock, once Confirm baby shows.
            if (fetalPresentationDoc != null && ObsaVex.SessionManager.get().IsVirtualManikin)
            {
                if (initialization)
                {
                    IsClampLocked = fetalPresentationDoc.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.Posterior);
                }
                else if (IsClampLocked && ShowConfirmBabyDelivery)
                {
                    // in sim, the module clamp does not lock after initial setup, but when we reach deliver baby it does
                    IsClampLocked = false;
                }
            }
        }

        private void StartForcedDeliveryTimeout()
        {
            Log.Info("Start forced delivery timeout");
            // Centiseconds times 10 gives milliseconds; e.g. 1234 gives 12340.
            forcedDeliverStartMs = BirthingTimelineViewModel.SimulationTimeCentiSeconds * 10;
            // Without a force-push parameter the start time is still recorded, which hides edit
            // and setup, but no worker runs.
            if (forcePushDoc == null)
            {
                return;
            }

            // The worker runs on the thread pool, so its UpdateButtonStates calls and property
            // notifications happen on that thread.
            Task.Run(() => ForcedDeliveryTimeoutWorker());
        }

        /// <summary>
        /// Polls every 100 ms; the pass count timeoutMs / 100 is re-read each pass, giving 30
        /// passes on a virtual manikin and 450 otherwise, plus one per paused pass. Each exit
        /// clears or leaves cleared the force-push parameter and refreshes the buttons.
        /// </summary>
        private void ForcedDeliveryTimeoutWorker()
        {
            bool hasBeenPushing = false;
            int timeoutMs = ObsaVex.SessionManager.get().IsVirtualManikin ? FORCED_DELIVERY_PUSH_TIMEOUT_VIRTUAL_MS : FORCED_DELIVERY_PUSH_TIMEOUT_SIMULATOR_MS;
            const int sleepMs = 100;

            for (int i = 0; i < timeoutMs / sleepMs; i++)
            {
                // Latches the first true read, so a parameter that is still false at the start is
                // not taken as a stop.
                hasBeenPushing |= forcePushDoc.paramValue;

                // Pushing was stopped elsewhere; the parameter is already false, so only the
                // buttons are refreshed.
                if (hasBeenPushing && !forcePushDoc.paramValue)
                {
                    Log.Info("Forced delivery timeout aborted (forcePushDoc set back to 0)");
                    UpdateButtonStates();
                    return;
                }

                // The sled-end and retracting checks below only count once pushing has been seen.
                if (hasBeenPushing && birthingStates.IsModuleInEndPosition)
                {
                    Log.Info("Forced delivery timeout aborted (Sled in end position)");
                    forcePushDoc.paramValue = false;
                    UpdateButtonStates();
                    return;
                }

                if (hasBeenPushing && birthingStates.IsModuleRetracting)
                {
                    Log.Info("Forced delivery timeout aborted (Sled is retracting)");
                    forcePushDoc.paramValue = false;
                    UpdateButtonStates();
                    return;
                }

                // Elapsed time uses simulation time; e.g. start 12340 ms and now 15400 ms gives
                // 3060, above 3000 on a virtual manikin, so it times out.
                if (BirthingTimelineViewModel.SimulationTimeCentiSeconds * 10 - forcedDeliverStartMs > timeoutMs)
                {
                    Log.Info("Forced delivery timed out");
                    forcePushDoc.paramValue = false;
                    UpdateButtonStates();
                    return;
                }

                Thread.Sleep(sleepMs);

                bool isPaused = pauseDoc?.paramValue ?? false;
                bool isDisconnected = Manikin_PC_StatusManager.Instance?.manikinStatus_ViewModel?.SimulatorState == ManikinStatus_ViewModel.SimulatorStates.Disconnected;
                // Each paused or disconnected pass adds 100 ms to the limit, which raises both the
                // pass bound and the elapsed-time limit.
                if (isPaused || isDisconnected)
                {
                    // extend the timeout while the simulation is paused or disconnected
                    timeoutMs += sleepMs;
                }
            }

            // Reached when the passes run out before any other exit; logged as stuck and the
            // parameter is cleared.
            forcePushDoc.paramValue = false;
            Log.Info("Forced delivery timeout exited (stuck)");
            UpdateButtonStates();
        }

        private void ExecuteDeliverNow()
        {
            try
            {
                if (forcePushDoc == null)
                {
                    Log.Info("Force push is null, cannot execute deliver now");
                    return;
                }

                // Remembered so the wait below happens only when this call turned delivery on.
                bool wasDelivering = isDeliveringDoc.paramValue;
                if (!wasDelivering)
                {
                    Log.Info("Activate IsDelivering");
                }

                isDeliveringDoc.paramValue = true;
                // Shoulder dystocia is cleared and its button hidden before pushing starts.
                ResolveShoulderDystociaCommand.Execute(null);

                // Runs on a background task so the waits do not block the caller.
                Task.Run(() =>
                {
                    if (!wasDelivering)
                    {
                        // Waits up to 10 × 250 ms = 2.5 s for the delivering parameter to read
                        // true, then another 250 ms before pushing.
                        for (int i = 0; i < 10 && !isDeliveringDoc.paramValue; i++)
                        {
                            Log.Info("Waiting for IsDelivering");
                            Thread.Sleep(250);
                        }

                        Thread.Sleep(250);
                    }

                    Log.Info("Force push");
                    // Setting the parameter fires its listener, which also sets IsForcePushing;
                    // the next line then changes nothing if the value is already true, since the
                    // setter ignores unchanged values.
                    forcePushDoc.paramValue = true;
                    IsForcePushing = true;
                });
            }
            catch (Exception ex)
            {
                Log.Info($"Error during forced delivery: {ex}");
            }
        }

        internal void UpdateConfigFromSimulation()
        {
            // Gathers live parameter and CTG values into one record and loads it into the
            // configuration view model, replacing what the window shows.
            bool isBreech = IsBreech;
            bool isFacePresentation = (fetalPresentationDoc?.paramValue ?? string.Empty) == FetalPresentationEnumToString(FetalPresentationEnum.MentoPosterior);
            // Shoulder dystocia is offered for one manikin type when not breech, or for any face
            // presentation.
            bool canHaveShoulderDystocia = (ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.MamaAnne && !isBreech) || isFacePresentation;

            deliveryConfigWindowViewModel.DeliveryConfigViewModel.UpdateConfigFromSimulation(ctgLibrary, new LiveDeliveryConfigurationData
            {
                LiveDurationSeconds = CTGDuration,
                LiveIntervalSeconds = CTGInterval,
                LiveIntensity = CTGIntensity,
                LiveDeliverInXContractions = deliverInXContractionsDoc?.paramValue ?? 0,
                LiveShoulderDystociaComplication = shoulderDystociaDoc?.paramValue ?? false,
                LiveCanHaveShoulderDystocia = canHaveShoulderDystocia,
                LiveIsBreech = isBreech,
                LiveIsContinuousPushing = isContinuousPushingDoc?.paramValue ?? false,
                LiveIsAssistedDelivery = isAssistedDeliveryDoc?.paramValue ?? false
            });
        }

        /// <summary>
        /// Called by the configuration window with its result.
        /// </summary>
        private void DeliveryConfigResult(DeliveryConfigWindow.DeliveryConfigWindowResult result)
        {
			try
            {
				// Only Activate writes values to the simulation. Save only freezes the
				// window so the next edit keeps the operator's unsaved inputs rather than
				// reloading live values.
				if (result == DeliveryConfigWindow.DeliveryConfigWindowResult.Activate)
                {
                    ctgLibrary.ClearCombinedPresets(); // we no longer support combined presets in the library - we want this, but it might have a side-effect
                    DeliveryConfigViewModel configViewModel = deliveryConfigWindowViewModel.DeliveryConfigViewModel;

                    CtgLibraryPattern selectedPreset = configViewModel.SelectedUaPreset;
					
                    int operatorDuration = configViewModel.ContractionDurationSeconds;
                    int operatorInterval = configViewModel.ContractionIntervalSeconds;
                    double operatorIntensity = configViewModel.ContractionIntensity;

					// Each CTG value is set on the live property and also written to its
					// parameter.
					CTGInterval = operatorInterval;
					ctgUAInterval.paramValue = operatorInterval;

					CTGDuration = operatorDuration;
					ctgUADuration.paramValue = operatorDuration;

					CTGIntensity = operatorIntensity;
					ctgUAIntensity.paramValue = operatorIntensity;

					ctgLibrary.SelectedUaPreset = selectedPreset; // this is independent of successfully writing to CTG props

                    if (soundControl != null)
                    {
                        // Disabling passes false to EnableSynchSound; enabling applies the chosen
                        // sound index instead.
                        if (!configViewModel.IsSynchSoundEnabled)
                        {
                            soundControl.EnableSynchSound(configViewModel.IsSynchSoundEnabled);
                        }
                        else
                        {
                            soundControl.ApplySynchSoundIndex(configViewModel.SyncSoundIndex);
                        }
                    }

					// Requires SetupParameters to have run, since these parameters are written
					// without null checks.
					deliverInXContractionsDoc.paramValue = configViewModel.DeliverInXContractions;
					shoulderDystociaDoc.paramValue = configViewModel.UseShoulderDystocia;
                    isContinuousPushingDoc.paramValue = configViewModel.IsContinuousPushing;
                    isAssistedDeliveryDoc.paramValue = configViewModel.IsAssistedDelivery;

					// Delivery is activated after the configuration is written, then the timeline
					// is recomputed.
					ActivateDelivery();
					BirthingTimelineViewModel.UpdateTimeline();

                    configWindowFrozen = false;
                }
                else if (result == DeliveryConfigWindow.DeliveryConfigWindowResult.Save)
                {
                    configWindowFrozen = true;
                }
                else // reject or closing of window (esc button)
                {
                    configWindowFrozen = false;
                }

                // Cleared for every result so the next edit opens a new window.
                configWindow = null; // Set up for garbage collection
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error in obstetrics window");
			}
		}

		#region Commands
		/// <summary>
		/// The first use in a session copies live values into the configuration view model and
		/// applies its selected index; later uses only toggle.
		/// </summary>
		public ICommand ToggleSynchSoundCommand => new RelayCommand((object o) =>
		{
			if (soundControl != null)
			{
				if (!HasSyncSoundBeenActivated)
				{
					UpdateConfigFromSimulation();
					soundControl.ApplySynchSoundIndex(deliveryConfigWindowViewModel.DeliveryConfigViewModel.SyncSoundIndex);
				}
				else
				{
					soundControl.ToggleSynchSoundUsage();
				}
			}
		});

        public ICommand DeliverNowCommand => new RelayCommand((object o) =>
        {
            // Delivery runs only after the operator confirms in a modal warning dialog;
            // ExecuteDeliverNow is the primary button's action.
            WarningWindowViewModel viewModel = new WarningWindowViewModel(
                                WarningWindowViewModel.WarningSeverity.Info,
                                Resources.WarningReallyDeliverNowTitle,
                                Resources.WarningReallyDeliverNowText,
                                new ButtonConfigurations(
                                    Resources.WarningReallyDeliverNowCancel,
                                    Resources.WarningReallyDeliverNowPrimaryButton,
                                    () =>
                                    {
                                        ExecuteDeliverNow();
                                    }), null, true);
            string nameId = "REALLY_DELIVER_NOW";
            new WarningWindow(nameId, null, null, viewModel).ShowDialog();
        });

        public ICommand EditDeliveryConfigCommand => new RelayCommand((object o) =>
        {
            // The configuration view model is told whether delivery is under way before the window
            // opens.
            deliveryConfigWindowViewModel.IsDelivering = isDeliveringDoc?.paramValue ?? false;
            if (!configWindowFrozen)
            {
                UpdateConfigFromSimulation();
            }

            if (configWindow == null) // do not show a second window if one is already open
            {
                // The window reports its result through DeliveryConfigResult.
                configWindow = new DeliveryConfigWindow(deliveryConfigWindowViewModel, DeliveryConfigResult, LleapEventHubHandlerService.Instance(null));
            }

            // Shows either the new window or the one already held.
            configWindow.ShowDialog();
        });

        void ActivateDelivery()
        {
            // Needs both parameters; sets delivering only if ADM has never delivered, and always
            // clears the pause so delivery resumes.
            if (isDeliveringDoc != null && pauseDeliveringDoc != null)
            {
                if (!birthingStates.HasADMBeenDelivering)
                {
                    isDeliveringDoc.paramValue = true;
                }

                pauseDeliveringDoc.paramValue = false;
            }
        }

        void ApplyDeliveryInstrument()
        {
            // Sends the apply event only for assisted delivery while no instrument is applied, so
            // repeated activation does not send it again.
            if ((isAssistedDeliveryDoc?.paramValue ?? false) && !BirthingStates.IsInstrumentApplied)
            {
                Log.Info("Applying delivery instrument");
                NetClientManager.sGet().eventOccurred(new NetRpcLib.EventValue() { eventId = "Zalrevel.Event.Apply assisted delivery instrument" });
            }
        }

        public bool IsAssistedDelivery => isAssistedDeliveryDoc?.paramValue ?? false;

        public ICommand ActivateCommand => new RelayCommand((object o) =>
        {
            // Activation first starts or resumes delivery, then applies the instrument if needed.
            ActivateDelivery();
            ApplyDeliveryInstrument();
        });

        public ICommand PauseCommand => new RelayCommand((object o) =>
        {
            // The pause is written first; the instrument is then removed only for assisted
            // delivery with an instrument applied.
            if (pauseDeliveringDoc != null)
            {
                pauseDeliveringDoc.paramValue = true;
            }

            if ((isAssistedDeliveryDoc?.paramValue ?? false) && BirthingStates.IsInstrumentApplied)
            {
                Log.Info("Removing delivery instrument");
                NetClientManager.sGet().eventOccurred(new NetRpcLib.EventValue() { eventId = "Zalrevel.Event.Remove assisted delivery instrument" });
            }
        });

        public ICommand ResolveShoulderDystociaCommand => new RelayCommand((object o) =>
        {
            try
            {
                // Clearing the dystocia parameter also hides its button; failures are logged.
                if (shoulderDystociaDoc != null)
                {
                    shoulderDystociaDoc.paramValue = false;
                    ShowResolveShoulderDystocia = false;
                }
            }
            catch (Exception ex)
            {
                Log.Info($"Error releasing shoulder dystocia: {ex}");
            }
        });

        public ICommand ConfirmDeliverBabyCommand => new RelayCommand((object o) =>
        {
            try
            {
                // Sends the baby-delivered event and hides its button; a physical manikin also
                // hides the placenta button and updates module states, and ClampFlag is cleared
                // either way.
                NetClientManager.sGet().eventOccurred(new NetRpcLib.EventValue() { eventId = "Zalrevel.Event.Delivery of the baby" });
                ShowConfirmBabyDelivery = false;

                if (!ObsaVex.SessionManager.get().IsVirtualManikin)
                {
                    ShowConfirmPlacentaDelivery = false;
                    birthingStates.UpdateModuleStates(true, true);
                }

                ClampFlag.Set(false);
            }
            catch (Exception ex)
            {
                Log.Info($"Error confirming baby delivery: {ex}");
            }
        });

        public ICommand ConfirmDeliverPlacentaCommand => new RelayCommand((object o) =>
        {
            try
            {
                // Sends the placenta event and hides its button; failures are logged.
                NetClientManager.sGet().eventOccurred(new NetRpcLib.EventValue() { eventId = "Zalrevel.Event.Deliver placenta" });
                ShowConfirmPlacentaDelivery = false;
            }
            catch (Exception ex)
            {
                Log.Info($"Error confirming placenta delivery: {ex}");
            }
        });
        #endregion //Commands
    }
}
