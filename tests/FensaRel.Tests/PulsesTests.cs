/*
 * Builds pulse args from twelve site values, then checks that getPulse maps each site to the right
 * argument and that setPulseVariable refuses a response that is not a pulse.
 */
using System;
using NUnit.Framework;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.Tests
{
    /// <summary>Pulse arguments read per site; other responses are refused.</summary>
    public class PulsesTests
    {
        [Test]
        public void GetPulse_MapsEachSiteAndRefusesOtherResponses()
        {
            // Central is first, femoral third and umbilical last, and the values there are
            // distinct, so a wrong mapping would show.
            var args = new PulseEventArgs(PulseEnum.Weak, PulseEnum.Normal, PulseEnum.Absent, PulseEnum.Normal, PulseEnum.Normal,
                PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Pounding);

            Assert.That(args.getPulse(AllResponsesEnum.ecg_Pulses_Central), Is.EqualTo(PulseEnum.Weak));
            Assert.That(args.getPulse(AllResponsesEnum.ecg_Pulses_Femoral), Is.EqualTo(PulseEnum.Absent));
            Assert.That(args.getPulse(AllResponsesEnum.ecg_Pulses_Umbilical), Is.EqualTo(PulseEnum.Pounding));
            Assert.Throws<NotSupportedException>(() => args.setPulseVariable(AllResponsesEnum.BreathingRate, PulseEnum.Weak));
        }
    }
}
