/*
 * Checks the event-hub handler singleton: how it is created and looked up, and how each send
 * method checks its input. It also checks whether each send needs an application session and how
 * the wrapped event reaches the event-hub client, which records it in SentEvents. The base and
 * simulation handlers share one instance held in a private static field. Setup clears that field
 * by reflection, so each test starts from a fresh handler and an empty record. Most sends need an
 * application session, but starting one reads WPF screen data that Mono lacks. Tests therefore set
 * that property directly to a new session object.
 */
using System;
using System.Linq;
using System.Reflection;
using Lleap.EventHub.Handler.Exceptions;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler;
using NUnit.Framework;
using Zalrevel.EventHub.Manager.Services.ZalrevelEventHubClientService;
using Zalrevel.Events.Models;
using Zalrevel.Events.Models.Base;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;
using Zalrevel.Events.Models.Models.Common;
using Zalrevel.Events.Models.Modules;

namespace Lleap.EventHub.Handler.Tests
{
    [TestFixture]
    public class EventHubHandlerTests
    {
        private LleapSimulationEventHubHandlerService _service;

        /// <summary>A fresh singleton, as App.OnStartup creates it, with nothing sent yet.</summary>
        [SetUp]
        public void SetUp()
        {
            // Clearing the base class's _instance lets Instance(assembly) run again. Without it,
            // every test after the first would get ObjectAlreadyProvidedException.
            typeof(LleapEventHubHandlerService).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            _service = LleapSimulationEventHubHandlerService.Instance(Assembly.GetExecutingAssembly());
            ZalrevelEventHubClient.SentEvents.Clear();
        }

        /// <summary>
        /// The session start gathers the screen size from WPF's SystemParameters, which Mono lacks;
        /// the other jobs are tested with a session put in place as the start leaves it.
        /// </summary>
        private void PutSessionInPlace() =>
            typeof(LleapEventHubHandlerService).GetProperty("ApplicationSession").SetValue(_service, new ApplicationSessionStart());

        /// <summary>
        /// Returns the newest recorded envelope whose data is T, so assertions can check both the
        /// envelope fields and its Data.
        /// </summary>
        private static Event<T> LastSent<T>() where T : class => ZalrevelEventHubClient.SentEvents.OfType<Event<T>>().Last();

        [Test]
        public void Instance_BaseCallsReachTheSimulationSingleton_AndTheAssemblyIsGivenOnce()
        {
            // Instance() on the base class and on the simulation class returns the same object.
            // Giving an assembly a second time throws. Once the field is cleared, asking without
            // an assembly throws ObjectNotProvidedException.
            Assert.That(LleapEventHubHandlerService.Instance(), Is.SameAs(_service));
            Assert.That(LleapSimulationEventHubHandlerService.Instance(), Is.SameAs(_service));
            Assert.Throws<ObjectAlreadyProvidedException>(() => LleapEventHubHandlerService.Instance(Assembly.GetExecutingAssembly()));

            typeof(LleapEventHubHandlerService).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.Throws<ObjectNotProvidedException>(() => LleapSimulationEventHubHandlerService.Instance());
        }

        [Test]
        public void SessionStart_SendsApplicationDeviceAndSecurityData()
        {
            // SystemParameters is looked up by name, so the test compiles everywhere and is
            // ignored where WPF is absent.
            if (Type.GetType("System.Windows.SystemParameters, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Assert.Ignore("WPF's SystemParameters (screen size of the session start) is missing under Mono");

            _service.SendApplicationSessionStartEventAsync().Wait();

            var sent = LastSent<ApplicationSessionStart>();
            // The sent data is the handler's own ApplicationSession object. The envelope carries
            // the executing assembly's name and the handler's session id.
            Assert.That(sent.Data, Is.SameAs(_service.ApplicationSession));
            Assert.That(sent.Data.Device.Type, Is.EqualTo(DeviceType.Pc));
            Assert.That(sent.ApplicationName, Is.EqualTo(Assembly.GetExecutingAssembly().GetName().Name));
            Assert.That(sent.ApplicationSessionId, Is.EqualTo(_service.ApplicationSessionId));
        }

        [Test]
        public void SessionEnd_SendsTheCause_ClearsTheSession_AndAllowsOneStartBetweenEnds()
        {
            PutSessionInPlace();
            // With a session already in place, a second start throws
            // ObjectAlreadyProvidedException.
            Assert.ThrowsAsync<ObjectAlreadyProvidedException>(() => _service.SendApplicationSessionStartEventAsync());

            // App.OnExit's call form.
            LleapSimulationEventHubHandlerService.Instance().SendApplicationSessionEndEventAsync().Wait(3000);

            // Without a cause, the end reports a normal ending and clears ApplicationSession. A
            // second end, here with a crash cause, then throws ObjectNotProvidedException.
            Assert.That(LastSent<ApplicationSessionEnd>().Data.AppEndCause, Is.EqualTo(AppEndCause.Normally));
            Assert.That(_service.ApplicationSession, Is.Null);
            Assert.ThrowsAsync<ObjectNotProvidedException>(() => _service.SendApplicationSessionEndEventAsync(AppEndCause.Crash));
        }

        [Test]
        public void UserInteraction_IsSent_AndItsRequiredPartsAreChecked()
        {
            var ui = new UserInteraction { PageContext = "AskAboutSavingEditedHealthyPatient", TransitionData = new UserInteractionTransitionData() };
            ui.TransitionData.InteractionType = InteractionType.SelectButton;
            ui.TransitionData.Value = "SaveTheme";
            // Without a session, the interaction is refused before anything is sent.
            Assert.ThrowsAsync<ObjectNotProvidedException>(() => _service.SendUserInteractionEventAsync(ui));

            PutSessionInPlace();
            // Instance(null) returns the existing handler without throwing, unlike Instance with
            // an assembly.
            LleapEventHubHandlerService.Instance(null).SendUserInteractionEventAsync(ui).Wait();
            Assert.That(LastSent<UserInteraction>().Data, Is.SameAs(ui));

            Assert.ThrowsAsync<ArgumentNullException>(() => _service.SendUserInteractionEventAsync("", "okButton", new UserInteractionTransitionData()));
            Assert.ThrowsAsync<ArgumentNullException>(() => _service.SendUserInteractionEventAsync("Page", "okButton", null));
            // The two refused calls, with an empty page name and with null transition data, add
            // nothing. Only the earlier interaction stays recorded.
            Assert.That(ZalrevelEventHubClient.SentEvents, Has.Count.EqualTo(1));
        }

        /// <summary>
        /// Carries the property names the click send reads from its sender, so no WPF control is
        /// needed. Tag is set but left out of the sent value.
        /// </summary>
        public class FakeButton
        {
            public string Name { get; set; }
            public object Tag { get; set; }
            public object Content { get; set; }
            public string Text { get; set; }
        }

        [Test]
        public void ClickInteraction_ReadsNameAndStringContentAndText_AndNeverThrows()
        {
            var button = new FakeButton { Name = "okButton", Tag = 5, Content = "OK", Text = "Confirm" };
            // Without a session the click is dropped, and unlike the other sends it does not
            // throw.
            _service.SendClickUserInteractionEventAsync(button, GetType()).Wait();
            Assert.That(ZalrevelEventHubClient.SentEvents, Is.Empty, "without a session the click is dropped");

            PutSessionInPlace();
            _service.SendClickUserInteractionEventAsync(button, GetType()).Wait();

            var sent = LastSent<UserInteraction>().Data;
            // The page context is the name of the type passed in, and the element name is the
            // sender's type name.
            Assert.That(sent.PageContext, Is.EqualTo(nameof(EventHubHandlerTests)));
            Assert.That(sent.PageElementName, Is.EqualTo(nameof(FakeButton)));
            Assert.That(sent.TransitionData.InteractionType, Is.EqualTo(InteractionType.Clicked));
            // The value joins Name, string Content and Text as key:value pairs separated by
            // semicolons. Tag, which holds 5, does not appear.
            Assert.That(sent.TransitionData.Value, Is.EqualTo("Name:okButton;Content:OK;Text:Confirm"));
        }

        [Test]
        public void GenericLog_CarriesCallerInformationWithTheException_AndRefusesMissingCallerInformation()
        {
            PutSessionInPlace();
            var exception = new InvalidOperationException("boom");

            // App.OnStartup's call form: the caller attributes fill member, file and line.
            LleapEventHubHandlerService.Instance().SendGenericLogEventAsync(LogLevel.Error, exception.Message, exception, "extra").Wait(5000);

            var log = LastSent<GeneralLog>().Data;
            Assert.That(log.Message, Is.EqualTo("boom"));
            Assert.That(log.ExceptionData.Exception, Is.SameAs(exception));
            Assert.That(log.ExceptionData.ExceptionContext.CallerMemberName, Is.EqualTo(nameof(GenericLog_CarriesCallerInformationWithTheException_AndRefusesMissingCallerInformation)));
            Assert.That(log.ExceptionData.ExceptionContext.CallerLineNumber, Is.GreaterThan(0));
            Assert.That(log.ExceptionData.ExceptionContext.AdditionalObject, Is.EqualTo("extra"));

            // Without an exception the log is still sent, but ExceptionData is null, so the extra
            // object is not carried.
            _service.SendGenericLogEventAsync(LogLevel.Error, "no exception", null, "dropped").Wait();
            Assert.That(LastSent<GeneralLog>().Data.ExceptionData, Is.Null);

            // Passing null caller information explicitly, or passing an empty message, throws
            // ArgumentNullException.
            Assert.ThrowsAsync<ArgumentNullException>(() => _service.SendGenericLogEventAsync(LogLevel.Error, "m", callerMemberName: null, callerFilePath: null, callerLineNumber: 0));
            Assert.ThrowsAsync<ArgumentNullException>(() => _service.SendGenericLogEventAsync(LogLevel.Error, ""));
        }

        [Test]
        public void ModuleLifetime_IsSentInASession_AndNullIsRefusedFirst()
        {
            // A null module is refused with ArgumentNullException even though there is no session
            // yet, so the null check comes before the session check.
            Assert.ThrowsAsync<ArgumentNullException>(() => _service.SendModuleLifetimeEventAync<SystemDisk>(null));
            var disk = new SystemDisk { SerialNumber = "S1", PowerOnHours = 12 };
            Assert.ThrowsAsync<ObjectNotProvidedException>(() => _service.SendModuleLifetimeEventAync(disk));

            PutSessionInPlace();
            _service.SendModuleLifetimeEventAync(disk).Wait();

            var sent = LastSent<SystemDisk>();
            Assert.That(sent.Data, Is.SameAs(disk));
            // The envelope gets the handler's device id and a fixed application namespace.
            Assert.That(sent.DeviceUid, Is.EqualTo(_service.DeviceUid));
            Assert.That(sent.ApplicationNamespace, Is.EqualTo("LLEAP"));
        }

        [Test]
        public void RawSend_PassesTheCallersEnvelopesUnchanged_WithoutASession()
        {
            // SimulationEventsHandler's relay form.
            var relayed = _service.GenerateNewEvent("ri_app", "8.6.0", new SystemDisk { Uid = "disk" });
            // SendEventAsync needs no application session and sends the given envelope object
            // itself.
            _service.SendEventAsync(evt: relayed).Wait();

            Assert.That(ZalrevelEventHubClient.SentEvents.Single(), Is.SameAs(relayed));
            Assert.That(relayed.ApplicationName, Is.EqualTo("ri_app"));
            Assert.That(relayed.ApplicationVersion, Is.EqualTo("8.6.0"));
            Assert.That(relayed.ApplicationSessionId, Is.EqualTo(_service.ApplicationSessionId));
        }

        [Test]
        public void SimulationEvents_CarryTheCallersFields_AndTheConnectedManikinsContext()
        {
            var manikinConnected = new ManikinConnected { Context = new Context(), Manikin = new Manikin { Name = "SimMan", ConnectionType = "LAN" } };
            // Simulation events are refused without a session, just like the other sends.
            Assert.ThrowsAsync<ObjectNotProvidedException>(() => _service.SendManikinConnectedEventAsync(manikinConnected));
            PutSessionInPlace();

            _service.SendManikinConnectedEventAsync(manikinConnected).Wait();
            Assert.That(LastSent<ManikinConnected>().Data, Is.SameAs(manikinConnected));

            // SimulationEventsHandler writes the shared context into the handler's current context.
            _service.ManikinInfo?.Context.GetType().GetProperty(nameof(Context.TrainingSessionId)).SetValue(_service.ManikinInfo.Context, "run-1");

            var session = new TrainingSession { Type = "Scenario", Name = "Cardiac arrest", CprProtocol = CprProtocol.Other };
            // The start takes its context from the manikin info kept from the connected event. Its
            // training session id and manikin name therefore come from there.
            _service.SendTrainingSessionStartEventAsync(trainingSession: session).Wait();
            var start = LastSent<TrainingSessionStart>().Data;
            Assert.That(start.TrainingSession, Is.SameAs(session));
            Assert.That(start.Context.TrainingSessionId, Is.EqualTo("run-1"));
            Assert.That(start.Manikin.Name, Is.EqualTo("SimMan"));

            // DurationMs set after the start shows up in the end, so the end sends the session
            // object held since the start.
            session.DurationMs = 60000;
            var guidelines = new CprScoringGuidelines();
            var settings = new CprSettings { IsHandpositionActive = true };
            var score = new CprScore { TotalScorePercentage = 87 };
            var statistics = new CprTrainingStatistics();
            _service.SendTrainingSessionEndEventAsync(cprGuidelines: guidelines, cprSettings: settings, cprScoring: score, cprStatistics: statistics).Wait();
            var end = LastSent<TrainingSessionEnd>().Data;
            Assert.That(end.TrainingSession.DurationMs, Is.EqualTo(60000));
            // The four CPR parts are passed through as the same objects, in their places.
            Assert.That(new object[] { end.CprScoringGuidelines, end.CprSettings, end.CprScore, end.CprTrainingStatistics },
                Is.EqualTo(new object[] { guidelines, settings, score, statistics }));

            var metrics = new ManikinLifetimeMetrics { CompressionCounter = 1200, UptimeS = 3600 };
            _service.SendManikinLifetimeEventAsync(metrics).Wait();
            Assert.That(LastSent<ManikinLifetime>().Data.ManikinLifetimeMetrics, Is.SameAs(metrics));
            // The lifetime event also carries the current context, including the training session
            // id set earlier.
            Assert.That(LastSent<ManikinLifetime>().Data.Context.TrainingSessionId, Is.EqualTo("run-1"));
        }
    }
}
