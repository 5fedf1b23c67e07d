/*
 * Checks how CtgPreviewData turns serialized CTG patterns into sampled FHR and UA curves over a
 * given length. Each test builds a pattern from fixed-length phases, calls Generate with the
 * pattern XML and the total milliseconds, and reads single samples through At.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using Zalrevel.ScenarioFileLib;

namespace CtgStreaming.Tests
{
    public class CtgPreviewDataTests
    {
        static CtgPhase Phase(int seconds, params string[] idValues)
        {
            // Equal minimum and maximum fix the phase length; the arguments come as id, value
            // pairs.
            var phase = new CtgPhase { MinDuration = seconds, MaxDuration = seconds };
            for (int i = 0; i < idValues.Length; i += 2)
                phase.ParamCol.Add(new CtgParam { Id = idValues[i], PrimitiveValue = idValues[i + 1] });
            return phase;
        }

        static string Pattern(params CtgPhase[] phases)
        {
            var pattern = new CtgPatternType { Id = "Test" };
            pattern.PhaseCol.AddRange(phases);
            return pattern.ToXml();
        }

        static double At(CtgPreviewData data, string curve, int ms)
        {
            // Requests the one-millisecond span that starts at ms and takes its first sample.
            return data.GetBuffer(curve).GetSamplesArray(ms, ms + 1, 1)[0];
        }

        [Test]
        public void WithoutPatternsTheCurvesStayAtTheBaselines()
        {
            var data = new CtgPreviewData();
            data.SetValue("FhrBaseline", "150");
            data.SetValue("UaBaseline", "12.5");

            data.Generate(new List<string>(), 60000);

            Assert.That(At(data, "FHR", 30000), Is.EqualTo(150));
            Assert.That(At(data, "UA", 59750), Is.EqualTo(12.5));
            // A time equal to the generated length lies past the end and reads as double.MaxValue;
            // there is no SpO2 buffer.
            Assert.That(At(data, "UA", 60000), Is.EqualTo(double.MaxValue));
            Assert.That(data.GetBuffer("SpO2"), Is.Null);
        }

        [Test]
        public void PhasesAreSteppedInTurnAndRepeat()
        {
            var data = new CtgPreviewData();
            string pattern = Pattern(Phase(10, "FhrBaseline", "120"), Phase(10, "FhrBaseline", "160"));

            data.Generate(new List<string> { pattern }, 40000);

            Assert.That(At(data, "FHR", 5000), Is.EqualTo(120));
            Assert.That(At(data, "FHR", 15000), Is.EqualTo(160));
            Assert.That(At(data, "FHR", 25000), Is.EqualTo(120));
        }

        [Test]
        public void ContractionsRiseOverTheUaBaseline()
        {
            var data = new CtgPreviewData();
            string pattern = Pattern(Phase(0, "UaInterval", "60", "UaDuration", "30", "UaHeight", "50"));

            data.Generate(new List<string> { pattern }, 120000);

            // The UA baseline is 15, as the 45 s reading shows, so a 50-high, 30 s contraction
            // every 60 s peaks at 65 at 15 s and again at 75 s.
            Assert.That(At(data, "UA", 15000), Is.EqualTo(65).Within(1e-9));
            Assert.That(At(data, "UA", 75000), Is.EqualTo(65).Within(1e-9));
            Assert.That(At(data, "UA", 45000), Is.EqualTo(15));
        }

        [Test]
        public void LateDecelerationFollowsTheContraction()
        {
            var data = new CtgPreviewData();
            string pattern = Pattern(Phase(0, "UaInterval", "120", "UaDuration", "40", "UaHeight", "50", "FhrLateDecel", "1"));

            data.Generate(new List<string> { pattern }, 120000);

            // FHR sits at 140 during the 40 s contraction and is at 110 at 50 s, after the
            // contraction has ended.
            Assert.That(At(data, "FHR", 20000), Is.EqualTo(140));
            Assert.That(At(data, "FHR", 50000), Is.EqualTo(110).Within(1e-9));
        }

        [Test]
        public void AValueThatIsNoNumberIsRefused()
        {
            Assert.Throws<FormatException>(() => new CtgPreviewData().SetValue("FhrBaseline", "fast"));
        }
    }
}
