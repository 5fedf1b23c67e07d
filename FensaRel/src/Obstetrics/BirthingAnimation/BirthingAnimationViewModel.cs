/*
 * Turns mirrored server parameters into display state for a birthing animation. The inputs are
 * fetal presentation, position, rotation and station, the contraction phase, the
 * remaining-contraction count and the delivery flags; the outputs are the baby image file and
 * mirror flag, a vertical movement margin, a homing margin, push and retraction arrow visibility,
 * and position text. SetupParameters creates the mirrored parameters and attaches value listeners
 * that raise notifications and record phase timestamps. A 100 ms timer then drives movement, image
 * and arrow updates, but does nothing until SetupParameters has created the centiseconds clock.
 * BirthingStates is shared both ways: its property changes trigger updates here, and this class
 * writes module end, homing and retraction states back into it. Virtual manikins interpolate
 * margins over elapsed contraction time, while hardware manikins interpolate over fetal station.
 */
using Lleap.Ui.Base.Bases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Lleap.Common.Configs;
using NetClientLib;
using NetParamLibCS;
using Zalrevel.ScenarioFileLib;
using FensaRel.Obstetrics.Timeline;
using ObsaVex;
using SapsCommonResources;

namespace FensaRel.Obstetrics.BirthingAnimation
{
    public sealed class BirthingAnimationViewModel : PropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Built once in the constructor; it supplies every pixel offset used for margins and
        /// homing (MoveStartPx, MoveEndPx, PuckSizeOffsetPx, MoveBodyDeliveryPx,
        /// MoveDeliverNowOffsetPx, MovePlacentaPositionPx) and the HomingTimeoutMs window.
        /// </summary>
        private readonly IBirthingAnimationConfig animConfig;

        /// <summary>
        /// Server key read into restitutionDegree by SetupParameters and again by SessionStarting.
        /// </summary>
        private const string CONFIG_RESTITUTION_ANGLE = "RestitutionAngle_degrees";
        /// <summary>
        /// On a hardware manikin, arrows stay visible for this long after the fetal station last
        /// changed, then both are hidden.
        /// </summary>
        private const int MOVE_ARROW_DETECTION_TIMEOUT_MS = 600;
        /// <summary>
        /// Serves as the timer period and as the fixed-point scale for interpolation: an interval
        /// of 0..100 is the fraction of the way from one margin to the next, applied as interval *
        /// delta / 100.
        /// </summary>
        private const int ANIMATION_INTERVAL_MS = 100;

        public IBirthingAnimationConfig AnimationConfiguration => animConfig;

        /// <summary>
        /// Replaced by reference in UpdateTimelineSteps. GetHardwareMarginPosition reads index 0
        /// safely here because it is only reached from the loop in UpdateMovementMargin, which
        /// needs at least two steps.
        /// </summary>
        private List<TimeLineStepViewModel> timelineSteps = new List<TimeLineStepViewModel>();
        /// <summary>
        /// Set by the contraction phase listener. UpdateBabyImageSource compares it with
        /// lastContractionChange to decide whether to hold the current image.
        /// </summary>
        private DateTime lastPhaseChange = DateTime.MinValue;
        private DateTime lastContractionChange = DateTime.MinValue;
        /// <summary>
        /// Centisecond clock values captured when the phase becomes CONTRACTED or RELAXING; they
        /// are the start points of the time-based interpolation. Zero means no RELAXING phase has
        /// been seen, and the RELAXED case relies on that.
        /// </summary>
        private int lastContractedTime;
        private int lastRelaxingTime;
        /// <summary>
        /// Extra rotation in degrees that is blended into the image rotation during the last
        /// contractions on a hardware manikin.
        /// </summary>
        private int restitutionDegree;

        /// <summary>
        /// Start of the current homing retraction window. MinValue makes the window count as long
        /// expired.
        /// </summary>
        private DateTime lastRetraction = DateTime.MinValue;
        /// <summary>
        /// Last fetal station seen. Both the hardware arrow logic and the homing logic use it to
        /// tell whether the station moved up or down since the previous tick.
        /// </summary>
        private int lastFetalStationPosition;
        /// <summary>
        /// Time of the last station change on a hardware manikin; the 600 ms arrow timeout is
        /// measured from it.
        /// </summary>
        private DateTime lastDeliveryArrowMove = DateTime.MinValue;

        private readonly BirthingStates birthingStates;
        private readonly Timer animationTimer;

        private bool isForcePushing;
        private bool isPlacentaDeliveryDisabled;
        private Thickness movementMargin;
        /// <summary>
        /// Starts true and is overwritten by SetupCapabilities. Only the arrow logic reads this
        /// cached flag; the margin and rotation code ask SessionManager directly.
        /// </summary>
        private bool isVirtualManikin = true;
        private bool showPushArrows = true;
        private bool showRetractionArrows = true;
        private Thickness homingMargin;
        private string birthingPositionText;
        private string babyImageSource;
        /// <summary>
        /// Horizontal image scale: 1 for normal, -1 to mirror the frame for rotations past the
        /// midpoint.
        /// </summary>
        private int babyImageScaleX = 1;

        /// <summary>
        /// All parameter docs stay null until SetupParameters creates them, which is why reads use
        /// null-conditional access with defaults.
        /// </summary>
        ParameterDocValue<string> fetalPresentationDoc;
        ParameterDocValue<string> fetalPositionDoc;
        ParameterDocValue<int> fetalRotationDoc;
        ParameterDocValue<int> fetalStationDoc;
        ParameterDocValue<int> fetalStationCephalicCrowningDoc;
        ParameterDocValue<int> fetalStationCephalicHeadDoc;
        ParameterDocValue<int> fetalStationCephalicDeliveredDoc;
        ParameterDocValue<int> fetalStationBreechRumpingDoc;
        ParameterDocValue<int> fetalStationBreechDeliveredDoc;
        ParameterDocValue<bool> shoulderDystociaDoc;
        ParameterDocValue<int> deliverInXContractionsDoc;
        ParameterDocValue<string> contractionPhaseDoc;
        ParameterDocValue<bool> isDeliveringDoc;
        ParameterDocValue<bool> pauseDeliveringDoc;
        /// <summary>
        /// Simulation clock in centiseconds. The timer handler returns early while this is null.
        /// </summary>
        ParameterVariableInteger centiSecondsModel;
        ParameterDocEventBool pauseDoc;

        public BirthingStates BirthingStates => birthingStates;

        /// <summary>
        /// Checked in order. A paused delivery is Pause. While delivering, any remaining count
        /// other than 1 (including a missing one) is Pushing, and exactly 1 is Delivering. When not
        /// delivering, a nonzero count is Inactive, and a zero or missing count is Complete if
        /// shoulder dystocia is resolved, otherwise Delivered. Example: delivering, not paused, 3
        /// contractions left gives Pushing.
        /// </summary>
        public DeliveryStages DeliveryStage
        {
            get
            {
                if (this.pauseDeliveringDoc?.paramValue == true)
                {
                    return DeliveryStages.Pause;
                }

                if (this.IsDelivering)
                {
                    if (this.deliverInXContractionsDoc?.paramValue != 1) { return DeliveryStages.Pushing; }
                    return DeliveryStages.Delivering;
                }
                else
                {
                    if ((this.deliverInXContractionsDoc?.paramValue ?? 0) != 0) { return DeliveryStages.Inactive; }
                    if (this.IsShoulderDystociaResolved) { return DeliveryStages.Complete; }
                    return DeliveryStages.Delivered;
                }
            }
        }
        /// <summary>
        /// True only when the simulation pause parameter exists and holds true.
        /// </summary>
        public bool SessionPause => pauseDoc?.paramValue == true;
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, homing alone makes this true. Otherwise it
        /// needs an undelivered baby, the RELAXING phase, a non-breech presentation and more than 3
        /// contractions remaining.
        /// </summary>
        public bool ShowRetraction
        {
            get
            {
                return this.birthingStates.IsModuleHoming || !this.birthingStates.IsBabyDelivered && this.ContractionPhase == "RELAXING" &&
                    this.FetalPresentation != "BREECH" && this.deliverInXContractionsDoc.paramValue > 3;
            }
        }
        /// <summary>
        /// Raises a notification on every set, even when the value is unchanged. GetMarginPosition
        /// reads it for hardware manikins.
        /// </summary>
        public bool IsForcePushing { get { return isForcePushing; } set { isForcePushing = value; this.NotifyPropertyChanged("IsForcePushing"); } }
        public bool IsPlacentaDeliveryDisabled { get { return isPlacentaDeliveryDisabled; } set { isPlacentaDeliveryDisabled = value; this.NotifyPropertyChanged("IsPlacentaDeliveryDisabled"); } }
        public Thickness MovementMargin
        {
            get { return movementMargin; }
            set
            {
                // The equality check keeps the 100 ms tick from raising a notification when the
                // margin has not moved.
                if (!movementMargin.Equals(value))
                {
                    movementMargin = value;
                    this.NotifyPropertyChanged("MovementMargin");
                }
            }
        }
        public Thickness HomingMargin
        {
            get
            {
                return homingMargin;
            }
            set
            {
                if (homingMargin != value)
                {
                    homingMargin = value;
                    this.NotifyPropertyChanged("HomingMargin");
                }
            }
        }

        /// <summary>
        /// Falls back to "RELAXED" before the doc exists or while its value is null. The code
        /// compares against CONTRACTING, CONTRACTED, RELAXING and RELAXED.
        /// </summary>
        public string ContractionPhase
        {
            get
            {
                return contractionPhaseDoc?.paramValue ?? "RELAXED";
            }
        }

        public bool ShowPushArrows
        {
            get { return this.showPushArrows; }
            set
            {
                if (this.showPushArrows != value)
                {
                    this.showPushArrows = value;
                    this.NotifyPropertyChanged("ShowPushArrows");
                }
            }
        }

        public bool ShowRetractionArrows
        {
            get { return this.showRetractionArrows; }
            set
            {
                if (this.showRetractionArrows != value)
                {
                    this.showRetractionArrows = value;
                    this.NotifyPropertyChanged("ShowRetractionArrows");
                }
            }
        }

        public string BirthingPositionText
        {
            get { return this.birthingPositionText; }
            set
            {
                if (this.birthingPositionText != value)
                {
                    this.birthingPositionText = value;
                    this.NotifyPropertyChanged("BirthingPositionText");
                }
            }
        }
        public string FetalPosition => this.fetalPositionDoc?.paramValue;
        public string FetalPresentation => this.fetalPresentationDoc?.paramValue;

        /// <summary>
        /// Breech and face-up presentations never count as shoulder dystocia. Otherwise a true or
        /// missing dystocia parameter hands the decision to BirthingFunctions, passing the
        /// remaining count (0 if missing), target 1, the decrease flag from BirthingStates and the
        /// parsed phase.
        /// </summary>
        public bool IsShoulderDystocia
        {
            get
            {
                var isBreechPresentation = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Breech);
                var isFaceUp = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Face_Up);
                if (isBreechPresentation || isFaceUp) { return false; }

                if (this.shoulderDystociaDoc?.paramValue ?? true)
                {
                    return BirthingFunctions.IsInContractionTargetOrRelaxingBefore(this.deliverInXContractionsDoc?.paramValue ?? 0, 1, this.birthingStates.WillDecreaseContractionCount, 
                        Zalrevel.ScenarioFileLib.Enumerations.ContractionPhaseEnumFromString(this.ContractionPhase));
                }
                return false;
            }
        }

        /// <summary>
        /// Breech and face-up presentations always count as resolved. Otherwise the dystocia counts
        /// as resolved only when its parameter explicitly holds false; a missing value counts as
        /// unresolved.
        /// </summary>
        public bool IsShoulderDystociaResolved
        {
            get
            {
                var isBreechPresentation = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Breech);
                var isFaceUp = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Face_Up);
                if (isBreechPresentation || isFaceUp) { return true; }

                return !(this.shoulderDystociaDoc?.paramValue ?? true);
            }
        }

        /// <summary>
        /// True only when the delivering flag is set and the delivery is not paused.
        /// </summary>
        public bool IsDelivering
        {
            get
            {
                if (this.isDeliveringDoc?.paramValue == true)
                {
                    return this.pauseDeliveringDoc?.paramValue != true;
                }
                return false;
            }
        }

        public string BabyImageSource
        {
            get
            {
                return this.babyImageSource;
            }
            set
            {
                if (this.babyImageSource != value)
                {
                    this.babyImageSource = value;
                    this.NotifyPropertyChanged("BabyImageSource");
                }
            }
        }

        public int BabyImageScaleX
        {
            get
            {
                return this.babyImageScaleX;
            }
            set
            {
                if (this.babyImageScaleX != value)
                {
                    this.babyImageScaleX = value;
                    this.NotifyPropertyChanged("BabyImageScaleX");
                }
            }
        }

        /// <summary>
        /// Subscribes to BirthingStates and starts the animation timer straight away. Ticks stay
        /// no-ops until SetupParameters creates the centiseconds clock.
        /// </summary>
        public BirthingAnimationViewModel(BirthingStates birthingStates)
        {
            this.birthingStates = birthingStates;
            this.birthingStates.PropertyChanged += this.BirthingStates_PropertyChanged;

            this.animConfig = new ConfigStore().Build<IBirthingAnimationConfig>();

            animationTimer = new Timer(ANIMATION_INTERVAL_MS);
            animationTimer.Elapsed += this.AnimationTimer_Elapsed;
            animationTimer.Start();
        }

        /// <summary>
        /// System.Timers raises this on a thread-pool thread. Margins are marshalled to the WPF
        /// dispatcher inside UpdateMovementMargin, while the image and arrow updates set their
        /// properties from this thread.
        /// </summary>
        private void AnimationTimer_Elapsed(object sender, ElapsedEventArgs args)
        {
            if (this.centiSecondsModel == null) { return; }

            this.UpdateMovementMargin();
            this.UpdateBabyImageSource();
            this.UpdateHomingAndDeliveryArrowState();
        }

        /// <summary>
        /// Homing changes recompute whether placenta delivery is disabled, by comparing the
        /// station-derived homing position with MovePlacentaPositionPx. A retraction start restamps
        /// lastRetraction, so the homing window in UpdateHomingState restarts.
        /// </summary>
        private void BirthingStates_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(BirthingStates.IsModuleHoming):
                    this.IsPlacentaDeliveryDisabled = this.GetHomingPosition() > this.animConfig.MovePlacentaPositionPx;
                    this.NotifyPropertyChanged(nameof(ShowRetraction));
                    break;
                case nameof(BirthingStates.IsBabyDelivered):
                    this.NotifyPropertyChanged(nameof(ShowRetraction));
                    break;
                case nameof(BirthingStates.IsModuleRetracting):
                    if (this.birthingStates.IsModuleRetracting)
                    {
                        this.lastRetraction = DateTime.Now;
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes to that list are seen on the next
        /// tick.
        /// </summary>
        public void UpdateTimelineSteps(List<TimeLineStepViewModel> steps)
        {
            this.timelineSteps = steps;
        }

        /// <summary>
        /// The resource key is the presentation enum type name, an underscore and the raw
        /// presentation value. For vertex presentations the translated fetal position is appended
        /// after a space. For cephalic presentations the text is replaced by the translation looked
        /// up with the vertex enum string as the key.
        /// </summary>
        private void UpdateBirthingPositionText()
        {
            string positionText;
            SessionResources.Get().Translate($"{nameof(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum)}_{this.fetalPresentationDoc?.paramValue}", null, out positionText);
            if (this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Vertex))
            {
                string fetalPositionText;
                SessionResources.Get().Translate($"{nameof(Zalrevel.ScenarioFileLib.Enumerations.FetalPositionEnum)}_{this.fetalPositionDoc?.paramValue}", null, out fetalPositionText);
                positionText = positionText + " " + fetalPositionText;
            }
            else if (this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Cephalic))
            {
                SessionResources.Get().Translate(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Vertex), null, out positionText);
            }
            this.BirthingPositionText = positionText;
        }

        /// <summary>
        /// For non-breech presentations the result starts from the fetal rotation parameter and
        /// adds 180 unless the position is occipital anterior; breech starts at 0. On a hardware
        /// manikin with 2 or fewer contractions left, restitutionDegree is blended in, then the
        /// angle is wrapped into the range 0 to 360 inclusive.
        /// </summary>
        private int GetBabyImageRotation()
        {
            var isBreech = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Breech);
            var isOccipitalAnterior = this.fetalPositionDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPositionEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPositionEnum.Occipital_Anterior);
            var isHardwareManikin = !SessionManager.get().IsVirtualManikin;
            // A missing count makes the lifted comparison false, so the restitution blend is
            // skipped.
            var lastContractionDrivenByCPR = isHardwareManikin && !isBreech && this.deliverInXContractionsDoc?.paramValue <= 2;

            var result = 0;

            if (!isBreech)
            {
                result = this.fetalRotationDoc?.paramValue ?? 0;
                if (!isOccipitalAnterior) { result += 180; }
            }

            // No active step leaves the duration at 0, so rotationRange becomes 1.
            var activeStep = this.timelineSteps.Find(step => step.IsActive);
            if (lastContractionDrivenByCPR)
            {
                var contractionLengthSeconds = activeStep?.ContractionDurationSeconds ?? 0;
                // Example: a 60 s contraction gives rotationRange 18. At 900 centiseconds after
                // CONTRACTED, the interval is 900 / 18 = 50, which adds half the restitution angle
                // (30 degrees becomes +15).
                var rotationRange = Math.Max(1, (int)(0.3 * contractionLengthSeconds));
                var interval = 0;
                // With fewer than 2 contractions left the restitution is applied in full. At
                // exactly 2 it grows with elapsed time, but only during CONTRACTED or RELAXING;
                // other phases leave the interval at 0.
                if (this.deliverInXContractionsDoc?.paramValue < 2)
                {
                    interval = ANIMATION_INTERVAL_MS;
                }
                else if (this.deliverInXContractionsDoc?.paramValue == 2)
                {
                    if (this.ContractionPhase == "CONTRACTED" || this.ContractionPhase == "RELAXING")
                    {
                        interval = ((this.centiSecondsModel?.paramValue ?? 0) - this.lastContractedTime) / rotationRange;
                    }
                }
                interval = Math.Max(0, Math.Min(ANIMATION_INTERVAL_MS, interval));
                result += lastContractionDrivenByCPR ? this.restitutionDegree * interval / ANIMATION_INTERVAL_MS : 0;
            }

            // An angle of exactly 360 stays 360. The frame mapping in UpdateBabyImageSource turns
            // it into mirrored frame 1, which matches frame 1 for 0.
            while (result > 360) { result -= 360; }
            while (result < 0) { result += 360; }

            return result;
        }

        /// <summary>
        /// Notifies DeliveryStage on every call, including every timer tick. It then holds the
        /// current image for 1 s after a remaining-count change that is newer than the last phase
        /// change. Otherwise it picks no image for a delivered or face-up baby, a fixed image for
        /// breech, or a rotation frame for every other presentation.
        /// </summary>
        private void UpdateBabyImageSource()
        {
            this.NotifyPropertyChanged(nameof(DeliveryStage));

            //Give the anim some time to complete before rotating the image
            if (this.lastContractionChange > this.lastPhaseChange && DateTime.Now - this.lastContractionChange < TimeSpan.FromSeconds(1)) { return; }

            var isBreech = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Breech);
            if (this.birthingStates.IsBabyDelivered || this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Face_Up))
            {
                this.BabyImageSource = null;
            }
            else if (isBreech)
            {
                this.BabyImageSource = "Resources/breech@4x.png";
            }
            else
            {
                // Frame = floor(rotation / 18 + 1.5). For example, 0 gives 1, 90 gives 6 and 180
                // gives 11. Frames above 11 are mirrored and folded back as 22 - frame, so 270
                // gives 16, which is shown as frame 6 with ScaleX -1.
                var remaderAfter360 = (int)(this.GetBabyImageRotation() * (1.0 / 18) + 1.0 + 0.5);
                this.BabyImageScaleX = remaderAfter360 > 11 ? -1 : 1;
                if (remaderAfter360 > 11) { remaderAfter360 = 22 - remaderAfter360; }

                if (remaderAfter360 >= 1)
                {
                    this.BabyImageSource = $"Resources/Step {remaderAfter360.ToString("00")}@4x.png";
                }
                else
                {
                    this.BabyImageSource = null;
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher. It parks the margin at MoveStartPx and refreshes arrows there,
        /// so while homing the arrow state is updated both from this dispatched call and from the
        /// timer tick.
        /// </summary>
        private void UpdateMovementMarginDuringHoming()
        {
            //UI update
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.MovementMargin = new System.Windows.Thickness(0.0, this.animConfig.MoveStartPx, 0.0, 0.0);
                this.UpdateHomingAndDeliveryArrowState();
            }));
        }

        /// <summary>
        /// The early exits run in order. Homing resets the margin through the dispatcher; a
        /// delivered or face-up baby parks it at MoveStartPx; a delivered and pushed head freezes
        /// it; and missing steps leave it unchanged. Otherwise the method reports to BirthingStates
        /// whether the station has reached the delivered position for the current presentation,
        /// then interpolates from the active step.
        /// </summary>
        private void UpdateMovementMargin()
        {
            if (this.birthingStates.IsModuleHoming)
            {
                this.UpdateMovementMarginDuringHoming();
                return;
            }

            if (this.birthingStates.IsBabyDelivered || this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Face_Up))
            {
                this.MovementMargin = new System.Windows.Thickness(0.0, this.animConfig.MoveStartPx, 0.0, 0.0);
                return;
            }

            if (this.birthingStates.IsHeadDeliveredAndPushed) { return; }

            if (this.timelineSteps == null) { return; }

            // A missing delivered-position parameter becomes 0, so any non-negative station counts
            // as the module end.
            var moduleEndPositionCephalic = this.fetalStationCephalicDeliveredDoc?.paramValue ?? 0;
            var moduleEndPositionBreech = this.fetalStationBreechDeliveredDoc?.paramValue ?? 0;
            var moduleEndPosition = (this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Breech)) ? moduleEndPositionBreech : moduleEndPositionCephalic;
            this.birthingStates.UpdateModuleEndPosition((this.fetalStationDoc?.paramValue ?? 0) >= moduleEndPosition);

            // Only steps before the last are considered as the active step, so an active last step
            // changes nothing. The first active step wins.
            for (var i = 0; i < timelineSteps.Count - 1; i++)
            {
                var curStep = this.timelineSteps[i];
                var nextStep = this.timelineSteps[i + 1];
                if (curStep?.IsActive == true)
                {
                    var nextIndex = i + 1;
                    // Moves forward past steps that are hidden or have no positive target time. It
                    // stops at the last step even if that step does not qualify. Example: with
                    // steps [A active, B hidden, C visible], the margin is interpolated from A to
                    // C.
                    while ((nextStep?.TargetTimeCentiSeconds <= 0 || !(nextStep?.IsVisible ?? false)) && nextIndex < timelineSteps.Count - 1)
                    {
                        //Skip inactive steps
                        nextStep = this.timelineSteps[nextIndex + 1];
                        nextIndex++;
                    }
                    var animPosition = this.GetMarginPosition(curStep, nextStep);
                    //UI update
                    Application.Current.Dispatcher.BeginInvoke((Action)(() => { this.MovementMargin = new System.Windows.Thickness(0.0, animPosition, 0.0, 0.0); }));
                    return;
                }
            }
        }

        /// <summary>
        /// Piecewise linear interpolation driven by fetal station instead of time. Steps are looked
        /// up by ContractionTarget: 3 for breech delivery, 2 for pre-delivery and 1 for delivery.
        /// Returns 0 when the target 2 or target 1 step is missing. The starting margin comes from
        /// the first step in the list.
        /// </summary>
        private int GetHardwareMarginPosition()
        {
            var curStep = timelineSteps[0];
            
            var breechStepDelivery = this.timelineSteps.FirstOrDefault(step => step.ContractionTarget == 3);
            var cephalicStepPreDelivery = this.timelineSteps.FirstOrDefault(step => step.ContractionTarget == 2);
            var cephalicStepDelivery = this.timelineSteps.FirstOrDefault(step => step.ContractionTarget == 1);
            if (cephalicStepPreDelivery == null || cephalicStepDelivery == null) { return 0; }

            var isBreechPresentation = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Breech);
            var currentPosMargin = curStep.AnimationMargin;
            var nextPosMargin = cephalicStepPreDelivery.AnimationMargin;
            // Breech has two segments. From station 0 to the rumping position, the margin runs
            // from the first step to the target 3 step, or to the target 2 step if there is none.
            // From rumping to the breech delivered position, it runs from the target 2 margin to
            // -MoveBodyDeliveryPx.
            if (isBreechPresentation)
            {
                nextPosMargin = breechStepDelivery?.AnimationMargin ?? nextPosMargin;

                var animStationStart = 0;
                var animStationEnd = this.fetalStationBreechRumpingDoc?.paramValue ?? 0;
                if ((this.fetalStationDoc?.paramValue ?? 0) > animStationEnd)
                {
                    animStationStart = (int)(this.fetalStationBreechRumpingDoc?.paramValue ?? 0);
                    animStationEnd = this.fetalStationBreechDeliveredDoc?.paramValue ?? 0;
                    currentPosMargin = cephalicStepPreDelivery.AnimationMargin;
                    nextPosMargin = -this.animConfig.MoveBodyDeliveryPx;
                }

                var animStation = (this.fetalStationDoc?.paramValue ?? 0) - animStationStart;
                var animLength = animStationEnd - animStationStart;
                // A zero or negative segment length is forced to 1 to avoid division by zero. The
                // percentage is not clamped, so a station outside the segment extrapolates past
                // its end margins.
                if (animLength <= 0) { animLength = 1; }
                var interval = (int)((animStation * ANIMATION_INTERVAL_MS) / animLength);

                return currentPosMargin + (interval * (nextPosMargin - currentPosMargin)) / ANIMATION_INTERVAL_MS;
            }

            // Cephalic has three segments. From 0 to crowning the margin runs from the first step
            // to the target 2 step; from crowning to head delivery it runs from target 2 to target
            // 1; from head to final delivery it runs from target 1 to -MoveBodyDeliveryPx.
            // Example: with crowning 40, head 60 and station 50, the percentage is 10 * 100 / 20 =
            // 50, which is halfway between the target 2 and target 1 margins.
            var animStationStartCephalic = 0;
            var animStationEndCephalic = this.fetalStationCephalicCrowningDoc?.paramValue ?? 0;
            if ((this.fetalStationDoc?.paramValue ?? 0) > animStationEndCephalic)
            {
                animStationStartCephalic = (int)(this.fetalStationCephalicCrowningDoc?.paramValue ?? 0);
                animStationEndCephalic = this.fetalStationCephalicHeadDoc?.paramValue ?? 0;
                currentPosMargin = cephalicStepPreDelivery.AnimationMargin;
                nextPosMargin = cephalicStepDelivery.AnimationMargin;
            }
            if ((this.fetalStationDoc?.paramValue ?? 0) > animStationEndCephalic)
            {
                animStationStartCephalic = (int)(this.fetalStationCephalicHeadDoc?.paramValue ?? 0);
                animStationEndCephalic = this.fetalStationCephalicDeliveredDoc?.paramValue ?? 0;
                currentPosMargin = cephalicStepDelivery.AnimationMargin;
                nextPosMargin = -this.animConfig.MoveBodyDeliveryPx;
            }
            var animStationCephalic = (this.fetalStationDoc?.paramValue ?? 0) - animStationStartCephalic;
            var animLengthCephalic = animStationEndCephalic - animStationStartCephalic;
            if (animLengthCephalic <= 0) { animLengthCephalic = 1; }
            var intervalCephalic = (int)((animStationCephalic * ANIMATION_INTERVAL_MS) / animLengthCephalic);

            return currentPosMargin + (intervalCephalic * (nextPosMargin - currentPosMargin)) / ANIMATION_INTERVAL_MS;
        }

        /// <summary>
        /// A hardware manikin under force push gets a fixed offset (MoveDeliverNowOffsetPx minus
        /// the homing position), and any other hardware case uses station interpolation. Virtual
        /// manikins interpolate over time from curStep toward nextStep, using the centisecond
        /// stamps recorded by the contraction phase listener.
        /// </summary>
        private int GetMarginPosition(TimeLineStepViewModel curStep, TimeLineStepViewModel nextStep)
        {
            if (this.IsForcePushing && !SessionManager.get().IsVirtualManikin)
            {
                return this.animConfig.MoveDeliverNowOffsetPx - this.GetHomingPosition();
            }

            if (!SessionManager.get().IsVirtualManikin)
            {
                return this.GetHardwareMarginPosition();
            }

            var contractionPhaseRatio = 0.3;
            // Example: a 60 s step gives a contraction length of 18 and a relaxation length of
            // floor(0.7 * 18) = 12. Any duration under 7 s makes one of them 0, so the margin
            // stays at the current step.
            var contractionPhaseLength = (int)(contractionPhaseRatio * curStep.ContractionDurationSeconds);
            var relaxationPhaseLength = (int)((1 - contractionPhaseRatio) * contractionPhaseLength);
            var isBreech = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Breech);
            var contractionTarget = this.deliverInXContractionsDoc?.paramValue ?? 0;
            // Only steps with a larger contraction target (3 and up for cephalic, 4 and up for
            // breech) slide back during relaxation. Steps with lower targets snap back to their
            // own margin once contracting ends.
            var deliverBy = (curStep.ContractionTarget >= 3 && !isBreech) || (curStep.ContractionTarget >= 4 && isBreech);
            int interval;

            if (contractionPhaseLength <= 0 || relaxationPhaseLength <= 0) { return curStep.AnimationMargin; }

            // CONTRACTING holds the current margin. CONTRACTED and any unlisted phase advance
            // toward the next step with elapsed time. RELAXING and RELAXED count down from 100, so
            // the position retreats toward the current step; RELAXED does this only once a
            // RELAXING start has been recorded.
            switch (this.ContractionPhase)
            {
                case "CONTRACTING":
                    return curStep.AnimationMargin;
                case "RELAXING":
                    if (!deliverBy) { return curStep.AnimationMargin; }
                    interval = ANIMATION_INTERVAL_MS - ((this.centiSecondsModel?.paramValue ?? 0) - this.lastRelaxingTime) / relaxationPhaseLength;
                    break;
                case "RELAXED":
                    if (!deliverBy || this.lastRelaxingTime == 0) { return curStep.AnimationMargin; }

                    interval = ANIMATION_INTERVAL_MS - ((this.centiSecondsModel?.paramValue ?? 0) - this.lastRelaxingTime) / relaxationPhaseLength;
                    break;
                default:
                    interval = ((this.centiSecondsModel?.paramValue ?? 0) - this.lastContractedTime) / contractionPhaseLength;
                    break;
            }
            interval = Math.Min(ANIMATION_INTERVAL_MS, Math.Max(0, interval));

            //Cut the travel distance in half if there is more than one delivery contract
            if (contractionTarget - nextStep.ContractionTarget > 1) { interval /= 2; }

            var currentPosMargin = curStep.AnimationMargin;
            var nextPosMargin = nextStep.AnimationMargin;
            return currentPosMargin + (interval * (nextPosMargin - currentPosMargin)) / ANIMATION_INTERVAL_MS;
        }

        /// <summary>
        /// Maps station linearly onto the pixel range: PuckSizeOffsetPx + (MoveEndPx - MoveStartPx
        /// - PuckSizeOffsetPx) * station / deliveredPosition. The delivered position is floored at
        /// 1. Example: with start 50, puck 10, end 300 and station 40 of 80, the result is 10 + 240
        /// * 40 / 80 = 130.
        /// </summary>
        private int GetHomingPosition()
        {
            var isBreechPresentation = this.fetalPresentationDoc?.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.Breech);
            var animStationStart = this.animConfig.MoveStartPx + this.animConfig.PuckSizeOffsetPx;
            var animStationEnd = this.animConfig.MoveEndPx;
            var moduleEndPosition = isBreechPresentation ? this.fetalStationBreechDeliveredDoc?.paramValue ?? 0 : this.fetalStationCephalicDeliveredDoc?.paramValue ?? 0;
            if (moduleEndPosition <= 1) { moduleEndPosition = 1; }
            var animLength = animStationEnd - animStationStart;
            var animStation = this.fetalStationDoc?.paramValue ?? 0;
            return this.animConfig.PuckSizeOffsetPx + ((int)animLength * animStation / moduleEndPosition);
        }

        /// <summary>
        /// In CONTRACTED, push arrows show while delivering with more than one contraction left, or
        /// with exactly one left if shoulder dystocia never occurred. In RELAXING, retraction
        /// arrows show while delivering with more than one left. Every other phase, or a missing
        /// count, hides both.
        /// </summary>
        private void UpdateVirtualDeliveryArrowState()
        {
            switch (this.ContractionPhase)
            {
                case "CONTRACTED":
                    this.ShowPushArrows = this.IsDelivering && (this.deliverInXContractionsDoc?.paramValue > 1 ||
                        (this.deliverInXContractionsDoc?.paramValue == 1 && !this.birthingStates.WasInShoulderDystocia));
                    this.ShowRetractionArrows = false;
                    break;
                case "RELAXING":
                    this.ShowRetractionArrows = this.IsDelivering && this.deliverInXContractionsDoc?.paramValue > 1;
                    this.ShowPushArrows = false;
                    break;
                default:
                    this.ShowPushArrows = false;
                    this.ShowRetractionArrows = false;
                    break;
            }
        }

        /// <summary>
        /// Virtual manikins follow the contraction phase. Hardware manikins follow the direction of
        /// station movement: a rise shows push arrows, a fall shows retraction arrows, and a steady
        /// station hides both once 600 ms have passed since the last change. Example: a station
        /// unchanged for 700 ms clears the arrows.
        /// </summary>
        private void UpdateDeliveryArrowState()
        {
            if (isVirtualManikin)
            {
                this.UpdateVirtualDeliveryArrowState();
                return;
            }

            if (this.fetalStationDoc == null) { return; }

            if (this.fetalStationDoc.paramValue > this.lastFetalStationPosition)
            {
                this.ShowPushArrows = true;
                this.ShowRetractionArrows = false;
                this.lastDeliveryArrowMove = DateTime.Now;
                this.lastFetalStationPosition = this.fetalStationDoc.paramValue;
            }
            else if (this.fetalStationDoc.paramValue < this.lastFetalStationPosition)
            {
                this.ShowPushArrows = false;
                this.ShowRetractionArrows = true;
                this.lastDeliveryArrowMove = DateTime.Now;
                this.lastFetalStationPosition = this.fetalStationDoc.paramValue;
            }
            else
            {
                var timeSinceLastChange = (DateTime.Now - this.lastDeliveryArrowMove);
                if (this.ShowPushArrows || this.ShowRetractionArrows)
                {
                    if (timeSinceLastChange > TimeSpan.FromMilliseconds(MOVE_ARROW_DETECTION_TIMEOUT_MS))
                    {
                        this.ShowPushArrows = false;
                        this.ShowRetractionArrows = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only after delivery. A falling station restarts the retraction window and a rising
        /// one cancels it. The station is then recorded for the next tick.
        /// </summary>
        private void UpdateHomingState()
        {
            this.ShowPushArrows = false;

            if (this.fetalStationDoc?.paramValue < this.lastFetalStationPosition)
            {
                this.lastRetraction = DateTime.Now;
            }
            
            if (this.fetalStationDoc?.paramValue > this.lastFetalStationPosition)
            {
                this.lastRetraction = DateTime.MinValue;
            }

            this.lastFetalStationPosition = this.fetalStationDoc.paramValue;

            // The window stays open for HomingTimeoutMs after the last retraction; MinValue closes
            // it immediately.
            var isDuringHomingRetraction = (DateTime.Now - this.lastRetraction).TotalMilliseconds < this.animConfig.HomingTimeoutMs;
            var isHoming = this.birthingStates.IsBabyDelivered && isDuringHomingRetraction;
            // Both flags are pushed into BirthingStates. A homing change raised from there reaches
            // BirthingStates_PropertyChanged, which recomputes the placenta flag.
            this.birthingStates.UpdateModuleStates(isHoming, isDuringHomingRetraction);

            if (isHoming)
            {
                // While homing, the puck follows the station-derived homing position; otherwise it
                // rests at PuckSizeOffsetPx.
                this.HomingMargin = new Thickness(0, this.GetHomingPosition(), 0, 0);
            }
            else
            {
                this.HomingMargin = new Thickness(0, this.animConfig.PuckSizeOffsetPx, 0, 0);
            }
            this.ShowRetractionArrows = isDuringHomingRetraction;

            this.NotifyPropertyChanged(nameof(ShowRetraction));
        }

        /// <summary>
        /// Before delivery the arrows follow contractions or station movement; after delivery the
        /// homing logic owns both the arrows and the homing margin.
        /// </summary>
        private void UpdateHomingAndDeliveryArrowState()
        {
            if (!this.birthingStates.IsBabyDelivered)
            {
                this.UpdateDeliveryArrowState();
                return;
            }

            this.UpdateHomingState();
        }

        /// <summary>
        /// Caches the virtual manikin flag that UpdateDeliveryArrowState reads.
        /// </summary>
        public void SetupCapabilities(ManikinNameEnum manikin)
        {
            this.isVirtualManikin = SessionManager.get().IsVirtualManikin;
        }

        /// <summary>
        /// Resets every wall-clock timestamp to MinValue, so the image hold, arrow timeout and
        /// homing window do not carry over from an earlier session. Placenta delivery starts
        /// disabled on hardware manikins. The restitution angle and image are refreshed only once
        /// parameters exist.
        /// </summary>
        public void SessionStarting()
        {
            this.IsPlacentaDeliveryDisabled = !this.isVirtualManikin;
            this.lastPhaseChange = DateTime.MinValue;
            this.lastContractionChange = DateTime.MinValue;
            this.lastRetraction = DateTime.MinValue;
            this.lastDeliveryArrowMove = DateTime.MinValue;
            if (this.centiSecondsModel == null) { return; }

            this.restitutionDegree = NetClientManager.sGet().easyGetInt(CONFIG_RESTITUTION_ANGLE);
            UpdateBabyImageSource();
        }

        /// <summary>
        /// Creates each mirrored parameter and attaches its listener. The centiseconds clock is
        /// created near the end, so timer ticks begin doing work only after this completes.
        /// Listeners that fire before then read the clock as 0.
        /// </summary>
        public void SetupParameters()
        {
            this.restitutionDegree = NetClientManager.sGet().easyGetInt(CONFIG_RESTITUTION_ANGLE);

            var parMaker = ParameterMaker.sGet();

            this.fetalPresentationDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FetalPresentation),
                ParameterType.ErParameterDoc) as ParameterDocValue<string>;
            // A presentation change rebuilds the position text and the image, and re-notifies the
            // dystocia properties, which depend on presentation.
            this.fetalPresentationDoc?.AddValueListener((e, a) => { 
                UpdateBirthingPositionText();
                UpdateBabyImageSource();
                this.NotifyPropertyChanged(nameof(FetalPresentation));
                this.NotifyPropertyChanged(nameof(IsShoulderDystocia));
                this.NotifyPropertyChanged(nameof(IsShoulderDystociaResolved));
            });

            this.fetalPositionDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FetalPosition),
                ParameterType.ErParameterDoc) as ParameterDocValue<string>;
            this.fetalPositionDoc?.AddValueListener((e, a) => {
                UpdateBirthingPositionText();
                UpdateBabyImageSource();
                this.NotifyPropertyChanged(nameof(FetalPosition));
                this.NotifyPropertyChanged(nameof(ShowRetraction));
            });
            // Builds the initial text once both presentation and position exist.
            this.UpdateBirthingPositionText();
            this.NotifyPropertyChanged(nameof(FetalPosition));

            this.fetalRotationDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FetalRotation),
                ParameterType.ErParameterDoc) as ParameterDocValue<int>;
            this.fetalRotationDoc?.AddValueListener((e, a) => {
                UpdateBabyImageSource();
            });
            UpdateBabyImageSource();

            // Has no listener; the timer reads it on every tick for margins, arrows and homing.
            this.fetalStationDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FetalStation),
                ParameterType.ErParameterDoc) as ParameterDocValue<int>;

            // These five thresholds are the segment boundaries for station interpolation in
            // GetHardwareMarginPosition; the delivered positions are also used for the module end
            // check and homing.
            this.fetalStationCephalicCrowningDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                "Zalrevel.Control.Pregnant.Delivery.Cephalic.CrowningPosition_mm",
                ParameterType.ErParameterDoc) as ParameterDocValue<int>;

            this.fetalStationCephalicHeadDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                "Zalrevel.Control.Pregnant.Delivery.Cephalic.HeadDeliveryPosition_mm",
                ParameterType.ErParameterDoc) as ParameterDocValue<int>;

            this.fetalStationCephalicDeliveredDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                "Zalrevel.Control.Pregnant.Delivery.Cephalic.FinalDeliveryPosition_mm",
                ParameterType.ErParameterDoc) as ParameterDocValue<int>;

            this.fetalStationBreechRumpingDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                "Zalrevel.Control.Pregnant.Delivery.Breech.RumpingPosition_mm",
                ParameterType.ErParameterDoc) as ParameterDocValue<int>;

            this.fetalStationBreechDeliveredDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                "Zalrevel.Control.Pregnant.Delivery.Breech.FinalDeliveryPosition_mm",
                ParameterType.ErParameterDoc) as ParameterDocValue<int>;

            this.shoulderDystociaDoc = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.ShoulderDystocia),
                ParameterType.ErParameterDoc) as ParameterDocValue<bool>;
            this.shoulderDystociaDoc?.AddValueListener((e, a) => {
                this.NotifyPropertyChanged(nameof(FetalPresentation));
                this.NotifyPropertyChanged(nameof(IsShoulderDystocia));
                this.NotifyPropertyChanged(nameof(IsShoulderDystociaResolved));
            });
            this.NotifyPropertyChanged(nameof(IsShoulderDystociaResolved));

            // A direct cast throws if the created parameter has another type, unlike the as casts
            // above. The listener stamps lastContractionChange, which starts the 1 s image hold.
            this.deliverInXContractionsDoc = (ParameterDocValue<int>)parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.DeliverInXContractions),
                ParameterType.ErParameterDoc);
            this.deliverInXContractionsDoc?.AddValueListener((e, a) => {
                this.lastContractionChange = DateTime.Now;
                this.NotifyPropertyChanged(nameof(IsShoulderDystocia));
                this.NotifyPropertyChanged(nameof(ShowRetraction));
                UpdateBabyImageSource();
            });

            this.contractionPhaseDoc = (ParameterDocValue<string>)parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.ContractionPhase),
                ParameterType.ErParameterDoc);
            // Stamps lastPhaseChange and captures the clock at the start of CONTRACTED and
            // RELAXING for the time-based interpolation in GetMarginPosition and
            // GetBabyImageRotation.
            this.contractionPhaseDoc.AddValueListener((s, e) =>
            {
                this.lastPhaseChange = DateTime.Now;

                if (this.ContractionPhase == "CONTRACTED") { this.lastContractedTime = this.centiSecondsModel?.paramValue ?? 0; }
                if (this.ContractionPhase == "RELAXING") { this.lastRelaxingTime = this.centiSecondsModel?.paramValue ?? 0; }

                this.NotifyPropertyChanged(nameof(ContractionPhase));
                this.NotifyPropertyChanged(nameof(IsShoulderDystocia));
                this.NotifyPropertyChanged(nameof(ShowRetraction));
            });
            this.NotifyPropertyChanged(nameof(ContractionPhase));

            this.isDeliveringDoc = (ParameterDocValue<bool>)parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.IsDelivering),
                ParameterType.ErParameterDoc);
            this.isDeliveringDoc?.AddValueListener((e, a) => { 
                this.UpdateBabyImageSource(); 
                this.NotifyPropertyChanged(nameof(IsDelivering)); 
            });

            this.pauseDeliveringDoc = (ParameterDocValue<bool>)parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.PauseIsDelivering),
                ParameterType.ErParameterDoc);
            this.pauseDeliveringDoc?.AddValueListener((e, a) => { this.NotifyPropertyChanged(nameof(IsDelivering)); });
            this.NotifyPropertyChanged(nameof(IsDelivering));

            // Creating this clock enables the timer handler.
            this.centiSecondsModel = parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                "centiSeconds",
                ParameterType.ErParameterVariableInteger) as ParameterVariableInteger;

            pauseDoc = (ParameterDocEventBool)parMaker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME,
                "Pause Simulation",
                ParameterType.ErParameterDoc);

            this.pauseDoc.AddValueListener((s, e) => {
                this.NotifyPropertyChanged(nameof(SessionPause));
            });


            this.NotifyPropertyChanged(nameof(IsShoulderDystocia));
        }

        /// <summary>
        /// Stops and releases the animation timer.
        /// </summary>
        public void Dispose()
        {
            this.animationTimer.Stop();
            this.animationTimer.Dispose();
        }
    }
}
