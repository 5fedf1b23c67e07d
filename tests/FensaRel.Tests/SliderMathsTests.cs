/*
 * Checks the double extension methods that the slider scales use. They cover comparisons that
 * tolerate a tiny difference, snapping a value to a tick grid counted from a start value, and
 * rounding to a fixed number of decimals.
 */
using FensaRel.Controls;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The double comparisons and snapping the sliders' scales rest on.</summary>
    public class SliderMathsTests
    {
        [Test]
        public void Comparisons_TreatValuesWithinTheEpsilonAsEqual()
        {
            // A gap of 1e-9 counts as equal, so 0.999999999 passes GreaterThanOrEqualTo(1.0). A
            // gap of 0.01, as with 0.99, does not.
            Assert.That(1.000000001.EqualTo(1.0), Is.True);
            Assert.That(0.999999999.GreaterThanOrEqualTo(1.0), Is.True);
            Assert.That(1.000000001.LessThanOrEqualTo(1.0), Is.True);
            Assert.That(0.99.GreaterThanOrEqualTo(1.0), Is.False);
            Assert.That(1.01.LessThanOrEqualTo(1.0), Is.False);
        }

        [Test]
        public void RoundTo_SnapsToTheNearestTickCountedFromTheStart()
        {
            Assert.That(7.4.RoundTo(1, 2), Is.EqualTo(7));
            Assert.That(8.2.RoundTo(1, 2), Is.EqualTo(9));
            // RoundToEpsilon keeps eight decimals here, so 0.123456789 becomes 0.12345679.
            Assert.That(0.123456789.RoundToEpsilon(), Is.EqualTo(0.12345679));
        }
    }
}
