/*
 * Drives the shared SessionManager through server parameters and its own calls. It covers session
 * state mirroring, scenario and patient starts, restarts and theme switches, the on-the-fly flag,
 * session licence numbers, config readiness, reporter roles, shared context groups, shutdown
 * requests and debrief status. TestSetup.Connected returns SessionManager.get() each time, so
 * state carries across tests. Tests therefore reset the server values they depend on and compare
 * simulation ids with a value read in the same test.
 */
using System.Collections.Generic;
using System.IO;
using NetClientLib;
using NUnit.Framework;

namespace ObsaVex.Tests
{
    [TestFixture]
    public class SessionTests
    {
        private SessionManager session;

        [SetUp]
        public void Connect()
        {
            NetClientManager.sGet().ServerConnectionOk = true;
            session = TestSetup.Connected();
        }

        /// <summary>
        /// Each scenario gets a fresh folder, so equal names from different tests never share a
        /// file.
        /// </summary>
        private string NewScenario(string name)
        {
            string file = Path.Combine(Server.NewFolder(), name);
            File.WriteAllText(file, "scenario");
            return file;
        }

        [Test]
        public void ConnectionMirrorsTheServersSessionState()
        {
            // Starts from no debriefing and no master, so that naming another host below is a
            // change the handler sees.
            Server.Set("Go to Debriefing", false);
            Server.Set("SAPS_masterId", "");
            var states = new List<bool>();
            // The event is static, hence the removal in finally; otherwise the handler would keep
            // collecting in later tests.
            SessionManager.SessionStateHandler handler = ongoing => states.Add(ongoing);
            SessionManager.SessionStateUpdated += handler;
            try
            {
                // Another host as master means a session is ongoing but this client is not master.
                Server.Set("SAPS_masterId", "other-host 1");
                Assert.That(session.ongoingSessionExist(), Is.True);
                Assert.That(session.isMasterClient(), Is.False);

                Server.Set("Go to Debriefing", true);
                Assert.That(session.ongoingSessionExist(), Is.False);
                // One report is expected per change: true when the master appeared, false when
                // debriefing began.
                Assert.That(states, Is.EqualTo(new[] { true, false }));
            }
            finally
            {
                SessionManager.SessionStateUpdated -= handler;
            }
        }

        [Test]
        public void StartScenarioUploadsItAndMakesThisClientMaster()
        {
            string scenario = NewScenario("Start.scx");
            // The licence is set before the start, which is expected to publish it as slc 1; that
            // number reads back as BasicIA.
            session.SetSessionLicense(LicenseType.BasicIA);
            int before = NetClientManager.sGet().getSimulationID();

            // A start uploads the file under CurrentSession, makes this client master and raises
            // the simulation id by one.
            Assert.That(session.startScenario(scenario, true), Is.EqualTo(SessionManager.ScenarioStartResult.Started));

            Assert.That(NetClientManager.sGet().HasServerFile(Path.Combine("CurrentSession", "Start.scx")), Is.True);
            Assert.That(session.isMasterClient(), Is.True);
            Assert.That(session.getLastStartedSimulationID(), Is.EqualTo(before + 1));
            Assert.That(Server.Get<int>("slc"), Is.EqualTo(1));
            Assert.That(session.SessionLicense, Is.EqualTo(LicenseType.BasicIA));
            // With true as the second start argument, 101 is expected as SAPS_IsOnTheFly and
            // IsOnTheFly reads true.
            Assert.That(Server.Get<int>("SAPS_IsOnTheFly"), Is.EqualTo(101));
            Assert.That(session.IsOnTheFly, Is.True);
            // The machine name is expected at index 1 of the last reported instructor device.
            Assert.That(NetClientManager.sGet().LastReportedInstructorDevice[1], Is.EqualTo(System.Environment.MachineName));
        }

        [Test]
        public void StartScenarioFailsWithoutServer()
        {
            string scenario = NewScenario("Down.scx");
            // SetUp restores the flag for the next test.
            NetClientManager.sGet().ServerConnectionOk = false;
            Assert.That(session.startScenario(scenario, false), Is.EqualTo(SessionManager.ScenarioStartResult.FailedToStart));
        }

        [Test]
        public void RestartAndReloadReturnToTheStartedScenario()
        {
            string scenario = NewScenario("Orig.scx");
            string theme = NewScenario("Theme.thx");
            session.startScenario(scenario, false);
            // A theme switch changes the current file path but not the scenario that restarts
            // return to.
            Assert.That(session.switchTheme(theme), Is.EqualTo(SessionManager.ScenarioStartResult.Started));
            Assert.That(session.GetCurrentSessionFilePath(), Is.EqualTo(theme));

            int started = session.getLastStartedSimulationID();
            // Each restart or reload counts as a new start, so the id goes up by one per call.
            session.restartScenario();
            Assert.That(session.GetCurrentSessionFilePath(), Is.EqualTo(scenario));
            Assert.That(session.getLastStartedSimulationID(), Is.EqualTo(started + 1));

            session.reloadScenario();
            Assert.That(session.getLastStartedSimulationID(), Is.EqualTo(started + 2));
            Assert.That(session.ScenarioFilePath, Is.EqualTo(scenario));
        }

        [Test]
        public void StartAndRestartPatient()
        {
            // The patient id must be known to the server first. A patient session has no file path
            // and takes the translator's specific locale as its language.
            NetClientManager.sGet().AddServerPatient("p-case-1");
            int before = NetClientManager.sGet().getSimulationID();

            Assert.That(session.startPatient("p-case-1", "none.xml", ""), Is.True);
            Assert.That(session.GetCurrentPatientID(), Is.EqualTo("p-case-1"));
            Assert.That(session.GetCurrentSessionFilePath(), Is.Empty);
            Assert.That(session.GetSessionLanguageOnServer(), Is.EqualTo(SapsCommonResources.Translator.SpecificLocale));
            Assert.That(session.getLastStartedSimulationID(), Is.EqualTo(before + 1));

            session.restartPatient();
            Assert.That(session.getLastStartedSimulationID(), Is.EqualTo(before + 2));
        }

        [Test]
        public void OnTheFlyOverrideHoldsUntilTheServerChanges()
        {
            Server.Set("SAPS_IsOnTheFly", 0);
            // The local value wins over the published 0. Once the server publishes new values, the
            // published one decides, and 2 reads as false.
            session.IsOnTheFly = true;
            Assert.That(session.IsOnTheFly, Is.True);
            Server.Set("SAPS_IsOnTheFly", 1);
            Server.Set("SAPS_IsOnTheFly", 2);
            Assert.That(session.IsOnTheFly, Is.False);
        }

        [Test]
        public void SessionLicenseReadsUndefinedNumbersAsTheyAre()
        {
            // slc numbers are cast straight to LicenseType: 2 is FullIA, and 7, which names no
            // member, stays 7.
            Server.Set("slc", 2);
            Assert.That(session.SessionLicense, Is.EqualTo(LicenseType.FullIA));
            Server.Set("slc", 7);
            Assert.That((int)session.SessionLicense, Is.EqualTo(7));
        }

        [Test]
        public void ClientConfigReadyIsReportedUnderBothNames()
        {
            // Starting from false lets SetConfigReady make a change that raises both events, one
            // with true and one with ConfigCompleted.
            Server.Set("ClientConfigReady", false);
            bool? ready = null;
            SessionManager.ConfigPerformedStatus? status = null;
            SessionManager.BoolEventHandler onReady = value => ready = value;
            SessionManager.ConfigPerformedStatusHandler onStatus = value => status = value;
            session.ClientConfigReadyUpdated += onReady;
            session.ClientConfigPerformedUpdated += onStatus;
            try
            {
                session.SetConfigReady();
                Assert.That(ready, Is.True);
                Assert.That(status, Is.EqualTo(SessionManager.ConfigPerformedStatus.ConfigCompleted));
                Assert.That(session.IsConfigReady(), Is.True);
            }
            finally
            {
                session.ClientConfigReadyUpdated -= onReady;
                session.ClientConfigPerformedUpdated -= onStatus;
            }
        }

        [Test]
        public void ReporterRoles()
        {
            var updates = new List<List<uint>>();
            session.ClearReporterRolesUsed();
            session.ReporterRolesUpdated = roles => updates.Add(roles);
            session.IsWaitingForReporterRoles = true;
            session.SetReporterRolesUsed(new List<uint> { 5 }, true);

            // Two reports are expected after the handler is attached: null first, then the list
            // {5}.
            Assert.That(updates, Is.EqualTo(new[] { null, new List<uint> { 5 } }));
            // The true passed with the roles grants instructor rights. A role list is shown when
            // it is empty or shares a role with those used: {2, 5} shares 5, while {2} shares
            // none.
            Assert.That(session.AnyReporterRoleHasInstructorRights, Is.True);
            Assert.That(session.ShowForReporterRole(new List<uint> { 2, 5 }), Is.True);
            Assert.That(session.ShowForReporterRole(new List<uint> { 2 }), Is.False);
            Assert.That(session.ShowForReporterRole(new List<uint>()), Is.True);

            // After clearing, {2} is still hidden and no role counts as used.
            session.ClearReporterRolesUsed();
            Assert.That(session.ShowForReporterRole(new List<uint> { 2 }), Is.False);
            Assert.That(session.AnyReporterRoleUsed, Is.False);
            session.ReporterRolesUpdated = null;
        }

        [Test]
        public void SharedContextGroupsMergeAndReachOtherClients()
        {
            // Seeds the published JSON with a and b, then merges in b with an empty value and a
            // new c.
            Server.Set("SAPS_iotSharedContextGroups", "{\"a\":\"1\",\"b\":\"2\"}");
            Dictionary<string, string> seen = null;
            System.Action<Dictionary<string, string>> handler = map => seen = map;
            session.IoTSharedContextGroupsChanged += handler;
            try
            {
                var merged = session.UpdateSharedContextGroups(new Dictionary<string, string> { { "b", "" }, { "c", "3" } });

                Assert.That(merged["a"], Is.EqualTo("1"));
                // An empty value comes back as Guid.Empty's text rather than being removed.
                Assert.That(merged["b"], Is.EqualTo(System.Guid.Empty.ToString()));
                Assert.That(merged["c"], Is.EqualTo("3"));
                // Handlers receive the merged map, and the server copy is updated too.
                Assert.That(seen, Is.EqualTo(merged));
                Assert.That(Server.Get<string>("SAPS_iotSharedContextGroups"), Does.Contain("\"c\":\"3\""));
            }
            finally
            {
                session.IoTSharedContextGroupsChanged -= handler;
            }
        }

        [Test]
        public void ShutdownRequestNamesThisHostAndItsTargets()
        {
            // The request carries this host, so this client's own listener leaves it alone.
            session.RequestShutdown(new List<string> { "simulator3g" });
            // Each target goes into a Shutdown element after the Host element.
            Assert.That(Server.Get<string>("SAPS_ShutdownRequest"), Is.EqualTo("<Req><Host>" + System.Environment.MachineName + "</Host><Shutdown>simulator3g</Shutdown></Req>"));
            // The 3G check follows only the latest request: "simulator3g" gives true, and a later
            // request for "pm" alone gives false.
            Assert.That(session.Has3GShutdownBeenRequested(), Is.True);
            session.RequestShutdown(new List<string> { "pm" });
            Assert.That(session.Has3GShutdownBeenRequested(), Is.False);
        }

        [Test]
        public void DebriefStatusFromTheServer()
        {
            // Valid XML sets a status, and text that does not parse leaves the earlier one in
            // place. An empty string clears it to null.
            session.updateDebriefStatusFromString("<SimViewStatus />");
            Assert.That(session.LastDebriefingStatus, Is.Not.Null);
            session.updateDebriefStatusFromString("not xml");
            Assert.That(session.LastDebriefingStatus, Is.Not.Null);
            session.updateDebriefStatusFromString("");
            Assert.That(session.LastDebriefingStatus, Is.Null);
        }
    }
}
