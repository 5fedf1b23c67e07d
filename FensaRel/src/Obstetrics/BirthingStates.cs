using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.Obstetrics
{
    /// <summary>
    /// The state of a delivery as the obstetrics screens follow it: the contraction phases the ADM
    /// reports (with their simulation times), the head and baby deliveries, the placenta, the
    /// assisted-delivery instrument and the delivery module's motion. Each change is announced by
    /// name, so the timeline, the animation and the obstetrics view model can react.
    /// </summary>
    public partial class BirthingStates : PropertyChangedBase
    {
        private int contractionsAtStart = -1;

        public bool HasADMBeenDelivering { get; private set; }
        public bool HasStartedHeadDelivery { get; private set; }
        public bool IsHeadDelivered { get; private set; }
        public bool IsHeadDeliveredAndPushed { get; private set; }
        public bool IsHeadDeliveredAndContracting { get; private set; }
        public bool HasBeenForcePushed { get; private set; }
        public bool WasInShoulderDystocia { get; private set; }
        public bool IsBabyDelivered { get; private set; }
        public bool IsPlacentaDelivered { get; private set; }
        public bool IsInstrumentApplied { get; private set; }
        public bool IsModuleHoming { get; private set; }
        public bool IsModuleRetracting { get; private set; }
        public bool IsModuleInEndPosition { get; private set; }

        /// <summary>True while a contraction that started during delivery has not yet lowered the
        /// contractions-left count.</summary>
        public bool WillDecreaseContractionCount { get; private set; }

        /// <summary>Simulation times (centiseconds) of the last contraction's phases; -1 until seen.</summary>
        public int LastContractionStartCentiSeconds { get; private set; } = -1;
        public int LastContractionHoldCentiSeconds { get; private set; } = -1;
        public int LastContractionRelaxingCentiSeconds { get; private set; } = -1;
        public int LastContractionEndCentiSeconds { get; private set; } = -1;

        /// <summary>Sets a state and announces it when it changed; returns whether it did.</summary>
        private bool Set(string name, bool value)
        {
            var property = GetType().GetProperty(name);
            if ((bool)property.GetValue(this) == value)
                return false;
            property.SetValue(this, value);
            NotifyPropertyChanged(name);
            return true;
        }

        private void SetTime(string name, int value)
        {
            GetType().GetProperty(name).SetValue(this, value);
            NotifyPropertyChanged(name);
        }

        /// <summary>A new session starts with no delivery history.</summary>
        public void SessionStarting()
        {
            contractionsAtStart = -1;
            foreach (var name in new[] { nameof(HasADMBeenDelivering), nameof(HasStartedHeadDelivery), nameof(IsHeadDelivered),
                nameof(IsHeadDeliveredAndPushed), nameof(IsHeadDeliveredAndContracting), nameof(HasBeenForcePushed),
                nameof(WasInShoulderDystocia), nameof(IsBabyDelivered), nameof(IsPlacentaDelivered), nameof(IsInstrumentApplied),
                nameof(IsModuleHoming), nameof(IsModuleRetracting), nameof(IsModuleInEndPosition), nameof(WillDecreaseContractionCount) })
                Set(name, false);
            foreach (var name in new[] { nameof(LastContractionStartCentiSeconds), nameof(LastContractionHoldCentiSeconds),
                nameof(LastContractionRelaxingCentiSeconds), nameof(LastContractionEndCentiSeconds) })
                SetTime(name, -1);
        }

        /// <summary>
        /// Follows the ADM's contraction phase. The head is delivered by the last contraction
        /// (one left, or none with continuous pushing): it starts with that contraction, is pushed
        /// out when it is contracted and counts as delivered once the count reaches 0. With
        /// shoulder dystocia the next contraction after the head finds it stuck.
        /// </summary>
        public void OnContractionPhaseChanged(int simulationTimeCentiSeconds, int deliverInXContractions, string contractionPhase,
            bool isDelivering, bool isContinuousPushing, bool isShoulderDystocia, bool isBreech)
        {
            if (string.IsNullOrEmpty(contractionPhase))
                return;
            ContractionPhaseEnum phase = ContractionPhaseEnumFromString(contractionPhase);

            if (isDelivering)
                Set(nameof(HasADMBeenDelivering), true);

            switch (phase)
            {
                case ContractionPhaseEnum.Starting:
                case ContractionPhaseEnum.Contracting:
                    if (phase == ContractionPhaseEnum.Starting || LastContractionStartCentiSeconds < LastContractionRelaxingCentiSeconds)
                    {
                        SetTime(nameof(LastContractionStartCentiSeconds), simulationTimeCentiSeconds);
                        contractionsAtStart = deliverInXContractions;
                    }
                    if (isDelivering && deliverInXContractions <= 1 && !IsHeadDelivered)
                        Set(nameof(HasStartedHeadDelivery), true);
                    if (IsHeadDelivered && !IsBabyDelivered && isShoulderDystocia)
                    {
                        Set(nameof(IsHeadDeliveredAndContracting), true);
                        Set(nameof(WasInShoulderDystocia), true);
                    }
                    break;
                case ContractionPhaseEnum.Contracted:
                    SetTime(nameof(LastContractionHoldCentiSeconds), simulationTimeCentiSeconds);
                    if (HasStartedHeadDelivery && !IsHeadDelivered)
                        Set(nameof(IsHeadDeliveredAndPushed), true);
                    break;
                case ContractionPhaseEnum.Relaxing:
                    SetTime(nameof(LastContractionRelaxingCentiSeconds), simulationTimeCentiSeconds);
                    break;
                case ContractionPhaseEnum.Relaxed:
                    SetTime(nameof(LastContractionEndCentiSeconds), simulationTimeCentiSeconds);
                    Set(nameof(IsHeadDeliveredAndContracting), false);
                    break;
            }

            Set(nameof(WillDecreaseContractionCount), isDelivering && phase != ContractionPhaseEnum.Relaxed
                && contractionsAtStart > 0 && deliverInXContractions == contractionsAtStart);

            if (HasADMBeenDelivering && (deliverInXContractions == 0 || (isContinuousPushing && IsHeadDeliveredAndPushed))
                && (HasStartedHeadDelivery || isContinuousPushing))
                Set(nameof(IsHeadDelivered), true);
        }

        /// <summary>A forced delivery ("deliver now") that ended delivers the head whatever the log says.</summary>
        public void OverrideHeadDeliveredDueToForcedDelivery()
        {
            Set(nameof(HasBeenForcePushed), true);
            Set(nameof(HasStartedHeadDelivery), true);
            Set(nameof(IsHeadDeliveredAndPushed), true);
            Set(nameof(IsHeadDelivered), true);
        }

        public void UpdateModuleStates(bool isHoming, bool isRetracting)
        {
            Set(nameof(IsModuleHoming), isHoming);
            Set(nameof(IsModuleRetracting), isRetracting);
        }

        public void UpdateModuleEndPosition(bool isInEndPosition)
        {
            Set(nameof(IsModuleInEndPosition), isInEndPosition);
        }

        /// <summary>
        /// Applies the delivery events found in a batch of log entries (by their event ids); returns
        /// whether any state changed.
        /// </summary>
        internal bool OnEventsLogged(System.Collections.Generic.IEnumerable<string> eventIds)
        {
            bool changed = false;
            foreach (var id in eventIds)
            {
                switch (id)
                {
                    case BirthingConstants.EVENT_BABY_DELIVERED:
                        changed |= Set(nameof(IsHeadDelivered), true);
                        changed |= Set(nameof(IsBabyDelivered), true);
                        changed |= Set(nameof(IsHeadDeliveredAndContracting), false);
                        break;
                    case BirthingConstants.EVENT_PLACENTA_DELIVERED:
                        changed |= Set(nameof(IsPlacentaDelivered), true);
                        break;
                    case BirthingConstants.EVENT_DELIVERY_INSTRUMENT_APPLIED:
                        changed |= Set(nameof(IsInstrumentApplied), true);
                        break;
                    case BirthingConstants.EVENT_DELIVERY_INSTRUMENT_REMOVED:
                        changed |= Set(nameof(IsInstrumentApplied), false);
                        break;
                }
            }
            return changed;
        }
    }
}
