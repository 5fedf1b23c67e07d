/*
 * Builds and coordinates the delivery-configuration window from three child view models: a
 * birthing animation, a birthing timeline and a delivery config editor. The constructor wires them
 * together, and each time the editor raises SettingsChanged its values are pushed into the
 * timeline and the window's bindable flags are refreshed. SetupCapabilities, SessionStarting and
 * SetupParameters forward each call to all three children in the same order. A plain class also
 * carries live delivery values.
 */
using Lleap.Ui.Base.Bases;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using FensaRel.Obstetrics.Timeline;
using CtgGUI;
using FensaRel.Obstetrics.BirthingAnimation;
using FensaRel.Obstetrics.ClampServices;

namespace FensaRel.Obstetrics.DeliveryConfiguration
{
    /// <summary>
    /// Window-level state (edit and activate flags, manikin name) sits beside the three children.
    /// </summary>
    internal class DeliveryConfigWindowViewModel : PropertyChangedBase
    {
        private bool canActive = true;
        public DeliveryConfigViewModel DeliveryConfigViewModel { get; private set; }
        public BirthingTimelineViewModel BirthingTimelineViewModel { get; private set; }
        public BirthingAnimationViewModel BirthingAnimationViewModel { get; private set; }
        public string ConfigTitleText => DeliveryConfigViewModel.ConfigTitleText;
        public bool CanActivate
        {
            get { return canActive; }
            set
            {
                canActive = value;
                NotifyPropertyChanged(nameof(CanActivate));
            }
        }

        private bool isDelivering;
        public bool IsDelivering
        {
            get { return isDelivering; }
            set
            {
                isDelivering = value;
                NotifyPropertyChanged(nameof(IsDelivering));
            }
        }
        /// <summary>
        /// Turning editing off also clears CanActivate, but turning it back on leaves CanActivate
        /// as it is.
        /// </summary>
        private bool canEdit = true;
        public bool CanEdit
        {
            get { return canEdit; }
            set
            {
                if (canEdit != value)
                {
                    canEdit = value;
                    NotifyPropertyChanged(nameof(CanEdit));
                    // For example, CanActivate true and CanEdit set to false gives CanActivate
                    // false; setting CanEdit to true again keeps it false until SettingsChanged
                    // recomputes it.
                    CanActivate &= value;
                }
            }
        }

        /// <summary>
        /// Holds this name until SetupCapabilities replaces it with the name for the given manikin.
        /// </summary>
        private string manikinType = "MamaAnne";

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

        /// <summary>
        /// Static and read from ClampFlag, so its change is announced only from the SettingsChanged
        /// handler.
        /// </summary>
        public static bool ShowClampToastOnSetup => ClampFlag.Value;


        /// <summary>
        /// Only the other constructor assigns the child view models.
        /// </summary>
        public DeliveryConfigWindowViewModel() { }

        public DeliveryConfigWindowViewModel(CtgLibraryViewModel ctgLibrary, BirthingStates birthingStates, ElteNo.ISoundControl soundControl)
        {
            // The animation is created first because the timeline constructor takes its
            // AnimationConfiguration.
            BirthingAnimationViewModel = new BirthingAnimationViewModel(birthingStates);
            BirthingTimelineViewModel = new BirthingTimelineViewModel(ctgLibrary, birthingStates, false, BirthingAnimationViewModel.AnimationConfiguration, soundControl);
            DeliveryConfigViewModel = new DeliveryConfigViewModel(soundControl);

            DeliveryConfigViewModel.SettingsChanged += () =>
            {
                NotifyPropertyChanged(nameof(ShowClampToastOnSetup));
                NotifyPropertyChanged(nameof(ConfigTitleText));
                // A contraction duration of zero or less blocks activation; this value is also
                // passed on to the timeline below.
                CanActivate = DeliveryConfigViewModel.ContractionDurationSeconds > 0;
                // Editor values override the timeline's; the dystocia is marked resolved exactly
                // when it is not used, and FromEditor tags the update's source.
                BirthingTimelineViewModel.UpdateTimelineWithParameters(new BirthingTimelineUpdateParameters
                {
                    OverrideIntervalSeconds = DeliveryConfigViewModel.ContractionIntervalSeconds,
                    OverrideDurationSeconds = DeliveryConfigViewModel.ContractionDurationSeconds,
                    OverrideContractionsLeft = DeliveryConfigViewModel.DeliverInXContractions,
                    OverrideWasInShoulderDystocia = DeliveryConfigViewModel.UseShoulderDystocia,
                    OverrideIsShoulderDystociaResolved = !DeliveryConfigViewModel.UseShoulderDystocia,
                    CanActivate = CanActivate,
                    FromEditor = true,
                    PushNoDelivery = DeliveryConfigViewModel.IsContinuousPushing,
                    OverrideIsAssistedDelivery = DeliveryConfigViewModel.IsAssistedDelivery
                });
            };

            // Sets the starting flag here because the handler only runs on later setting changes.
            CanActivate = DeliveryConfigViewModel.ContractionDurationSeconds > 0;
            // Gives the animation the timeline's steps so both start from the same sequence.
            BirthingAnimationViewModel.UpdateTimelineSteps(BirthingTimelineViewModel.TimeLineSteps);
            
        }

        public void SetupCapabilities(ManikinNameEnum manikin)
        {
            DeliveryConfigViewModel.SetupCapabilities(manikin);
            BirthingTimelineViewModel.SetupCapabilities(manikin);
            BirthingAnimationViewModel.SetupCapabilities(manikin);
            ManikinType = ManikinNameEnumToString(manikin);
        }

        public void SessionStarting()
        {
            DeliveryConfigViewModel.SessionStarting();
            BirthingTimelineViewModel.SessionStarting();
            BirthingAnimationViewModel.SessionStarting();
            // Re-enables editing for the new session; as the setter shows, this alone does not
            // restore CanActivate.
            CanEdit = true;
        }

        public void SetupParameters()
        {
            DeliveryConfigViewModel.SetupParameters();
            BirthingTimelineViewModel.SetupParameters();
            BirthingAnimationViewModel.SetupParameters();
        }
    }

    /// <summary>
    /// Plain data holder for live contraction and delivery settings; it has no logic of its own.
    /// </summary>
    public class LiveDeliveryConfigurationData
    {
        public int LiveDurationSeconds { get; set; }
        public int LiveIntervalSeconds { get; set; }
        public double LiveIntensity { get; set; }
        public int LiveDeliverInXContractions { get; set; }
        public bool LiveShoulderDystociaComplication { get; set; }
        public bool LiveCanHaveShoulderDystocia { get; set; }
        public bool LiveIsBreech { get; set; }
        public bool LiveIsContinuousPushing { get; set; }
        public bool LiveIsAssistedDelivery { get; set; }
    }
}
