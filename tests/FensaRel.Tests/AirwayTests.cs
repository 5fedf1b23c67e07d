/*
 * Tests the airway status manager by setting mirrored server parameters, fetched by name through
 * Mirror, and checking what the manager's events report or what its converters return. All tests
 * share one manager, set up once after the two direction enums are declared, and share the
 * parameters' values. Each test therefore unhooks its handlers in a finally block and resets the
 * values it raised, so that no later test starts from a running lung or a set preset. One test
 * builds a second manager through a non-public constructor to check what setup reports at start.
 * The converter test swaps the static ranges and restores them.
 */
using System.Collections.Generic;
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The airway parameter model: server parameters in, airway events out; presets; converters.</summary>
    public class AirwayTests
    {
        /// <summary>
        /// The shared manager; its state and the parameter values carry over from one test to the
        /// next.
        /// </summary>
        private static AirwayStatusManager manager;

        /// <summary>
        /// Returns the mirrored server parameter of the given name; callers cast it to the value
        /// type that parameter holds, so a wrong cast throws InvalidCastException.
        /// </summary>
        private static ParameterDoc Mirror(string name)
        {
            return ParameterMaker.sGet().createServerMirrorParameter("CL", name, ParameterType.MIRRORED);
        }

        /// <summary>
        /// Runs once for the fixture, so the enum declarations are in place before the shared
        /// manager sets up its parameters.
        /// </summary>
        [OneTimeSetUp]
        public void SetUpManager()
        {
            // The server's enum parameters name their values; the direction parameters are such enums.
            NetClientManager.DeclareEnumParameter("bagMaskVentilationDirection", "none", "inhaling", "exhaling");
            NetClientManager.DeclareEnumParameter("breathingDirection", "none", "inhaling", "exhaling");
            manager = AirwayStatusManager.Instance;
            manager.SetupParameters();
        }

        [Test]
        public void AirwayIssue_ServerChangeRaisesTheFullSnapshot()
        {
            // Only the last event is kept; the finally block removes the handler even if a setter
            // throws, so later tests do not feed it.
            AirwayIssueEventArgs last = null;
            AirwayStatusManager.AirwayIssueChangeHandler handler = (s, a) => last = a;
            manager.AirwayIssueChange += handler;
            try
            {
                ((ParameterDocValue<int>)Mirror("Zalrevel.Response.Airway.TongueEdema_Percent")).paramValue = 60;
                ((ParameterDocValue<bool>)Mirror("Zalrevel.Response.Airway.Trismus")).paramValue = true;
            }
            finally
            {
                manager.AirwayIssueChange -= handler;
            }

            // The last event carries both changes, and fbao was never set here and reads false:
            // each event holds the whole snapshot, not only the field that changed.
            Assert.That(last.trismus, Is.True);
            Assert.That(last.tongueEdema, Is.EqualTo(60));
            Assert.That(last.fbao, Is.False);
        }

        [Test]
        public void ResistanceCompliance_ServerChangeRaisesLeftRightAndCompliance()
        {
            ResistanceComplianceEventArgs last = null;
            AirwayStatusManager.ResistanceComplianceChangeHandler handler = (s, a) => last = a;
            manager.ResistanceComplianceChange += handler;
            try
            {
                ((ParameterDocValue<int>)Mirror("Zalrevel.Response.Airway.LungCompliance_Percent")).paramValue = 40;
                ((ParameterDocValue<int>)Mirror("Zalrevel.Response.Airway.LungResistanceRight_Percent")).paramValue = 70;
            }
            finally
            {
                manager.ResistanceComplianceChange -= handler;
            }

            // Likewise, the left resistance was never set in this test and reads 0 beside the two
            // changed values.
            Assert.That(last.compliance, Is.EqualTo(40));
            Assert.That(last.resistanceRight, Is.EqualTo(70));
            Assert.That(last.resistanceLeft, Is.EqualTo(0));
        }

        [Test]
        public void BreathStep_VentilatedVolumeGivesTheStepOfItsDirection()
        {
            var steps = new List<int>();
            AirwayStatusManager.BreathAnimationStepChangeHandler handler = (s, step) => steps.Add(step);
            // Direction and volume are separate parameters; the direction is set before each
            // volume so the step is taken on that direction's scale.
            var direction = (ParameterVariableEnum)Mirror("bagMaskVentilationDirection");
            var left = (ParameterVariableInteger)Mirror("VlungLeft");
            manager.BreathAnimationStepChange += handler;
            try
            {
                direction.paramValue = 1; // inhaling
                left.paramValue = 100;    // 100 / 36.3 = 2 steps above the offset 5, plus one: 8
                direction.paramValue = 2; // exhaling
                left.paramValue = 400;    // a full breath: the exhale scale's minimum 35
            }
            finally
            {
                manager.BreathAnimationStepChange -= handler;
                // The volume goes back to 0 before the direction so the lung is left at rest for
                // later tests.
                left.paramValue = 0;
                direction.paramValue = 0;
            }

            // The test checks only that 8 occurs and that the final step is 35, so it does not fix
            // how many step events each change raises.
            Assert.That(steps, Does.Contain(8));
            Assert.That(steps[steps.Count - 1], Is.EqualTo(35));
        }

        [Test]
        public void BagMaskVentilation_ReportedWhenAVolumeCrossesTheThresholdUnlessTheExternalLungRuns()
        {
            var reports = new List<bool>();
            AirwayStatusManager.BagMaskVentilationRunningChangeHandler handler = (s, running) => reports.Add(running);
            var left = (ParameterVariableInteger)Mirror("VlungLeft");
            var externalLung = (ParameterDocValue<int>)Mirror("External lung mode");
            // The volume starts at 0 before the handler is hooked, so any report comes from a
            // crossing made inside the test.
            left.paramValue = 0;
            manager.BagMaskVentilationRunningChange += handler;
            try
            {
                // With external lung mode 1, a rise to 100 and a fall back to 0 give no report at
                // all.
                externalLung.paramValue = 1;
                left.paramValue = 100;
                left.paramValue = 0;
                Assert.That(reports, Is.Empty);

                externalLung.paramValue = 0;
                // With the mode back at 0, a rise to 37 gives exactly one report, true.
                left.paramValue = 37;
                Assert.That(reports, Is.EqualTo(new[] { true }));
            }
            finally
            {
                manager.BagMaskVentilationRunningChange -= handler;
                left.paramValue = 0;
            }
        }

        [Test]
        public void Setup_ReportsLungsAlreadyAboveTheThreshold()
        {
            var left = (ParameterVariableInteger)Mirror("VlungLeft");
            left.paramValue = 100;
            // A manager set up for the first time, as at program start.
            var fresh = (AirwayStatusManager)System.Activator.CreateInstance(typeof(AirwayStatusManager), true);
            var reports = new List<bool>();
            fresh.BagMaskVentilationRunningChange += (s, running) => reports.Add(running);
            try
            {
                fresh.SetupParameters();
                // Setup alone reports running once when a lung is already above the threshold.
                Assert.That(reports, Is.EqualTo(new[] { true }));
            }
            finally
            {
                left.paramValue = 0;
            }
        }

        [Test]
        public void BreathStepConverter_UsesTheFractionalVolumePerStep()
        {
            var direction = (ParameterVariableEnum)Mirror("bagMaskVentilationDirection");
            direction.paramValue = 1;
            try
            {
                // 24.2 ml per step: 48 ml is one whole step (not two, as 363/15 = 24 would give), plus one.
                Assert.That(manager.breathAnimationStepConverter(48, 0, true), Is.EqualTo(2));
                // Zero volume gives 0 rather than the added step, and 1000 ml stops at 15, the
                // last step of the scale.
                Assert.That(manager.breathAnimationStepConverter(0, 0, true), Is.EqualTo(0));
                Assert.That(manager.breathAnimationStepConverter(1000, 0, true), Is.EqualTo(15));
            }
            finally
            {
                direction.paramValue = 0;
            }
        }

        [Test]
        public void RespRate_StampsEachBandOnlyWhenEnteringIt()
        {
            var rate = (ParameterVariableDouble)Mirror("respRate");
            // 50 enters the high band, so its stamp is no earlier than the last low stamp.
            rate.paramValue = 50;
            System.DateTime enteredHigh = manager.LastHighRespRateTime;
            Assert.That(enteredHigh, Is.GreaterThanOrEqualTo(manager.LastLowRespRateTime));

            // The pause makes a second high stamp measurably later than enteredHigh, had one been
            // taken.
            System.Threading.Thread.Sleep(20);
            rate.paramValue = 60;
            Assert.That(manager.LastHighRespRateTime, Is.EqualTo(enteredHigh), "still high: the entry time stays");
            // 12 enters the low band, so the low stamp moves past the high entry time.
            rate.paramValue = 12;
            Assert.That(manager.LastLowRespRateTime, Is.GreaterThan(enteredHigh));
        }

        [Test]
        public void Presets_TriggerGoesToTheServerAndComesBackAsItsEvent()
        {
            int cantIntubate = 0, cantVentilate = 0;
            AirwayStatusManager.presetChangedEventHandler presetHandler = null;
            var presets = new List<AirwayStatusManager.AirwayPresetEnum>();
            presetHandler = (s, p) => presets.Add(p);
            System.EventHandler intubate = (s, a) => cantIntubate++;
            System.EventHandler ventilate = (s, a) => cantVentilate++;
            manager.CantIntubateDocFired += intubate;
            manager.CantVentilateDocFired += ventilate;
            manager.presetChangedEvent += presetHandler;
            try
            {
                // triggerCantIntubate sends the preset; writing presetSelectionDoc plays the
                // server's answer, which gives one CantIntubateDocFired and one
                // presetChangedEvent, and no cannot-ventilate event.
                manager.triggerCantIntubate();
                manager.presetSelectionDoc.paramValue = (int)AirwayStatusManager.AirwayPresetEnum.CannotIntubate;
            }
            finally
            {
                manager.CantIntubateDocFired -= intubate;
                manager.CantVentilateDocFired -= ventilate;
                manager.presetChangedEvent -= presetHandler;
                // The preset is reset only after the handlers are removed, so the reset is not
                // counted.
                manager.presetSelectionDoc.paramValue = 0;
            }

            Assert.That(cantIntubate, Is.EqualTo(1));
            Assert.That(cantVentilate, Is.EqualTo(0));
            Assert.That(presets, Is.EqualTo(new[] { AirwayStatusManager.AirwayPresetEnum.CannotIntubate }));
        }

        [Test]
        public void Converters_ComplianceCountsFromTheRightResistanceFromTheLeft()
        {
            // The ranges are static and shared by every manager, so copies are kept here and put
            // back in the finally block.
            var compliance = new List<int>(AirwayStatusManager.complianceRange);
            var resistance = new List<int>(AirwayStatusManager.resistanceRange);
            AirwayStatusManager.complianceRange.Clear();
            AirwayStatusManager.complianceRange.AddRange(new[] { 20, 50, 100 });
            AirwayStatusManager.resistanceRange.Clear();
            AirwayStatusManager.resistanceRange.AddRange(new[] { 10, 20, 40 });
            try
            {
                // Compliance indexes {20, 50, 100} from the right: 40 gives 2, index 2 gives 50,
                // index 1 gives 100, the last entry, and index 4, past the range, gives 0.
                Assert.That(manager.complianceValueToIndexConverter(40), Is.EqualTo(2));
                Assert.That(manager.complianceIndexToValueConverter(2), Is.EqualTo(50));
                Assert.That(manager.complianceIndexToValueConverter(1), Is.EqualTo(100));
                Assert.That(manager.complianceIndexToValueConverter(4), Is.EqualTo(0));
                // Resistance indexes {10, 20, 40} from the left: 15 gives 1, 35 gives 3, index 2
                // gives 20, and index 0 gives 0.
                Assert.That(manager.resistanceValueToIndexConverter(15), Is.EqualTo(1));
                Assert.That(manager.resistanceValueToIndexConverter(35), Is.EqualTo(3));
                Assert.That(manager.resistanceIndexToValueConverter(2), Is.EqualTo(20));
                Assert.That(manager.resistanceIndexToValueConverter(0), Is.EqualTo(0));
            }
            finally
            {
                AirwayStatusManager.complianceRange.Clear();
                AirwayStatusManager.complianceRange.AddRange(compliance);
                AirwayStatusManager.resistanceRange.Clear();
                AirwayStatusManager.resistanceRange.AddRange(resistance);
            }
        }

        [Test]
        public void ObstructionConverter_BandsByTheServerLimits()
        {
            ((ParameterVariableDouble)Mirror("airwayObstructionNoLimit")).paramValue = 10;
            ((ParameterVariableDouble)Mirror("airwayObstructionSevereLimit")).paramValue = 50;
            ((ParameterVariableDouble)Mirror("airwayObstructionMaximalLimit")).paramValue = 90;

            // With limits 10, 50 and 90, each limit falls in the band above it: 5 gives 1, 10
            // gives 2, 89.9 stays at 3, and 90 gives 4.
            Assert.That(manager.obstructionConverter(5), Is.EqualTo(1));
            Assert.That(manager.obstructionConverter(10), Is.EqualTo(2));
            Assert.That(manager.obstructionConverter(89.9), Is.EqualTo(3));
            Assert.That(manager.obstructionConverter(90), Is.EqualTo(4));
        }
    }
}
