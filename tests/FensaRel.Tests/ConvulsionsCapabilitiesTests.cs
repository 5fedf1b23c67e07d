/*
 * Passes a manikin name to the convulsions view model's UpdateGUIFromCapabilities and checks the
 * controls it shows, the torso motion choices 0, 50 and 100, and a seizure intensity maximum of
 * 100.
 */
using System.Linq;
using FensaRel.CirculationAndFluidsStandardMode;
using NUnit.Framework;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace FensaRel.Tests
{
    /// <summary>The convulsions panel takes what the manikin supports from the capabilities, through the convulsion service.</summary>
    public class ConvulsionsCapabilitiesTests
    {
        [Test]
        public void ConvulsionsPanel_ShowsTheControlsTheCapabilitiesGiveTheManikin()
        {
            var viewModel = new ConvulsionsControlViewModel();
            // The capabilities are applied directly, with no SetupParameters call.
            viewModel.UpdateGUIFromCapabilities(ManikinNameEnum.SimMan3G);

            Assert.That(viewModel.IsConvulsionVisible && viewModel.IsMuscleToneVisible && viewModel.IsSeizureIntensityVisible, Is.True);
            Assert.That(viewModel.TorsoMotionChoices.Select(c => c.Value), Is.EqualTo(new[] { 0, 50, 100 }));
            Assert.That(viewModel.IsLimpHeadVisible && viewModel.IsHeadSeizureVisible && viewModel.IsEyeSeizureVisible, Is.True);
            Assert.That(viewModel.SeizureIntensityMaxValue, Is.EqualTo(100));
        }
    }
}
