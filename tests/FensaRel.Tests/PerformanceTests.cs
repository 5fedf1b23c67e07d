/*
 * Drives the performance manager singleton by writing the CL mirror parameters for average
 * compression and ventilation values, and captures the event args it raises. Setup selects
 * guideline setting 2 before SetupParameters so the manager uses that guideline's ranges, and all
 * tests share that state.
 */
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The CPR performance model: average compression and ventilation events against the guideline.</summary>
    public class PerformanceTests
    {
        private static PerformanceManager manager;

        /// <summary>
        /// Returns the document parameter; callers cast it to the value or event type that the name
        /// carries.
        /// </summary>
        private static ParameterDoc Mirror(string name)
        {
            return ParameterMaker.sGet().createServerMirrorParameter("CL", name, ParameterType.ep_doc);
        }

        [OneTimeSetUp]
        public void SetUpManager()
        {
            // Guideline setting 2 is a custom guideline; this profile names none of its values.
            ((ParameterDocValue<int>)Mirror("CPRfeedback")).paramValue = 2;
            manager = PerformanceManager.Instance;
            manager.SetupParameters();
        }

        [Test]
        public void CompressionAverage_RateAboveTheGuidelineTurnsTheSpeedometerFully()
        {
            CompressionsAverageEventArgs last = null;
            PerformanceManager.CompressionsAverageChangeHandler handler = (s, a) => last = a;
            // Removed in finally so the shared singleton keeps no handler once the test ends.
            manager.CompAvgChange += handler;
            try
            {
                // The custom guideline has no values, so the defaults 100-120/min and 50-60 mm apply.
                ((ParameterDocValue<int>)Mirror("Average compression depth")).paramValue = 55;
                ((ParameterDocValue<int>)Mirror("Average compression rate")).paramValue = 130;
            }
            finally
            {
                manager.CompAvgChange -= handler;
            }

            // A rate of 130 is above the 100-120 range, which gives a score of -100.
            Assert.That(last.rate, Is.EqualTo(130));
            Assert.That(last.distance, Is.EqualTo(55));
            Assert.That(new[] { last.minRate, last.maxRate, last.minDepth, last.maxDepth }, Is.EqualTo(new[] { 100, 120, 50, 60 }));
            Assert.That(last.score, Is.EqualTo(-100));
        }

        [Test]
        public void VentilationAverage_RateRangeDependsOnWhetherCompressionsRun()
        {
            VentilationsAverageEventArgs last = null;
            PerformanceManager.VentilationsAverageChangeHandler handler = (s, a) => last = a;
            var compressions = (ParameterDocEventBool)Mirror("EventCompression");
            var rate = (ParameterDocValue<int>)Mirror("Average ventilation rate");
            manager.VentAvgChange += handler;
            try
            {
                // With no compressions running, a rate of 10 gets a range of 8-12/min and a volume
                // range of 400-700.
                rate.paramValue = 10;
                Assert.That(new[] { last.minRate, last.maxRate, last.minVol, last.maxVol }, Is.EqualTo(new[] { 8, 12, 400, 700 }));

                // With compressions on, the minimum drops to 4; a different rate is written so the
                // event is raised again with the new range.
                compressions.paramValue = true;
                rate.paramValue = 11;
                Assert.That(new[] { last.minRate, last.maxRate }, Is.EqualTo(new[] { 4, 12 }));
            }
            finally
            {
                manager.VentAvgChange -= handler;
                // Compressions are set back to false so later tests start without them.
                compressions.paramValue = false;
            }
        }
    }
}
