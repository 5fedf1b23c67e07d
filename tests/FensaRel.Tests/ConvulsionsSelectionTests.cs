using System.Collections.Generic;
using FensaRel.CirculationAndFluidsStandardMode;
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The convulsions pane: a torso motion chosen in its combo reaches the simulator and comes back to the pane.</summary>
    public class ConvulsionsSelectionTests
    {
        [Test]
        public void TorsoMotionChosen_ReachesTheSimulatorAndIsShown()
        {
            var viewModel = new ConvulsionsControlViewModel();
            viewModel.SetupParameters();
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // What the torso motion combo's SelectedValue binding writes.
            viewModel.SelectedTorsoMotion = 50;

            Assert.That(((ParameterDocValue<int>)ParameterMaker.sGet().createServerMirrorParameter("CL", "Zalrevel.Response.TorsoMotion_Percent", ParameterType.CLIENT_HELPER)).paramValue, Is.EqualTo(50));
            Assert.That(changed, Does.Contain(nameof(ConvulsionsControlViewModel.SelectedTorsoMotion)));
        }
    }
}
