/*
 * Sets server parameters through Server and checks how the client managers react: master clock and
 * hand-over, debrief system type, unit conversions, profile upload, licence rules, Sim store ids,
 * intubation events and manikin type codes. Each SetUp marks the connection as working and calls
 * TestSetup.Connected, which wires the managers to the client link only on its first call. The
 * managers and published values therefore persist from test to test, and each test first sets the
 * values it reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetClientLib;
using NetDataLib;
using NUnit.Framework;
using Simbox.Client;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace ObsaVex.Tests
{
    [TestFixture]
    public class ServicesTests
    {
        [SetUp]
        public void Connect()
        {
            // Reset before every test because SessionTests.StartScenarioFailsWithoutServer leaves
            // it false.
            NetClientManager.sGet().ServerConnectionOk = true;
            TestSetup.Connected();
        }

        [Test]
        public void MasterClockFollowsThePublishedMasterTime()
        {
            MasterManager master = MasterManager.get();
            long unixNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Publishes a master time one hour ahead, and the range allows two seconds either way.
            // For example, with unixNow 1000 the published 4600 must give a difference from 3598
            // to 3602.
            Server.Set("SAPS_masterLocalTime", (int)(unixNow + 3600));
            Assert.That(master.getMastersNow() - unixNow, Is.InRange(3598, 3602));

            Server.Set("SAPS_masterTimeFormat", "h:mm:ss tt");
            // The patterns expect a two-digit hour and a trailing designator. With true as the
            // first argument the seconds are dropped.
            Assert.That(master.getMastersNowAsString(false, false), Does.Match(@"^\d\d:\d\d:\d\d \S+$"));
            Assert.That(master.getMastersNowAsString(true, false), Does.Match(@"^\d\d:\d\d \S+$"));
        }

        [Test]
        public void BecomingMasterPublishesThisClientsTime()
        {
            // Zeroing the time first means the non-zero check below proves that naming this
            // client's own id as master made it publish its time and a format.
            Server.Set("SAPS_masterLocalTime", 0);
            Server.Set("SAPS_masterId", MasterManager.getOwnMasterId());
            Assert.That(Server.Get<int>("SAPS_masterLocalTime"), Is.Not.EqualTo(0));
            Assert.That(Server.Get<string>("SAPS_masterTimeFormat"), Is.Not.Empty);

            // Giving up the master role is expected to clear the published id to an empty string.
            MasterManager.get().removeMeAsMasterManager();
            Assert.That(Server.Get<string>("SAPS_masterId"), Is.Empty);
        }

        /// <summary>
        /// Known names map to their value. Any other non-empty name gives None but still counts as
        /// in use, and only the empty string means no debrief system.
        /// </summary>
        [TestCase("SimCapture", MasterManager.DebriefSystemTypeEnum.SimCapture, true)]
        [TestCase("SessionViewer", MasterManager.DebriefSystemTypeEnum.SessionViewer, true)]
        [TestCase("Other", MasterManager.DebriefSystemTypeEnum.None, true)]
        [TestCase("", MasterManager.DebriefSystemTypeEnum.None, false)]
        public void DebriefSystem(string type, MasterManager.DebriefSystemTypeEnum expected, bool inUse)
        {
            Server.Set("TypeOfDebriefSystem", type);
            Assert.That(MasterManager.get().GetDebriefSystem(), Is.EqualTo(expected));
            Assert.That(MasterManager.get().IsUsingDebriefSystem(), Is.EqualTo(inUse));
        }

        [Test]
        public void UnitConversionsFollowTheServersSettings()
        {
            ProfileManager profiles = ProfileManager.get();
            // Results are compared exactly, so they must come back rounded: with these codes 37.0
            // gives 98.6 and 40 gives 5.3.
            Server.Set("temperatureUnit", 1);
            Server.Set("icpUnit", 2);
            Server.Set("capnometerUnit", 3);
            Server.Set("weightUnit", 1);
            Assert.That(profiles.ConvertTemperature(37.0), Is.EqualTo(98.6));
            Assert.That(profiles.GetTemperatureUnitName(), Is.EqualTo("°F"));
            Assert.That(profiles.ConvertICP(10), Is.EqualTo(14));
            Assert.That(profiles.ConvertCO2(40), Is.EqualTo(5.3));
            Assert.That(profiles.GetCO2UnitName(), Is.EqualTo("kPa"));
            Assert.That(profiles.ConvertWeight(70), Is.EqualTo(154.3));

            // Changing the codes changes the result for the same input: 36.96 now comes back as
            // 37.0, and 40 as 5.6.
            Server.Set("temperatureUnit", 0);
            Server.Set("capnometerUnit", 1);
            Assert.That(profiles.ConvertTemperature(36.96), Is.EqualTo(37.0));
            Assert.That(profiles.ConvertCO2(40), Is.EqualTo(5.6));
        }

        [Test]
        public void SelectingAProfileUploadsItAndPublishesItsName()
        {
            string dir = FolderManager.Get().GetLocalProfileDirectory();
            string profile = Path.Combine(dir, "Select test" + FolderManager.profilesExt);
            File.WriteAllText(profile, "profile");
            try
            {
                ProfileManager.get().SelectProfileOnServer("Select test");
                // The server name adds the extension, so this check holds only while profilesExt
                // is ".ricfg".
                Assert.That(ProfileManager.get().GetProfileNameOnServer(), Is.EqualTo("Select test.ricfg"));
                Assert.That(NetClientManager.sGet().HasServerFile(Path.Combine("CurrentSession", "Select test.ricfg")), Is.True);
            }
            finally
            {
                // The local file is removed even when an assertion fails. The test does not delete
                // the uploaded copy.
                File.Delete(profile);
            }
        }

        [Test]
        public void NothingIsLicensedWhenNothingIsActivated()
        {
            var licenses = new LicenseManager(false);
            Assert.That(licenses.LicenseType, Is.EqualTo(LicenseType.None));
            // Every feature except PatientMonitorConnectToLinkBox must be off; that one is
            // expected on even with no licence.
            foreach (FeatureEnum feature in Enum.GetValues(typeof(FeatureEnum)))
            {
                if (feature != FeatureEnum.PatientMonitorConnectToLinkBox)
                    Assert.That(licenses.HasFeature(feature), Is.False, feature.ToString());
            }
            Assert.That(licenses.HasFeature(FeatureEnum.PatientMonitorConnectToLinkBox), Is.True);
            Assert.That(licenses.GetLicenseInformation(), Is.EqualTo("No licenses found."));
            Assert.That(LicenseManager.HasLicenseForScenario("case.scx", null), Is.False);
        }

        /// <summary>
        /// Accepts only the id equal to Valid, which lets each test choose which id counts as
        /// licensed.
        /// </summary>
        private class Checker : ILicenseChecker
        {
            public string Valid;
            public bool IsLicenseValid(string fileOrId) { return fileOrId == Valid; }
        }

        [Test]
        public void PatientLicenceRules()
        {
            var checker = new Checker { Valid = "p-cloud" };
            // An empty pack name is licensed even with a null checker. A named pack is licensed
            // only when the checker accepts the id. An id registered with SimboxManager under true
            // is licensed with no checker at all.
            Assert.That(LicenseManager.HasLicenseForPatient("", "p-any", null), Is.True);
            Assert.That(LicenseManager.HasLicenseForPatient("Pack A", "p-any", checker), Is.False);
            Assert.That(LicenseManager.HasLicenseForPatient("Pack A", "p-cloud", checker), Is.True);

            SimboxManager.RegisterPatientCase(new PatientCaseInfo { id = "p-store", guid = "g-1" }, true);
            Assert.That(LicenseManager.HasLicenseForPatient("Pack A", "p-store", null), Is.True);
        }

        [Test]
        public void SimStorePatientIdsResolveToTheirGuid()
        {
            // An id registered under false still resolves to its guid. The test expects the
            // unregistered "p-unknown" to give null, while "3f2c" comes back unchanged.
            SimboxManager.RegisterPatientCase(new PatientCaseInfo { id = "p-guid", guid = "g-2" }, false);
            Server.Set("CurrentSimStoreScenarioId", "p-guid");
            Assert.That(SessionManager.get().CurrentSimStoreGuid, Is.EqualTo("g-2"));
            Server.Set("CurrentSimStoreScenarioId", "p-unknown");
            Assert.That(SessionManager.get().CurrentSimStoreGuid, Is.Null);
            Server.Set("CurrentSimStoreScenarioId", "3f2c");
            Assert.That(SessionManager.get().CurrentSimStoreGuid, Is.EqualTo("3f2c"));
        }

        [Test]
        public void IntubationFollowsTheDeviceParameters()
        {
            var seen = new List<Intubation>();
            IntubationManager intubation = IntubationManager.get();
            // All four device parameters are cleared before SetupParameters, which the expected
            // list shows reports Extubated once. Turning Combitube on and off then adds Combitube
            // and Extubated.
            intubation.intubationEventHandler = (s, e) => seen.Add(e.IntubationType);
            Server.Set("Intubate/main", false);
            Server.Set("Combitube/main", false);
            Server.Set("Laryngeal mask airway/main", false);
            Server.Set("LMA-Fastrach(TM)/main", false);
            intubation.SetupParameters();

            Server.Set("Combitube/main", true);
            Assert.That(intubation.getActiveTube(), Is.EqualTo(Intubation.Combitube));
            Server.Set("Combitube/main", false);
            Assert.That(seen, Is.EqualTo(new[] { Intubation.Extubated, Intubation.Combitube, Intubation.Extubated }));

            intubation.registerTube(Intubation.LMA);
            // registerTube publishes the tube's enum value as the override id.
            Assert.That(Server.Get<int>("SAPS_OverrideIntubationId"), Is.EqualTo((int)Intubation.LMA));
            // Cleared so that later intubation events stop adding to this test's list.
            intubation.intubationEventHandler = null;
        }

        [Test]
        public void TubeAndDeviceTexts()
        {
            Assert.That(IntubationManager.getTubeText(Intubation.Combitube), Is.EqualTo("TubeCombitubeLabel"));
            // Extubated has no tube text of its own and falls back to "Unknown intubation".
            Assert.That(IntubationManager.getTubeText(Intubation.Extubated), Is.EqualTo("Unknown intubation"));
            Assert.That(OtherDeviceManager.getDeviceText(Zalrevel.Events.Models.OtherDevice.DeviceSuction), Is.EqualTo("OtherDeviceSuction"));
        }

        [Test]
        public void ManikinTypeCodesAndNames()
        {
            Assert.That(ManikinTypeManager.GetManikinTypeFromSimPadInt((int)Zalrevel.ManikinCapabilitiesLib.PureXml.Manikin.SimPadManikinType.SIM_MOM), Is.EqualTo(ManikinNameEnum.SimMom));
            // An unknown SimPad code gives UNKNOWN, and the int code round trip must return the
            // same type. A null argument gives the SimMan3G command line.
            Assert.That(ManikinTypeManager.GetManikinTypeFromSimPadInt(999), Is.EqualTo(ManikinNameEnum.UNKNOWN));
            int code = ManikinTypeManager.GetManikinIntFromType(ManikinNameEnum.SimNewB);
            Assert.That(ManikinTypeManager.GetManikinTypeFromInt(code), Is.EqualTo(ManikinNameEnum.SimNewB));
            Assert.That(ManikinTypeManager.GetVirtualManikinTypeCommandLine(null), Is.EqualTo("VirtualManikin: manikinmode:SimMan3G"));
            Assert.That(ManikinTypeManager.GetManikinDisplayName(ManikinNameEnum.SimMom), Is.EqualTo("ManikinNameEnum_SimMom"));
        }

        [Test]
        public void ServerManikinTypeReachesTheSession()
        {
            // Writing the server code is enough for SessionManager to report SimNewB3G, which
            // allows no simplified ventilation reporting and is not pregnant.
            Server.Set("ManikinTypeAsInt", ManikinTypeManager.GetManikinIntFromType(ManikinNameEnum.SimNewB3G));
            Assert.That(SessionManager.get().ManikinType, Is.EqualTo(ManikinNameEnum.SimNewB3G));
            Assert.That(SessionManager.get().allowSimplifiedVentilationReporting(), Is.False);
            Assert.That(SessionManager.get().ManikinIsPregnant, Is.False);

            // Setting the property writes the code back to the server, and SimMom turns both
            // derived answers to true.
            SessionManager.get().ManikinType = ManikinNameEnum.SimMom;
            Assert.That(Server.Get<int>("ManikinTypeAsInt"), Is.EqualTo(ManikinTypeManager.GetManikinIntFromType(ManikinNameEnum.SimMom)));
            Assert.That(SessionManager.get().allowSimplifiedVentilationReporting(), Is.True);
            Assert.That(SessionManager.get().ManikinIsPregnant, Is.True);
        }
    }
}
