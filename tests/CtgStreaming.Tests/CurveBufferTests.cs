/*
 * Tests of CurveBuffer, which holds one curve's samples at a fixed 250 step from a start time,
 * interpolates between them, and reads double.MaxValue wherever it has no sample. The tests cover
 * short gaps filled with data, overlapping data that is skipped, long gaps that read as no data,
 * dropping early samples and clearing.
 */
using NUnit.Framework;

namespace CtgStreaming.Tests
{
    public class CurveBufferTests
    {
        [Test]
        public void StoresAndInterpolatesSamples()
        {
            var buffer = new CurveBuffer(0, 250);
            buffer.AddData(1000, new double[] { 120, 130, 140 });

            Assert.That(buffer.GetSample(1000), Is.EqualTo(120));
            // 1100 is 100/250 = 0.4 of the way from 120 to 130, giving 120 + 0.4 × 10 = 124.
            Assert.That(buffer.GetSample(1100), Is.EqualTo(124));
            // The end time is exclusive, so only 1000 and 1250 are read.
            Assert.That(buffer.GetSamplesArray(1000, 1500, 250), Is.EqualTo(new double[] { 120, 130 }));
        }

        [Test]
        public void NoDataOutsideTheSamples()
        {
            var buffer = new CurveBuffer(0, 250);
            buffer.AddData(1000, new double[] { 120, 130 });

            Assert.That(buffer.GetSample(999), Is.EqualTo(double.MaxValue));
            // The last sample is at 1250, so 1300 has no following sample to interpolate towards.
            Assert.That(buffer.GetSample(1300), Is.EqualTo(double.MaxValue));
            Assert.That(buffer.GetSample(1500), Is.EqualTo(double.MaxValue));
        }

        [Test]
        public void ShortGapIsFilledAndOverlapSkipped()
        {
            // Data from time 0 keeps its origin when more data follows.
            var buffer = new CurveBuffer(0, 250);
            buffer.AddData(0, new double[] { 1, 2 });
            buffer.AddData(1000, new double[] { 5, 6 });
            buffer.AddData(1250, new double[] { 9, 7 });

            // Times 0 and 250 hold 1 and 2; the slots at 500 and 750 are filled with 5, the value
            // that follows them; 1000 and 1250 hold 5 and 6. The later 9 at 1250 overlaps the
            // existing 6 and is skipped, and 7 lands at 1500.
            Assert.That(buffer.Samples, Is.EqualTo(new double[] { 1, 2, 5, 5, 5, 6, 7 }));
        }

        [Test]
        public void LongGapReadsAsNoData()
        {
            var buffer = new CurveBuffer(0, 250);
            buffer.AddData(250, new double[] { 1 });
            buffer.AddData(250 + 100 * 250, new double[] { 2 });

            // Fifty steps into a 100-step gap lies inside the gap, which reads as no data.
            Assert.That(buffer.GetSample(250 + 50 * 250), Is.EqualTo(double.MaxValue));
        }

        [Test]
        public void DataAfterALongGapIsKept()
        {
            var buffer = new CurveBuffer(0, 250);
            buffer.AddData(0, new double[] { 1 });
            buffer.AddData(100 * 250, new double[] { 2, 3 });

            // The sample at 0 and the new data at index 100 give indices 0 to 101, which is 102
            // entries.
            Assert.That(buffer.Samples.Count, Is.EqualTo(102));
            Assert.That(buffer.GetSample(100 * 250), Is.EqualTo(2));
        }

        [Test]
        public void DropDataBeforeCountsFromTheBufferStart()
        {
            var buffer = new CurveBuffer(1000, 250);
            buffer.AddData(1000, new double[] { 1, 2, 3, 4, 5, 6, 7, 8 });

            buffer.DropDataBefore(1500);

            // The two samples at 1000 and 1250 are dropped, leaving six, with 3 as the first at
            // 1500.
            Assert.That(buffer.Samples.Count, Is.EqualTo(6));
            Assert.That(buffer.GetSample(1500), Is.EqualTo(3));
            Assert.That(buffer.GetSample(1250), Is.EqualTo(double.MaxValue));
        }

        [Test]
        public void ClearedBufferTakesANewOrigin()
        {
            var buffer = new CurveBuffer(0, 250);
            buffer.AddData(5000, new double[] { 1 });
            buffer.ClearData();
            buffer.AddData(250, new double[] { 2 });

            // After ClearData the buffer accepts data earlier than the 5000 it held before.
            Assert.That(buffer.GetSample(250), Is.EqualTo(2));
        }
    }
}
