using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace FensaRel.Tests
{
    /// <summary>The circulation pane's pulse sliders (issue 23): a slider position reaches the simulator as that site's pulse.</summary>
    public class CirculationPulseSliderTests
    {
        [Test]
        public void UmbilicalSlider_SendsThePulseOfItsPosition()
        {
            var panel = new Circulation_FluidsViewModel();
            panel.SetupParameters();
            panel.UpdateGUIFromCapabilities(ManikinNameEnum.SimMan3G);

            // What the umbilical slider's Value binding writes: position 0 is the strongest pulse.
            panel.UmbilicalSliderValue = 0;

            Assert.That(((ParameterDocValue<string>)ParameterMaker.sGet().createServerMirrorParameter("CL", "Zalrevel.Response.Pulses.Umbilical", ParameterType.CLIENT_HELPER)).paramValue, Is.EqualTo("Pounding"));
        }
    }
}
