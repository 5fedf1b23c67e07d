/*
 * Tests the CTG options pane, which sends an edited STV gain and a chosen step, read back through
 * CtgTests.Parameter, and the preset editor's rewriting of phase durations.
 */
using System.Linq;
using FensaRel.Ctg;
using NUnit.Framework;
using Zalrevel.ScenarioFileLib;

namespace FensaRel.Tests
{
    /// <summary>The jobs of the CTG options pane and the EFM preset editor.</summary>
    public class CtgEditorsTests
    {
        [Test]
        public void CtgOptions_AnEditedValueAndAPickedStepReachTheSimulator()
        {
            var library = new CtgLibraryViewModel();
            library.SetupParameters();

            library.BvParams.OfType<CtgDouble_VM>().Single(p => p.Id == "Zalrevel.Response.CTG.BV.STVGain").Value = 7;
            library.BvCurrentStep = 1;

            // The gain reaches the simulator after a delay, so the constraint polls every 50 ms
            // for up to 3 s.
            Assert.That(() => CtgTests.Parameter<double>("Zalrevel.Response.CTG.BV.STVGain").paramValue, Is.EqualTo(7).After(3000, 50));
            // The step is checked at once, with no wait.
            Assert.That(CtgTests.Parameter<int>("Zalrevel.Control.CTG.BV.Step").paramValue, Is.EqualTo(1));
        }

        [Test]
        public void PresetEditor_DurationTypeAndSequentialSetThePhaseDurations()
        {
            var pattern = new CtgPatternType { Id = "Mine" };
            pattern.PhaseCol.Add(new CtgPhase { MinDuration = 60, MaxDuration = 60 });
            var vm = new CtgPattern_VM(pattern, CtgPresetSource.Local);

            vm.SelectedPhase.DurationTypeCommand.Execute("Random");
            // Switching the 60/60 phase to "Random" sets its maximum to 70.
            Assert.That(vm.Obj.PhaseCol[0].MaxDuration, Is.EqualTo(70));

            vm.IsSequential = true;
            // Making the pattern sequential sets both durations to 30.
            Assert.That(new[] { vm.Obj.PhaseCol[0].MinDuration, vm.Obj.PhaseCol[0].MaxDuration }, Is.EqualTo(new[] { 30, 30 }));
        }
    }
}
