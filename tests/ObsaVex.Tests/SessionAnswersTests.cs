using System.IO;
using System.Threading;
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;

namespace ObsaVex.Tests
{
    [TestFixture]
    public class SessionAnswersTests
    {
        /// <summary>
        /// Starting a scenario pauses the running session first, so the new session's clock waits at 0 until
        /// session control's Start (012's StartOrResume triggers "Start Simulation"), then counts up.
        /// </summary>
        [Test]
        public void StartedScenarioWaitsPausedUntilStartThenItsClockRuns()
        {
            NetClientManager.sGet().ServerConnectionOk = true;
            SessionManager session = TestSetup.Connected();
            string scenario = Path.Combine(Server.NewFolder(), "Clock.scx");
            File.WriteAllText(scenario, "scenario");
            var start = (ParameterDocEvent)Server.Param<bool>("Start Simulation");
            start.TriggerEvent(null, null);
            try
            {
                Assert.That(session.startScenario(scenario, false), Is.EqualTo(SessionManager.ScenarioStartResult.Started));
                Thread.Sleep(1500);
                Assert.That(session.getSimulationTime(), Is.EqualTo(0));

                start.TriggerEvent(null, null);
                Thread.Sleep(2500);
                Assert.That(session.getSimulationTime(), Is.GreaterThanOrEqualTo(1));
            }
            finally
            {
                ((ParameterDocEvent)Server.Param<bool>("Pause Simulation")).TriggerEvent(null, null);
            }
        }
    }
}
