/*
 * TimeLineStepViewModel drives one step of a birthing timeline for WPF binding, recomputed from a
 * TimeLineUpdateData snapshot together with its neighbouring steps. UpdateVisibility sets the
 * contraction phase and, unless SetVisibleState has overridden it, derives IsVisible and IsActive
 * by comparing data.ContractionsLeft with this step's and the next step's ContractionTarget.
 * Update then reads that IsActive to work out the contractions remaining until the next step,
 * target times and progress, and finally UpdateTexts picks Title, PreTitleText and TimeLeftText.
 * The TimeCentiSeconds setter also refreshes the texts once per whole second, so the time-left
 * display keeps counting down between updates.
 */
using System;
using Zalrevel.ScenarioFileLib;
using Lleap.Ui.Base.Bases;
using FensaRel.Properties;
using static Zalrevel.ScenarioFileLib.Enumerations;
#pragma warning disable 67

namespace FensaRel.Obstetrics.Timeline
{
    public class TimeLineStepViewModel : PropertyChangedBase
    {
        private int animationMargin;
        /// <summary>
        /// The contractions-left count this step stands for; it is compared with
        /// data.ContractionsLeft and with the next step's target throughout.
        /// </summary>
        public int ContractionTarget { get; private set; }
        public int AnimationMargin
        {
            get { return animationMargin; }
            set
            {
                animationMargin = value;
                NotifyPropertyChanged("AnimationMargin");
            }
        }
        private string admContractionPhase;
        /// <summary>
        /// Holds data.ContractionPhase while delivering and null otherwise; UpdateTexts reads null
        /// as "RELAXED".
        /// </summary>
        public string ADMContractionPhase
        {
            get { return admContractionPhase; }
            set
            {
                admContractionPhase = value;
                NotifyPropertyChanged("ADMContractionPhase");
            }
        }
        private string title;

        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public bool IsLastStep { get; private set; }
        
        private string preTitle;

        public string PreTitleText
        {
            get { return preTitle; }
            set
            {
                if (preTitle != value)
                {
                    preTitle = value;
                    NotifyPropertyChanged("PreTitleText");
                }
            }
        }

        private string contractionsLeftText;

        public string ContractionsUntilNextText
        {
            get { return contractionsLeftText; }
            set
            {
                if (contractionsLeftText != value)
                {
                    contractionsLeftText = value;
                    NotifyPropertyChanged("ContractionsUntilNextText");
                }
            }
        }

        private int contractionsLeft;

        /// <summary>
        /// Private count of contractions until the next step; callers only see it through
        /// ContractionsUntilNextText, which UpdateContractionsUntilNextText formats from it.
        /// </summary>
        private int ContractionsUntilNext
        {
            get { return contractionsLeft; }
            set
            {
                if (contractionsLeft != value)
                {
                    contractionsLeft = value;
                    NotifyPropertyChanged("ContractionsUntilNext");
                    NotifyPropertyChanged("ContractionsUntilNextText");

                }
            }
        }

        private int contractionIntervalSeconds;

        public int ContractionIntervalSeconds
        {
            get { return contractionIntervalSeconds; }
            set
            {
                if (contractionIntervalSeconds != value)
                {
                    contractionIntervalSeconds = value;
                    NotifyPropertyChanged("ContractionIntervalSeconds");
                }
            }
        }

        private int contractionDurationSeconds;

        public int ContractionDurationSeconds
        {
            get { return contractionDurationSeconds; }
            set
            {
                if (contractionDurationSeconds != value)
                {
                    contractionDurationSeconds = value;
                    NotifyPropertyChanged("ContractionDurationSeconds");
                }
            }
        }

        private int progressPercent;

        public int ProgressPercent
        {
            get { return progressPercent; }
            set
            {
                if (progressPercent != value)
                {
                    progressPercent = value;
                    NotifyPropertyChanged("ProgressPercent");
                }
            }
        }

        private int progressHeightPixels;

        public int ProgressHeightPixels
        {
            get { return progressHeightPixels; }
            set
            {
                if (progressHeightPixels != value)
                {
                    progressHeightPixels = value;
                    NotifyPropertyChanged("ProgressHeightPixels");
                }
            }
        }

        private bool isActive;

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        private bool isVisible;

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        private int timeCentiSeconds;

        /// <summary>
        /// Has no equality check, so every tick notifies. Texts are rebuilt only on whole seconds:
        /// 1200 triggers UpdateTexts, but 1250 does not.
        /// </summary>
        public int TimeCentiSeconds
        {
            get { return timeCentiSeconds; }
            set
            {
                timeCentiSeconds = value;
                NotifyPropertyChanged("TimeCentiSeconds");
                if (value % 100 == 0)
                {
                    UpdateTexts();
                }
            }
        }

        /// <summary>
        /// Starts at -1, meaning unset; UpdateActiveStepStartTime fills it from the last
        /// contraction timestamps.
        /// </summary>
        public int StartTimeCentiSeconds
        {
            get { return startTimeCentiSeconds; }
            set
            {
                if (startTimeCentiSeconds != value)
                {
                    startTimeCentiSeconds = value;
                    NotifyPropertyChanged("StartTimeCentiSeconds");
                }
            }
        }

        private int dotTimeCentiSeconds;

        /// <summary>
        /// For inactive steps it mirrors TargetTimeCentiSeconds; the previous step's UpdateProgress
        /// reads it as the end point of its progress bar.
        /// </summary>
        public int DotTimeCentiSeconds
        {
            get { return dotTimeCentiSeconds; }
            set
            {
                if (dotTimeCentiSeconds != value)
                {
                    dotTimeCentiSeconds = value;
                    NotifyPropertyChanged("DotTimeCentiSeconds");
                }
            }
        }

        private int targetTimeCentiSeconds;

        /// <summary>
        /// -1 marks no target, and 0 is used for the last step or when counting from this step.
        /// Every change also rebuilds the texts.
        /// </summary>
        public int TargetTimeCentiSeconds
        {
            get { return targetTimeCentiSeconds; }
            set
            {
                if (targetTimeCentiSeconds != value)
                {
                    targetTimeCentiSeconds = value;
                    NotifyPropertyChanged("TargetTimeCentiSeconds");
                    UpdateTexts();
                }
            }
        }

        private string timeLeftText;

        public string TimeLeftText
        {
            get { return timeLeftText; }
            set
            {
                if (timeLeftText != value)
                {
                    timeLeftText = value;
                    NotifyPropertyChanged("TimeLeftText");
                }
            }
        }

        private bool allowUserInteraction;

        public bool AllowUserInteraction
        {
            get { return allowUserInteraction; }
            set
            {
                if (allowUserInteraction != value)
                {
                    allowUserInteraction = value;
                    NotifyPropertyChanged("AllowUserInteraction");
                }
            }
        }

        /// <summary>
        /// Only WillDecreaseContractionCount is read from it, when checking whether the step is
        /// relaxing before a target.
        /// </summary>
        private readonly BirthingStates timelineStates;
        private string stepName;

        private int startTimeCentiSeconds = -1;
        public string StepName => stepName;
        /// <summary>
        /// Once SetVisibleState has been called this stays true, and UpdateVisibility no longer
        /// recalculates visibility or activity.
        /// </summary>
        private bool visibilityAlteredFromOutside;
        private readonly string resolveTimeTextOrNull;
        private string relaxedText;
        private string contractingText;
        private string contractedText;
        private string relaxingText;
        private bool isHeadDeliveredAndPushed;
        /// <summary>
        /// Time of the last RELAXING phase seen. Its default is DateTime.MinValue, so a first
        /// RELAXED is never held back as relaxing.
        /// </summary>
        private DateTime lastRelaxing;
        /// <summary>
        /// For this many seconds after RELAXING, a RELAXED phase is still shown as RELAXING, which
        /// avoids a quick flicker between titles.
        /// </summary>
        private const Int32 keepRelaxingTimeSeconds = 5;
        /// <summary>
        /// Optional hook called from Update with this step and the data; it is the only work done
        /// for a step with no neighbours.
        /// </summary>
        private readonly Action<TimeLineStepViewModel, TimeLineUpdateData> updateAction;


        /// <summary>
        /// Stores the phase texts used as titles; animationMargin goes straight to the field, so no
        /// change notification is raised.
        /// </summary>
        public TimeLineStepViewModel(
            BirthingStates timelineStates,            //Must be set before any update 
            string stepName,
            int contractionTarget,
            bool isLast,
            string resolveTimeTextOrNull,
            string relaxedText,
            string contractingText,
            string contractedText,
            string relaxingText,
            int animationMargin,
            Action<TimeLineStepViewModel, TimeLineUpdateData> updateAction = null)
        {
            this.timelineStates = timelineStates;
            this.stepName = stepName;
            this.IsLastStep = isLast;
            this.resolveTimeTextOrNull = resolveTimeTextOrNull;
            this.relaxedText = relaxedText;
            this.contractingText = contractingText;
            this.contractedText = contractedText;
            this.relaxingText = relaxingText;
            this.animationMargin = animationMargin;
            this.updateAction = updateAction;
            this.ContractionTarget = contractionTarget;
        }

        /// <summary>
        /// Pins visibility and activity from outside; from then on UpdateVisibility leaves both
        /// alone.
        /// </summary>
        public void SetVisibleState(bool visible, bool active)
        {
            IsVisible = visible;
            IsActive = active;
            visibilityAlteredFromOutside = true;
        }

        /// <summary>
        /// Each phase-text setter rebuilds the texts only when the text actually changes.
        /// </summary>
        public void SetRelaxingText(string relaxingText)
        {
            if (this.relaxingText != relaxingText)
            {
                this.relaxingText = relaxingText;
                UpdateTexts();
            }
        }
        
        public void SetContractingText(string contractingText)
        {
            if (this.contractingText != contractingText)
            {
                this.contractingText = contractingText;
                UpdateTexts();
            }
        }
        
        public void SetContractedText(string contractedText)
        {
            if (this.contractedText != contractedText)
            {
                this.contractedText = contractedText;
                UpdateTexts();
            }
        }
        
        public void SetRelaxedText(string relaxedText)
        {
            if (this.relaxedText != relaxedText)
            {
                this.relaxedText = relaxedText;
                UpdateTexts();
            }
        }

        /// <summary>
        /// Used when user interaction is off: the title is just the step name, and the time text is
        /// empty for the active step. Otherwise it shows the resolve text, unless the contracting
        /// text is the turtling title. Failing that, it shows the remaining minutes rounded to the
        /// nearest minute: target 45000 with time 30000 gives 150 s, and (150+30)/60 gives 3.
        /// </summary>
        private void UpdateTimeTextEditMode()
        {
            this.PreTitleText = null;
            Title = stepName;

            if (IsActive)
            {
                TimeLeftText = null;
            }
            else if (resolveTimeTextOrNull != null && !String.IsNullOrEmpty(resolveTimeTextOrNull) && contractingText !=Resources.BirthingTimeline_Title_Turtling)
            {
                TimeLeftText = resolveTimeTextOrNull;
            }
            else
            {
                int timeText = Math.Max(0, (TargetTimeCentiSeconds - TimeCentiSeconds) / 100);

                int min = (timeText + 30) / 60;

                TimeLeftText = string.Format(Resources.MinValue_Format, string.Format("{0}", min));
            }
        }

        /// <summary>
        /// Chooses the title, pre-title and time text from the interaction mode, the effective
        /// contraction phase, this step's phase texts and whether a resolve text exists.
        /// </summary>
        private void UpdateTexts()
        {
            if (!AllowUserInteraction)
            {
                UpdateTimeTextEditMode();
                return;
            }

            // The switch below tests the real phase, so a null phase stays "RELAXED" and is never
            // held as relaxing.
            string admContractionPhaseOrFake = this.ADMContractionPhase ?? "RELAXED";

            switch (this.ADMContractionPhase)
            {
                case "RELAXING":
                    lastRelaxing = DateTime.Now;
                    break;
                case "RELAXED":
                    // Within 5 s of the last RELAXING, a RELAXED phase is shown as RELAXING.
                    if ((DateTime.Now - lastRelaxing).TotalSeconds < keepRelaxingTimeSeconds)
                    {
                        admContractionPhaseOrFake = "RELAXING";
                    }
                    break;
            }

            if (IsActive)
            {
                // The active step shows the text for its phase; an unrecognised phase empties the
                // title.
                switch (Enumerations.ContractionPhaseEnumFromString(admContractionPhaseOrFake))
                {
                    case ContractionPhaseEnum.Relaxing:
                        this.Title = relaxingText;
                        break;
                    case ContractionPhaseEnum.Relaxed:
                        this.Title = relaxedText;
                        break;
                    case ContractionPhaseEnum.Contracting:
                        this.Title = contractingText;
                        break;
                    case ContractionPhaseEnum.Contracted:
                        this.Title = contractedText;
                        break;
                    default:
                        this.Title = string.Empty;
                        break;
                }
            }
            else
            {
                this.Title = stepName;
            }

            // A shoulder-dystocia step is recognised by its relaxed text being the
            // shoulder-dystocia title.
            bool isShoulderDystocia = relaxedText == Resources.BirthingTimeline_Title_ShoulderDystocia;
            bool showTime = resolveTimeTextOrNull != null && !String.IsNullOrEmpty(resolveTimeTextOrNull);
            // A step whose relaxing and relaxed texts are the same and that has a resolve text
            // takes the resolve-text branch below.
            bool firstStepWithShoulderDystocia = relaxingText == relaxedText && showTime;
            // A step that is not shoulder dystocia and has a resolve text shows it while inactive,
            // or while the effective phase is RELAXING.
            bool relaxingBeforeContraction= !isShoulderDystocia && showTime && (!IsActive || (admContractionPhaseOrFake == "RELAXING"));
            // A shoulder-dystocia step shows its resolve text while inactive, or while the
            // effective phase is RELAXED or CONTRACTING.
            bool relaxedBeforeContraction = isShoulderDystocia && (!IsActive || (admContractionPhaseOrFake == "RELAXED" || admContractionPhaseOrFake == "CONTRACTING"));


            // In any of these cases the time text is the resolve text and no other text is
            // computed. After the head has been delivered and pushed this applies even without a
            // resolve text, which leaves TimeLeftText null.
            if (firstStepWithShoulderDystocia || relaxingBeforeContraction || relaxedBeforeContraction || (isHeadDeliveredAndPushed && !isShoulderDystocia))
            {
                TimeLeftText = resolveTimeTextOrNull;
                this.PreTitleText = null;

                if (resolveTimeTextOrNull != null && !String.IsNullOrEmpty(resolveTimeTextOrNull) && IsActive)
                {
                    // The active step's title becomes "<resolve text> <step name in lower case>".
                    Title = resolveTimeTextOrNull + " " + this.stepName.ToLowerInvariant();
                }

                return;
            }

            if (IsActive)
            {
                // CONTRACTED and RELAXING show "now". CONTRACTING replaces the title with "pushing
                // soon". Any other phase shows "until" followed by "pushing with next
                // contraction".
                switch (admContractionPhaseOrFake)
                {
                    case "CONTRACTED":
                    case "RELAXING":
                        TimeLeftText = Resources.BirthingTimeline_TimeText_Now;
                        this.PreTitleText = null;
                        break;
                    case "CONTRACTING":
                        this.Title = Resources.BirthingTimeline_Step_PushingSoon;
                        TimeLeftText = null;
                        break;
                    default:
                        this.PreTitleText = Resources.BirthingTimeline_Step_Until;
                        Title = Resources.BirthingTimeline_Step_PushingWithNextContraction;
                        TimeLeftText = null;
                        break;
                }
            }
            else
            {
                // Inactive steps show the rounded minutes left, worked out the same way as in
                // UpdateTimeTextEditMode.
                int timeText = Math.Max(0, (TargetTimeCentiSeconds - TimeCentiSeconds) / 100);

                int min = (timeText + 30) / 60;

                TimeLeftText = string.Format(Resources.MinValue_Format, string.Format("{0}", min));
            }
        }

        /// <summary>
        /// Changes the target without raising a notification; the new value is used from the next
        /// UpdateVisibility or Update onward.
        /// </summary>
        public void UpdateContractionTarget(int num)
        {
            if (num != ContractionTarget)
            {
                ContractionTarget = num;
            }
        }

        /// <summary>
        /// Applies the phase first, because both calculations below read ADMContractionPhase.
        /// </summary>
        public void UpdateVisibility(TimeLineUpdateData data, TimeLineStepViewModel previous, int nextTarget)
        {
            ADMContractionPhase = data.IsDelivering ? data.ContractionPhase : null;

            if (!visibilityAlteredFromOutside)
            {
                IsVisible = this.CalculatedIsVisible(data, previous, nextTarget);
                IsActive = this.CalculatedIsActive(data, previous, nextTarget);
            }
        }
        
        /// <summary>
        /// While force pushing, a step with a target of 1 or more is visible only when the next
        /// target is 0. Otherwise the step is visible if it is relaxing before its own target, or
        /// if the contractions left are at least its target and it is not relaxing before the next
        /// target. For example, target 3, next target 1 and 4 left, with no relaxing, gives
        /// visible.
        /// </summary>
        public bool CalculatedIsVisible(TimeLineUpdateData data, TimeLineStepViewModel previous, int nextTarget)
        {
            if (data.IsForcePushing && ContractionTarget >= 1)
            {
                return data.IsForcePushing && nextTarget == 0;
            }

            // With no phase (not delivering) neither relaxing check can hold.
            bool relaxingForNextContraction = ADMContractionPhase == null ? false : BirthingFunctions.IsRelaxingBeforeContractionTarget(data.ContractionsLeft, this.ContractionTarget, timelineStates.WillDecreaseContractionCount, Enumerations.ContractionPhaseEnumFromString(ADMContractionPhase));
            bool relaxingForNextNextContraction = ADMContractionPhase == null ? false : BirthingFunctions.IsRelaxingBeforeContractionTarget(data.ContractionsLeft, nextTarget, timelineStates.WillDecreaseContractionCount, Enumerations.ContractionPhaseEnumFromString(ADMContractionPhase));
            bool contractionsLefted = data.ContractionsLeft >= ContractionTarget;
            bool relaxedBetweenContractions = (contractionsLefted && !relaxingForNextNextContraction);

            return relaxedBetweenContractions || relaxingForNextContraction;
        }

        /// <summary>
        /// A step can be active only with a non-empty phase, only while visible, and only once the
        /// previous step is inactive. It then needs to be relaxing before its own target, or to
        /// have no more contractions left than its target while not relaxing before the next
        /// target. Together with visibility this usually means left equals target: target 3 with 3
        /// left is active, while 4 left is not.
        /// </summary>
        public bool CalculatedIsActive(TimeLineUpdateData data, TimeLineStepViewModel previous, int nextTarget)
        {
            if (string.IsNullOrEmpty(ADMContractionPhase))
            {
                return false;
            }

            if (data.IsForcePushing && ContractionTarget >= 1)
            {
                return data.IsForcePushing && nextTarget == 0;
            }

            bool isVis = CalculatedIsVisible(data, previous, nextTarget);
            bool relaxingForNextContraction = BirthingFunctions.IsRelaxingBeforeContractionTarget(data.ContractionsLeft, this.ContractionTarget, timelineStates.WillDecreaseContractionCount, Enumerations.ContractionPhaseEnumFromString(ADMContractionPhase));
            bool relaxingForNextNextContraction = BirthingFunctions.IsRelaxingBeforeContractionTarget(data.ContractionsLeft, nextTarget, timelineStates.WillDecreaseContractionCount, Enumerations.ContractionPhaseEnumFromString(ADMContractionPhase));

            if (!isVis)
            {
                return false;
            }

            if (previous == null)
            {
                // If no previous step, this is the first step, and it must be active
                return true;
            }
            
            // previous.IsActive is read as currently stored, so the result depends on whether
            // previous was already updated in this pass.
            if (previous.IsActive)
            {
                // If previous step is still active, it should first become inactive before this becomes active.
                return false;
            }
            
            var pregnantAndNotFinishedCurrentStep =  relaxingForNextContraction || (data.ContractionsLeft <= ContractionTarget && !relaxingForNextNextContraction);

            return pregnantAndNotFinishedCurrentStep;
        }
        
        /// <summary>
        /// Brings this step up to date for one snapshot, using its own IsActive as last set by
        /// UpdateVisibility or SetVisibleState.
        /// </summary>
        public void Update(TimeLineUpdateData data, TimeLineStepViewModel previous, TimeLineStepViewModel next)
        {
            isHeadDeliveredAndPushed =  data.IsHeadDeliveredAndPushed;
            ADMContractionPhase = data.IsDelivering ? data.ContractionPhase : null;
            // Writes the backing field without notification; the ContractionsUntilNext assignment
            // below notifies only if its result differs from this value.
            contractionsLeft = data.ContractionsLeft;

            // A step with no neighbours skips all timeline calculation and only runs the hook.
            if (previous == null && next == null)
            {
                updateAction?.Invoke(this, data);
                return;
            }

            AllowUserInteraction = data.AllowUserInteraction;

            // The first step, or the instrument step during an assisted delivery before the
            // instrument is applied, counts from the live contractions left instead of its own
            // target.
            bool calculateFromThis = previous == null || (data.IsAssistedDelivery && !data.IsInstrumentApplied && this.stepName == Resources.BirthingTimeline_Step_Instrument);

            // For example, counting from this step with 5 left and a next target of 2 gives 3;
            // otherwise a target of 4 and a next target of 2 gives 2. With no next step, 0 is
            // subtracted.
            ContractionsUntilNext = calculateFromThis ? (data.ContractionsLeft - (next?.ContractionTarget ?? 0)) : (ContractionTarget - (next?.ContractionTarget ?? 0));

            UpdateContractionsUntilNextText(data, next);

            // Runs after the formatting above so that this message replaces it for the
            // pre-crowning step.
            if (data.IsAssistedDelivery && !data.IsInstrumentApplied && stepName == Resources.BirthingTimeline_Step_PreCrowning)
            {
                ContractionsUntilNextText = Resources.Obstetrics_PushNoProgress;
            }

            if (IsActive)
            {
                UpdateActiveStep(data, next);
            }
            else if (data.ContractionPhase != Enumerations.ContractionPhaseEnumToString(ContractionPhaseEnum.Relaxing))
            {
                TargetTimeCentiSeconds = IsLastStep || calculateFromThis ? 0 : BirthingFunctions.CalculateTargetTimeCentiSeconds(data, data.ContractionsLeft - ContractionTarget, TimeCentiSeconds, true);
                DotTimeCentiSeconds = TargetTimeCentiSeconds;
            }

            // The hook sees the updated counts and times, and the texts are rebuilt after it
            // returns.
            updateAction?.Invoke(this, data);

            UpdateTexts();
        }

        /// <summary>
        /// The start is set when it is still unset, or again while relaxing with one contraction to
        /// go. The relaxing timestamp is preferred over the contraction start, and both may still
        /// be -1.
        /// </summary>
        private void UpdateActiveStepStartTime(TimeLineUpdateData data)
        {
            if (StartTimeCentiSeconds <= 0 || (data.ContractionPhase == Enumerations.ContractionPhaseEnumToString(ContractionPhaseEnum.Relaxing) && ContractionsUntilNext == 1))
            {
                StartTimeCentiSeconds = data.LastContractionRelaxingCentiSeconds > 0 ? data.LastContractionRelaxingCentiSeconds : data.LastContractionStartCentiSeconds;
            }
        }

        /// <summary>
        /// Sets the active step's target time from the contraction timestamps, then updates its
        /// progress bar.
        /// </summary>
        private void UpdateActiveStep(TimeLineUpdateData data, TimeLineStepViewModel next)
        {
            bool noContractionEnd = data.LastContractionEndCentiSeconds <= 0;

            UpdateActiveStepStartTime(data);

            // No countdown (-1) while contracted, or when one or fewer contractions are left and
            // either shoulder dystocia is unresolved or the next step has the same target.
            if (data.ContractionPhase == Enumerations.ContractionPhaseEnumToString(ContractionPhaseEnum.Contracted) ||
                (data.ContractionsLeft <= 1 && (!data.IsShoulderDystociaResolved || (next?.ContractionTarget == ContractionTarget))))
            {
                this.TargetTimeCentiSeconds = -1;
            }
            else
            {
                if ((data.ContractionPhase == Enumerations.ContractionPhaseEnumToString(ContractionPhaseEnum.Relaxing) || data.ContractionPhase == Enumerations.ContractionPhaseEnumToString(ContractionPhaseEnum.Relaxed)) || noContractionEnd)
                {
                    if (!noContractionEnd)
                    {
                        // After a contraction has ended, the next one is expected one interval
                        // after the hold: hold 12000 plus interval 6000 gives 18000.
                        this.TargetTimeCentiSeconds = data.LastContractionHoldCentiSeconds + data.IntervalCentiSeconds;
                    }
                    else if (StartTimeCentiSeconds < 0 ||
                             this.TargetTimeCentiSeconds < TimeCentiSeconds)
                    {
                        // With no ended contraction yet, an unset start or an already passed
                        // target becomes now plus 1600 (16 s) while delivering, and -1 otherwise.
                        // While contracting with an end recorded, the target is left unchanged.
                        this.TargetTimeCentiSeconds = data.IsDelivering ? TimeCentiSeconds + 800 + 800 : -1;
                    }
                }
            }

            UpdateProgress(next);
        }

        /// <summary>
        /// Fills this step's bar by the share of time elapsed from its start to the next step's dot
        /// time. For example, start 10000, destination 16000 and time 13000 give 50% and 13 of 26
        /// pixels. With no next step, or a span of 0 or less, the values are left as they were.
        /// </summary>
        private void UpdateProgress(TimeLineStepViewModel next)
        {
            if (next == null)
            {
                return;
            }

            // An unset start or a target of 1 or less shows an empty bar.
            if (StartTimeCentiSeconds <= 0 || this.ContractionTarget <= 1)
            {
                ProgressPercent = 0;
                ProgressHeightPixels = 0;
                return;
            }

            int dotStart = this.StartTimeCentiSeconds;
            int dotDestination = next.DotTimeCentiSeconds;
            int distance = dotDestination - dotStart;

            if (distance > 0)
            {
                int dist = dotDestination - this.TimeCentiSeconds;
                int progress = distance - dist;

                if (progress < 0)
                {
                    progress = 0;
                }

                ProgressPercent = (100 * progress) / distance;
                ProgressHeightPixels = 26 * ProgressPercent / 100;
            }
        }


        /// <summary>
        /// When the next step is the shoulder-dystocia step and its target is 1, this shows the
        /// formatted count. Otherwise, with at least two left, while relaxing, or without
        /// interaction, it shows the after-confirming message, and in any other case nothing. Any
        /// other step shows the formatted count, or nothing when there is no next step or its own
        /// target is 0 or less.
        /// </summary>
        private void UpdateContractionsUntilNextText(TimeLineUpdateData data, TimeLineStepViewModel next)
        {
            if (next?.relaxedText == Resources.BirthingTimeline_Title_ShoulderDystocia)
            {
                if (next?.ContractionTarget == 1 && data.ContractionsLeft >= 1)
                {
                    //last step before shoulder dystocia just shows push contractions only
                    ContractionsUntilNextText = BirthingFunctions.FormatContractionsLeft(ContractionsUntilNext, data.ContractionPhase, this.IsActive, IsActive && this.ContractionTarget < data.ContractionsLeft);
                    return;
                }
                else if(data.ContractionsLeft >= 2 || ADMContractionPhase==Enumerations.ContractionPhaseEnumToString(ContractionPhaseEnum.Relaxing) || !AllowUserInteraction)
                {
                    ContractionsUntilNextText = Resources.Obstetrics_NextAfterConfirming;
                    return;
                }
                ContractionsUntilNextText = null;
            }
            else if (next == null || this.ContractionTarget <= 0)
            {
                ContractionsUntilNextText = null;
            }
            else
            {
                ContractionsUntilNextText = BirthingFunctions.FormatContractionsLeft(ContractionsUntilNext, data.ContractionPhase, this.IsActive, IsActive && this.ContractionTarget < data.ContractionsLeft);
            }
        }
    }

    /// <summary>
    /// Snapshot passed to every step on each update. Timestamps of -1 mean not recorded, and the
    /// empty default phase leaves every step inactive.
    /// </summary>
    public class TimeLineUpdateData
    {
        public bool HasADMBeenDelivering { get; set; }
        public bool IsBabyDelivered { get; set; }
        public bool AllowUserInteraction { get; set; } = true;
        public bool IsDelivering { get; set; } = true;
        public bool IsPlacentaDelivered { get; set; }
        public bool WasInShoulderDystocia { get; set; }
        public bool IsShoulderDystociaResolved { get; set; } = true;
        public int ContractionsLeft { get; set; }          
        public string ContractionPhase { get; set; } = String.Empty;
        public int LastContractionStartCentiSeconds { get; set; } = -1;
        public int LastContractionEndCentiSeconds { get; set; } = -1;
        public int LastContractionRelaxingCentiSeconds { get; set; } = -1;
        public int LastContractionHoldCentiSeconds { get; set; } = -1;
        public int IntervalCentiSeconds { get; set; }
        public int DurationCentiSeconds { get; set; }
        public bool IsBreech { get;  set; }
        public bool IsHeadDeliveredAndPushed { get;  set; }
        public bool IsHeadDeliveredAndContracting { get;  set; }
        public bool IsForcePushing { get; set; }
        public bool WasForcePushing { get; set; }
        public bool IsAssistedDelivery { get;  set; }
        public bool IsInstrumentApplied { get;  set; }
    }

}
