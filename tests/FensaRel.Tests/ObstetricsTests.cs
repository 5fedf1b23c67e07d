/*
 * Tests the obstetrics helpers: reading and writing contraction values in a CTG preset, computing
 * target times from contraction timing data, the birthing state machine as it is fed contraction
 * phases and logged events, the clamp flag service bound to mirrored parameters, and the timeline
 * layouts for each manikin. Most tests build their inputs in memory. The clamp tests share
 * server-mirror parameters in the ObstetricsTests list, so each one sets the flag parameter back
 * to false before using it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FensaRel.Obstetrics;
using FensaRel.Obstetrics.ClampServices;
using FensaRel.Obstetrics.Timeline;
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.Tests
{
    /// <summary>The delivery's rules: contraction presets and timing, the birthing states, the clamp flag.</summary>
    public class ObstetricsTests
    {
        /// <summary>
        /// Builds a Labour pattern with one phase whose minimum and maximum duration are both 600,
        /// adds the given id/value pairs as params in the order given, and stores the pattern
        /// serialized in Data. The order matters: ParamCol[0] and the stop-early read below both
        /// depend on it.
        /// </summary>
        static CtgLibraryPattern UaPreset(params (string id, string value)[] values)
        {
            var phase = new CtgPhase { MinDuration = 600, MaxDuration = 600 };
            foreach (var v in values)
                phase.ParamCol.Add(new CtgParam { Id = v.id, PrimitiveValue = v.value });
            var pattern = new CtgPatternType { Id = "Labour" };
            pattern.PhaseCol.Add(phase);
            return new CtgLibraryPattern { Id = "Labour", Data = pattern.ToXml() };
        }

        [Test]
        public void UaPreset_GivesAndTakesIntervalDurationAndIntensity()
        {
            // UaOffset comes first and is none of the three values, which lets the test check that
            // writes leave other params alone.
            var preset = UaPreset(("UaOffset", "5"), ("UaInterval", "180"), ("UaDuration", "60"), ("UaHeight", "50"));

            // The read gives interval, duration and intensity, with intensity as a double.
            Assert.That(BirthingFunctions.ExtractCurrentCtgVariables(null, preset), Is.EqualTo((180, 60, 50.0)));

            // Writing 120, 45 and 70 changes the preset itself, so the next read gives them back.
            BirthingFunctions.SetCurrentCtgVariables(null, preset, 120, 45, 70);
            Assert.That(BirthingFunctions.ExtractCurrentCtgVariables(null, preset), Is.EqualTo((120, 45, 70.0)));
            // The first param, UaOffset, still holds 5 after the write.
            Assert.That(preset.Pattern.PhaseCol[0].ParamCol[0].PrimitiveValue, Is.EqualTo("5"));

            // Stopping at the first interval and duration leaves an intensity listed after them unread.
            Assert.That(BirthingFunctions.ExtractCurrentCtgVariables(null, preset, true), Is.EqualTo((120, 45, 0.0)));
            // A fresh library view model with no preset gives all zeros.
            Assert.That(BirthingFunctions.ExtractCurrentCtgVariables(new CtgLibraryViewModel()), Is.EqualTo((0, 0, 0.0)));
        }

        [Test]
        public void ContractionTiming_PreviewsFromTheSessionThenCountsFromTheLastPhase()
        {
            // Times are in hundredths of a second: 18000 is a 180 s interval and 6000 a 60 s
            // duration.
            var data = new TimeLineUpdateData { IntervalCentiSeconds = 18000, DurationCentiSeconds = 6000 };

            // With no last contraction recorded, the target is counted from the session time 1000:
            // 1000 + 18000 + 6000 - 30 = 24970.
            Assert.That(BirthingFunctions.CalculateTargetTimeCentiSeconds(data, 2, 1000, false), Is.EqualTo(1000 + 18000 + 6000 - 30));
            data.LastContractionStartCentiSeconds = 5000;
            // Once a last start is known, a count of 1 gives that start plus one duration less 30:
            // 5000 + 6000 - 30 = 10970.
            Assert.That(BirthingFunctions.CalculateTargetTimeCentiSeconds(data, 1, 1000, false), Is.EqualTo(5000 + 6000 - 30));

            data.LastContractionEndCentiSeconds = 12000;
            data.LastContractionHoldCentiSeconds = 8000;
            data.LastContractionRelaxingCentiSeconds = 9000;
            // With hold and relaxing times known, a count of 2 adds two intervals to the relaxing
            // time when the flag is true (45000) and to the hold time when it is false (44000).
            Assert.That(BirthingFunctions.CalculateTargetTimeCentiSeconds(data, 2, 1000, true), Is.EqualTo(9000 + 2 * 18000));
            Assert.That(BirthingFunctions.CalculateTargetTimeCentiSeconds(data, 2, 1000, false), Is.EqualTo(8000 + 2 * 18000));
            // The contracted target with 0 adds one interval to the hold time: 8000 + 18000 =
            // 26000.
            Assert.That(BirthingFunctions.CalculateTargetContractedTimeCentiSeconds(data, 0), Is.EqualTo(8000 + 18000));

            data.DurationCentiSeconds = 0;
            // A zero duration makes both calculations return -1.
            Assert.That(BirthingFunctions.CalculateTargetTimeCentiSeconds(data, 2, 1000, false), Is.EqualTo(-1));
            Assert.That(BirthingFunctions.CalculateTargetContractedTimeCentiSeconds(data, 0), Is.EqualTo(-1));
        }

        [Test]
        public void ContractionTarget_CountsTheRelaxingContractionThatIsAboutToEnd()
        {
            // A contraction is the target when its count matches the target count, or when it is
            // one above it with the flag set and the phase Relaxing; every other case shown gives
            // false.
            Assert.That(BirthingFunctions.IsInContractionTargetOrRelaxingBefore(1, 1, false, ContractionPhaseEnum.Starting), Is.True);
            Assert.That(BirthingFunctions.IsInContractionTargetOrRelaxingBefore(2, 1, true, ContractionPhaseEnum.Relaxing), Is.True);
            Assert.That(BirthingFunctions.IsInContractionTargetOrRelaxingBefore(2, 1, false, ContractionPhaseEnum.Relaxing), Is.False);
            Assert.That(BirthingFunctions.IsInContractionTargetOrRelaxingBefore(2, 1, true, ContractionPhaseEnum.Contracted), Is.False);
            Assert.That(BirthingFunctions.IsInContractionTargetOrRelaxingBefore(3, 1, true, ContractionPhaseEnum.Relaxing), Is.False);
        }

        /// <summary>
        /// Feeds one phase change with the time, the contractions left, the phase as its enum
        /// string, and fixed flags except for shoulder dystocia.
        /// </summary>
        static void Phase(BirthingStates states, int time, int left, ContractionPhaseEnum phase, bool shoulderDystocia = false)
        {
            states.OnContractionPhaseChanged(time, left, ContractionPhaseEnumToString(phase), true, false, shoulderDystocia, false);
        }

        [Test]
        public void BirthingStates_FollowTheLastContractionToTheHead()
        {
            var states = new BirthingStates();
            var changed = new List<string>();
            states.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Starting a contraction with 2 left marks delivery as begun and the count as about to
            // drop, but head delivery has not started yet.
            Phase(states, 100, 2, ContractionPhaseEnum.Starting);
            Assert.That(states.HasADMBeenDelivering, Is.True);
            Assert.That(states.WillDecreaseContractionCount, Is.True);
            Assert.That(states.HasStartedHeadDelivery, Is.False);
            Phase(states, 200, 2, ContractionPhaseEnum.Contracted);
            Phase(states, 300, 2, ContractionPhaseEnum.Relaxing);
            Assert.That(states.WillDecreaseContractionCount, Is.True);
            // Relaxed with 1 left records the four phase times 100 to 400 and clears the pending
            // decrease.
            Phase(states, 400, 1, ContractionPhaseEnum.Relaxed);
            Assert.That(states.WillDecreaseContractionCount, Is.False);
            Assert.That((states.LastContractionStartCentiSeconds, states.LastContractionHoldCentiSeconds,
                states.LastContractionRelaxingCentiSeconds, states.LastContractionEndCentiSeconds), Is.EqualTo((100, 200, 300, 400)));

            // The contraction with 1 left leads to the head: Starting begins head delivery,
            // Contracted marks the head pushed, and Relaxing with 0 left delivers the head and
            // raises PropertyChanged for it.
            Phase(states, 500, 1, ContractionPhaseEnum.Starting);
            Assert.That(states.HasStartedHeadDelivery, Is.True);
            Phase(states, 600, 1, ContractionPhaseEnum.Contracted);
            Assert.That(states.IsHeadDeliveredAndPushed, Is.True);
            Assert.That(states.IsHeadDelivered, Is.False);
            Phase(states, 700, 0, ContractionPhaseEnum.Relaxing);
            Assert.That(states.IsHeadDelivered, Is.True);
            Assert.That(changed, Does.Contain(nameof(BirthingStates.IsHeadDelivered)));

            // SessionStarting clears the flags and sets the stored times back to -1.
            states.SessionStarting();
            Assert.That(states.IsHeadDelivered || states.HasADMBeenDelivering, Is.False);
            Assert.That(states.LastContractionStartCentiSeconds, Is.EqualTo(-1));
        }

        [Test]
        public void BirthingStates_ShoulderDystociaHoldsTheHeadUntilTheBabyIsDelivered()
        {
            var states = new BirthingStates();
            // With shoulder dystocia, Relaxed at 0 left delivers the head but it is not
            // contracting; the next Starting phase makes it contracting and records the dystocia.
            Phase(states, 100, 1, ContractionPhaseEnum.Starting, true);
            Phase(states, 200, 1, ContractionPhaseEnum.Contracted, true);
            Phase(states, 300, 0, ContractionPhaseEnum.Relaxed, true);
            Assert.That(states.IsHeadDelivered, Is.True);
            Assert.That(states.IsHeadDeliveredAndContracting, Is.False);

            Phase(states, 400, 0, ContractionPhaseEnum.Starting, true);
            Assert.That(states.IsHeadDeliveredAndContracting, Is.True);
            Assert.That(states.WasInShoulderDystocia, Is.True);

            // Logging the baby's delivery event returns true the first time and ends the
            // contracting state; logging it again returns false.
            Assert.That(states.OnEventsLogged(new[] { "Zalrevel.Event.Delivery of the baby" }), Is.True);
            Assert.That(states.IsBabyDelivered, Is.True);
            Assert.That(states.IsHeadDeliveredAndContracting, Is.False);
            Assert.That(states.OnEventsLogged(new[] { "Zalrevel.Event.Delivery of the baby" }), Is.False);
        }

        [Test]
        public void BirthingStates_LogEventsSetPlacentaAndInstrument_ForcedDeliveryDeliversTheHead()
        {
            var states = new BirthingStates();
            // Events logged in one batch each set their own flag; an unrelated name is ignored and
            // the remove event clears the instrument flag.
            states.OnEventsLogged(new[] { "Zalrevel.Event.Apply assisted delivery instrument", "Zalrevel.Event.Deliver placenta" });
            Assert.That(states.IsInstrumentApplied && states.IsPlacentaDelivered, Is.True);
            states.OnEventsLogged(new[] { "Zalrevel.Event.Remove assisted delivery instrument", "Something else" });
            Assert.That(states.IsInstrumentApplied, Is.False);

            // A forced delivery sets the head delivered and pushed directly, with no contraction
            // phases.
            states.OverrideHeadDeliveredDueToForcedDelivery();
            Assert.That(states.HasBeenForcePushed && states.IsHeadDelivered && states.IsHeadDeliveredAndPushed, Is.True);

            var changed = new List<string>();
            states.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // The repeated identical update raises nothing more, so only the three changes for
            // homing, retracting and end position arrive.
            states.UpdateModuleStates(true, true);
            states.UpdateModuleStates(true, true);
            states.UpdateModuleEndPosition(true);
            Assert.That(changed, Is.EqualTo(new[] { "IsModuleHoming", "IsModuleRetracting", "IsModuleInEndPosition" }));
        }

        [Test]
        public void ClampFlag_IsOnlyRaisedForOccipitalPositions()
        {
            // Both parameters live in this list; the flag is set to false before Initialize so
            // that earlier tests leave no trace.
            const string list = "ObstetricsTests";
            var maker = ParameterMaker.sGet();
            var position = (ParameterDocValue<string>)maker.createServerMirrorParameter(list, "ClampTests fetal position", ParameterType.ValueType);
            var shown = (ParameterDocValue<bool>)maker.createServerMirrorParameter(list, "showClampToastOnSetup", ParameterType.ValueType);
            shown.paramValue = false;
            // Initialize binds the service to showClampToastOnSetup in the list, and
            // AttachFetalPosition gives it the position to check.
            var clamp = new ClampFlagService();
            clamp.Initialize(maker, list);
            clamp.AttachFetalPosition(position);
            var raised = new List<bool>();
            clamp.Changed += raised.Add;

            // With a Normal position, Set(true) leaves the flag down.
            position.paramValue = FetalPositionEnumToString(FetalPositionEnum.Normal);
            clamp.Set(true);
            Assert.That(shown.paramValue, Is.False);

            // With an OP position the flag goes up; moving back to Normal takes it down again.
            position.paramValue = FetalPositionEnumToString(FetalPositionEnum.OP);
            clamp.Set(true);
            Assert.That(shown.paramValue && clamp.Value, Is.True);
            position.paramValue = FetalPositionEnumToString(FetalPositionEnum.Normal);
            Assert.That(clamp.Value, Is.False);

            // A change from the server reaches the listeners once.
            shown.paramValue = false;
            // The listener saw true when the flag went up at OP and false when the position
            // returned to Normal, and nothing for the later server reset.
            Assert.That(raised, Is.EqualTo(new[] { true, false }));
        }

        [Test]
        public void ClampFlag_ServerChangeAfterDisposeIsIgnored()
        {
            var maker = ParameterMaker.sGet();
            var shown = (ParameterDocValue<bool>)maker.createServerMirrorParameter("ObstetricsTests", "showClampToastOnSetup", ParameterType.ValueType);
            shown.paramValue = false;
            var clamp = new ClampFlagService();
            clamp.Initialize(maker, "ObstetricsTests");
            // After Dispose the test only checks that a server change to the flag throws nothing.
            clamp.Dispose();

            Assert.That(() => shown.paramValue = true, Throws.Nothing);
        }

        [Test]
        public void Timeline_SimMomGetsItsOwnShortLayout()
        {
            // The config comes from a fresh ConfigStore; the states object is only passed through
            // to both timelines.
            var config = new Lleap.Common.Configs.ConfigStore().Build<FensaRel.Obstetrics.BirthingAnimation.IBirthingAnimationConfig>();
            var states = new BirthingStates();

            var simMom = TimeLineFactory.CreateTimeLine(false, config, states, Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SimMom);
            var other = TimeLineFactory.CreateTimeLine(false, config, states, Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.Victoria);

            // SimMom's first entry uses its own pre-crowning target, and its timeline has fewer
            // entries than Victoria's.
            Assert.That(simMom[0].ContractionTarget, Is.EqualTo(TimeLineFactory.CONTRACTIONS_OA_OP_PRE_CROWNING_SIMMOM));
            Assert.That(other[0].ContractionTarget, Is.EqualTo(TimeLineFactory.CONTRACTIONS_OA_OP_PRE_CROWNING));
            Assert.That(other.Count, Is.GreaterThan(simMom.Count));
        }
    }
}
