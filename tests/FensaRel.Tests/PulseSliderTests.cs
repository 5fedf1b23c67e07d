/*
 * Sets up the circulation manager and panel for SimMan3G, moves the torso slider through positions
 * 0 to 4, and after each move reads the central pulse value the panel wrote to the CL helper
 * parameter.
 */
using System.Linq;
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace FensaRel.Tests
{
    /// <summary>The circulation panel's torso slider sends the pulse of its position, as the manikin's choices list it.</summary>
    public class PulseSliderTests
    {
        [Test]
        public void TorsoSlider_SendsPoundingToAbsentFromTheTopAndNoneAtTheFifthPosition()
        {
            Circulation_FluidsManager.Instance.SetupParameters();
            var panel = new Circulation_FluidsViewModel();
            panel.SetupParameters();
            panel.UpdateGUIFromCapabilities(ManikinNameEnum.SimMan3G);
            var central = (ParameterDocValue<string>)ParameterMaker.sGet().createServerMirrorParameter("CL", "Zalrevel.Response.Pulses.Central", ParameterType.CLIENT_HELPER);

            // Select is lazy, so each position is set and read only when the assert enumerates
            // sent, and in order.
            var sent = new[] { 0, 1, 2, 3, 4 }.Select(position => { panel.TorsoSliderValue = position; return central.paramValue; });

            Assert.That(sent, Is.EqualTo(new[] { "Pounding", "Normal", "Weak", "Absent", "None" }));
        }
    }
}
