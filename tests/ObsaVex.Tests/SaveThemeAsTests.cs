/*
 * Builds a two-entry theme archive and starts it. It then adds two states through the client link,
 * each setting a heart rate, and saves the theme under a new name while a timer presses the
 * dialog's Save button. The test checks the returned name and that no copy is left in the temp
 * folder. It also checks that Scenario.xml holds both rates while ScenarioInfo.xml holds only the
 * first state's.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using NetClientLib;
using NetRpcLib;
using NUnit.Framework;

namespace ObsaVex.Tests
{
    /// <summary>Save as theme: the started theme with the link's states, saved through its dialog (Save pressed).</summary>
    public class SaveThemeAsTests
    {
        /// <summary>
        /// GetEntry returns null for a missing name, so a missing entry fails the test with a
        /// NullReferenceException rather than an assertion message.
        /// </summary>
        static string Entry(ZipArchive zip, string name)
        {
            using (var reader = new StreamReader(zip.GetEntry(name).Open()))
                return reader.ReadToEnd();
        }

        [Test]
        public void SaveCurrentThemeAs_WritesTheStatesAndTheFirstStatesVitalSigns()
        {
            // Without this flag startScenario reports FailedToStart, as
            // SessionTests.StartScenarioFailsWithoutServer shows.
            NetClientManager.sGet().ServerConnectionOk = true;
            SessionManager session = TestSetup.Connected();
            string theme = Path.Combine(Server.NewFolder(), "Healthy adult patient.thx");
            // The archive is closed before startScenario because a zip opened for Create is only
            // complete once it is disposed.
            using (ZipArchive zip = ZipFile.Open(theme, ZipArchiveMode.Create))
            {
                zip.CreateEntry("Scenario.xml");
                using (var writer = new StreamWriter(zip.CreateEntry("ScenarioInfo.xml").Open()))
                    writer.Write("<ScenarioInfo/>");
            }
            session.startScenario(theme, true);
            var link = NetClientManager.sGet();
            // States are added in this order because ScenarioInfo.xml is expected to carry the
            // first one's rate, 61, and not the second's.
            foreach (string rate in new[] { "61", "121" })
            {
                ExtendedStateInfo state = link.GetResponsesInState(link.CreateState("HR " + rate, "en"));
                state.paramsWithValues = new[] { new ParameterSettingInfo { parameterEnumName = "Zalrevel.Response.Ecg.HeartRate_bpm", value = rate } };
                link.UpdateState(state, "en");
            }
            // The timer is armed before the save call, which shows the dialog itself. Each 500 ms
            // tick on the UI message loop looks for a Save button in any open form and returns
            // until one exists.
            var timer = new Timer { Interval = 500, Enabled = true };
            timer.Tick += (s, e) =>
            {
                Button save = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == "Save");
                if (save == null) return; // the dialog is not shown yet
                // Disposed before clicking so that a later tick cannot press Save a second time.
                timer.Dispose();
                save.PerformClick();
            };

            string saved = session.saveCurrentThemeAs(null);

            Assert.That(Path.GetFileName(saved), Is.EqualTo("Theme for Healthy adult patient.thx"));
            // The saved file must not remain in the temp folder under its final name.
            Assert.That(File.Exists(Path.Combine(FolderManager.Get().GetSafeTempFolder(), Path.GetFileName(saved))), Is.False);
            using (ZipArchive zip = ZipFile.OpenRead(saved))
            {
                Assert.That(Entry(zip, "Scenario.xml"), Does.Contain("Value=\"61\"").And.Contain("Value=\"121\""));
                Assert.That(Entry(zip, "ScenarioInfo.xml"), Does.Contain("Value=\"61\"").And.Not.Contain("121"));
            }
            File.Delete(saved);
        }
    }
}
