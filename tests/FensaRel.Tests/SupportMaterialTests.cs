/*
 * These tests place a SupportMaterial.json in the folder of a scenario registered as downloaded
 * and check what the support material view model builds from it. SetUp gives each test a fresh
 * temporary content folder holding one scenario folder, and TearDown deletes it. Load writes the
 * JSON and calls LoadSimStoreSupportMaterial. The tests then read the formatted texts, the HTML
 * overview, the item links, the change notifications and the availability check.
 */
using System.Collections.Generic;
using System.IO;
using FensaRel.SimStore2020SupportMaterial;
using LLEAP.ScenarioCloud;
using LLEAP.ScenarioCloud.API_Dataformat;
using NUnit.Framework;

namespace FensaRel.Tests
{
    // The support material of a downloaded cloud scenario, read from its SupportMaterial.json.
    public class SupportMaterialTests
    {
        string content;
        string scenarioFile;

        [SetUp]
        public void Content()
        {
            // Each test gets a temporary content folder with a random name, so runs never see each
            // other's files.
            content = Path.Combine(Path.GetTempPath(), "sm-" + Path.GetRandomFileName());
            ScenarioCloudManager.Get()._ContentManager.ContentFolder = content;
            string id = Path.GetRandomFileName();
            // Registering a scenario under a random id makes content/id the folder of a downloaded
            // scenario. Only the folder is created; scenario.scx itself is never written.
            ScenarioCloudManager.Get().AddLocalScenario(new ScenarioSimplified { _id = id });
            Directory.CreateDirectory(Path.Combine(content, id));
            scenarioFile = Path.Combine(content, id, "scenario.scx");
        }

        [TearDown]
        public void Clean() => Directory.Delete(content, true);

        SimStore2020SupportMaterial_ViewModel Load(string json)
        {
            // The view model looks for the material file beside the scenario file, so the JSON is
            // written into that same folder.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(scenarioFile), "SupportMaterial.json"), json);
            var vm = new SimStore2020SupportMaterial_ViewModel(scenarioFile);
            vm.LoadSimStoreSupportMaterial();
            return vm;
        }

        [Test]
        public void ReadsTextsTimesAndPages()
        {
            // The JSON uses unquoted keys and single quotes, which the parser accepts. The English
            // name wins over the de-DE one here.
            var vm = Load(@"{scenario:{name:{en:'Sepsis','de-DE':'Sepsis DE'}, simulationTime:{min:20,max:10}, debriefingTime:{min:10,max:25},
                summary:{en:[{style:'normal',children:[{text:'Fever & shock'}]}]},
                patientOverview:{name:'Anna', heartRate:110, spO2:'91', temperature:{temperature:39.5,unit:'C'}}}}");
            Assert.AreEqual("Sepsis", vm.ScenarioName);
            // With min 20 above max 10, only the minimum is shown; min 10 with max 25 becomes the
            // range 10-25. The expected texts keep the format key in front of the value.
            Assert.AreEqual("MinutesValue_Format 20", vm.SimulationTime);
            Assert.AreEqual("MinutesValue_Format 10-25", vm.DebriefingTime);
            // The ampersand comes out HTML-escaped, and a section with no data, such as learning
            // objectives, is left out of the page.
            StringAssert.Contains("<h2>SimStoreHeader_Summary</h2><p>Fever &amp; shock</p></body>", vm.OverviewData);
            StringAssert.DoesNotContain("SimStoreHeader_LearningObjectives", vm.OverviewData);
            Assert.AreEqual("91 %", vm.Spo2);
            Assert.AreEqual("110 bpm", vm.HeartRate);
        }

        [Test]
        public void LoadAnnouncesTheItemListsWithTheLinksTheirButtonsOpen()
        {
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(scenarioFile), "SupportMaterial.json"),
                "{scenario:{additionalSimulationEquipment:[{name:{en:'Defibrillator'}, link:'https://example.org/defib'}]}}");
            var vm = new SimStore2020SupportMaterial_ViewModel(scenarioFile);
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            vm.LoadSimStoreSupportMaterial();

            // An empty property name tells bindings that every property changed, which is how the
            // loaded lists are announced.
            CollectionAssert.Contains(changed, "");
            Assert.AreEqual("https://example.org/defib", vm.AdditionalSimEq[0].AddSimLink);
        }

        [Test]
        public void TemperatureChangeIsRaisedUnderItsName()
        {
            var changed = new List<string>();
            var vm = new SimStore2020SupportMaterial_ViewModel(scenarioFile);
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            vm.Temperature = "39 C";
            CollectionAssert.AreEqual(new[] { "Temperature" }, changed);
        }

        [Test]
        public void OnlyDownloadedScenariosWithMaterialHaveIt()
        {
            Assert.IsFalse(new SimStore2020SupportMaterial_ViewModel(scenarioFile).IsSupportMaterialAvailable());
            Load("{scenario:{}}");
            Assert.IsTrue(new SimStore2020SupportMaterial_ViewModel(scenarioFile).IsSupportMaterialAvailable());
            // A scenario path whose folder belongs to no registered scenario reports no material.
            Assert.IsFalse(new SimStore2020SupportMaterial_ViewModel(Path.Combine(content, "other", "x.scx")).IsSupportMaterialAvailable());
        }
    }
}
