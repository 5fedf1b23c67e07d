/*
 * Checks SimulationEventsHandler, which builds event-hub events from the session manager, the
 * manikin status and the CPR result XML. The event-hub client records each event it receives in
 * SentEvents. Setup provides the handler singleton if needed and puts an application session in
 * place by reflection. It also clears the recorded events and sets the manikin type and simulator
 * name the events should carry. Each test then reads the newest recorded event of the data type it
 * checks.
 */
using System.Linq;
using FensaRel.Manikin_PC_Status;
using InstructorApplication.Dialogs;
using InstructorApplication.Misc;
using Lleap.EventHub.Handler.Exceptions;
using Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler;
using NUnit.Framework;
using Zalrevel.EventHub.Manager.Services.ZalrevelEventHubClientService;
using Zalrevel.Events.Models;
using Zalrevel.Events.Models.Base;
using ManikinNameEnum = Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum;

namespace InstructorApplication.Tests
{
    /// <summary>
    /// Telemetry to the event hub (SimulationEventsHandler): the connected manikin and the training session's start
    /// and end reach the event-hub client, the end carrying the session and the CPR guidelines, score and statistics.
    /// </summary>
    public class TelemetryTests
    {
        LleapSimulationEventHubHandlerService hub;

        [OneTimeSetUp]
        public void ConnectedToTheSimulator() => ObsaVex.SessionManager.get().ConnectionObtained(NetClientLib.NetClientManager.sGet());

        [SetUp]
        public void ApplicationSessionStartedWithAManikinFound()
        {
            try { hub = LleapSimulationEventHubHandlerService.Instance(); }
            catch (ObjectNotProvidedException) { hub = LleapSimulationEventHubHandlerService.Instance(typeof(ReallyExitDialog).Assembly); }
            // The application-session start reads WPF's screen size (not on Mono): the session is put in place as it leaves it.
            typeof(Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService).GetProperty("ApplicationSession").SetValue(hub, new Zalrevel.Events.Models.ApplicationSessionStart());
            ZalrevelEventHubClient.SentEvents.Clear();
            ObsaVex.SessionManager.get().ManikinType = ManikinNameEnum.SIMMAN_ALS;
            Manikin_PC_StatusManager.Instance.manikinStatus_ViewModel.SimulatorName = "Lab manikin";
        }

        /// <summary>
        /// Returns the data of the newest recorded event carrying type T. Last throws if no event
        /// of that type was sent.
        /// </summary>
        static T LastSent<T>() where T : class => ZalrevelEventHubClient.SentEvents.OfType<Event<T>>().Last().Data;

        [Test]
        public void ConnectedStartAndEndReachTheEventHub()
        {
            var handler = new SimulationEventsHandler();
            handler.SendTrainingSessionConnectedEventAsync().Wait();
            Assert.That(LastSent<ManikinConnected>().Manikin.Name, Is.EqualTo("Lab manikin"));
            // The manikin type in the event is the IoT simulator name derived from the session
            // manager's manikin type.
            Assert.That(LastSent<ManikinConnected>().Manikin.Type, Is.EqualTo(SimulationEventsHandler.GetIoTSimulatorName(ManikinNameEnum.SIMMAN_ALS)));

            handler.SendTrainingSessionStartEventAsync(SimulationEventsHandler.TrainingSessionTypeEnum.Scenario, "Sepsis", "cloud-1",
                ObsaVex.MasterManager.DebriefSystemTypeEnum.None, Zalrevel.Events.Models.Enums.CprProtocol.Other).Wait();
            // The first string is the session's event-list XML and the second the CPR guidelines
            // XML. Depth values are divided by 100, so 5500 becomes 55 and 5000 becomes 50. The
            // pause 2.5 becomes 2500 ms.
            handler.SendTrainingSessionEndEventAsync(
                "<EventList><Evt Type='OBJECTIVE_DATA'><P Type='TID_EVENTPARAM_TOTALSCORE' Value='87'/></Evt>" +
                "<Evt Type='OBJECTIVE_REPORT'><P Type='TID_EVENTPARAM_AVERAGEDEPTH' Value='5500'/><P Type='TID_EVENTPARAM_AVERAGEPAUSE' Value='2.5'/></Evt></EventList>",
                "<CPRGuidelines><CompressionDepthMin Value='5000'/><UsingHandPosForScore Value='1'/></CPRGuidelines>").Wait();

            TrainingSessionEnd end = LastSent<TrainingSessionEnd>();
            Assert.That(end.Manikin.Name, Is.EqualTo("Lab manikin"));
            Assert.That(end.TrainingSession.Name, Is.EqualTo("Sepsis"));
            Assert.That(end.TrainingSession.Debriefer, Is.Null);
            Assert.That(end.TrainingSession.DurationMs, Is.Not.Null);
            Assert.That(end.CprScoringGuidelines.Compressions.MinDepthMm, Is.EqualTo(50));
            // A UsingHandPosForScore value of 1 turns into IsHandpositionActive true.
            Assert.That(end.CprSettings.IsHandpositionActive, Is.True);
            Assert.That(end.CprScore.TotalScorePercentage, Is.EqualTo(87));
            Assert.That(end.CprTrainingStatistics.Compressions.AverageDepthMm, Is.EqualTo(55));
            Assert.That(end.CprTrainingStatistics.Compressions.AveragePauseTimeMs, Is.EqualTo(2500));
        }

        [Test]
        public void CprStatisticsKeepTheirDecimalsUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator, yet the pause 2.5 must still give
            // 2500. The parsing therefore cannot follow the thread culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                new SimulationEventsHandler().SendTrainingSessionEndEventAsync(
                    "<EventList><Evt Type='OBJECTIVE_REPORT'><P Type='TID_EVENTPARAM_AVERAGEPAUSE' Value='2.5'/></Evt></EventList>", "").Wait();
            }
            finally
            {
                // Restoring the culture in finally keeps later tests on this thread unaffected,
                // even if the send throws.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.That(LastSent<TrainingSessionEnd>().CprTrainingStatistics.Compressions.AveragePauseTimeMs, Is.EqualTo(2500));
        }

        [Test]
        public void AnEndWithoutCprDataSendsNoCprParts()
        {
            // A null event list and empty guidelines leave all four CPR parts of the end event
            // null rather than empty objects.
            new SimulationEventsHandler().SendTrainingSessionEndEventAsync(null, "").Wait();

            TrainingSessionEnd end = LastSent<TrainingSessionEnd>();
            Assert.That(new object[] { end.CprScoringGuidelines, end.CprSettings, end.CprScore, end.CprTrainingStatistics }, Is.All.Null);
        }
    }
}
