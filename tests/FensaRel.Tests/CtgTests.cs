/*
 * Tests of the CTG preset library view model, the preset manager, pattern phases and single
 * parameter view models. SetUp saves the text of the user's CtgPresets.xml and creates the user
 * CTG folder, remembering the highest folder it had to make; TearDown puts back or deletes the
 * file and removes that folder, so tests can overwrite the file freely. UaPattern and FhrPattern
 * build one-phase patterns, Presets turns them into the XML the library reads, and Parameter<T>
 * mirrors simulator parameters on the "CtgTests" list, which CtgEditorsTests also uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FensaRel.Ctg;
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;
using Zalrevel.ScenarioFileLib;

namespace FensaRel.Tests
{
    /// <summary>
    /// The CTG preset library: the user's CtgPresets.xml, the simulation's pattern parameters, the
    /// preset manager's local patterns, and the pattern phases written to a preset.
    /// </summary>
    public class CtgTests
    {
        /// <summary>
        /// List name under which the mirror parameters of these tests are created.
        /// </summary>
        const string List = "CtgTests";

        string presetFile;
        string savedPresets;
        string createdDir;

        /// <summary>
        /// One 600-long phase holding a UA interval, duration and height; the height is written in
        /// the invariant culture, so 50 stays "50" and a fraction would use a point.
        /// </summary>
        static CtgPatternType UaPattern(string id, int interval, int duration, double height)
        {
            var phase = new CtgPhase { MinDuration = 600, MaxDuration = 600 };
            phase.ParamCol.Add(new CtgParam { Id = "UaInterval", PrimitiveValue = interval.ToString() });
            phase.ParamCol.Add(new CtgParam { Id = "UaDuration", PrimitiveValue = duration.ToString() });
            phase.ParamCol.Add(new CtgParam { Id = "UaHeight", PrimitiveValue = height.ToString(System.Globalization.CultureInfo.InvariantCulture) });
            var pattern = new CtgPatternType { Id = id };
            pattern.PhaseCol.Add(phase);
            return pattern;
        }

        /// <summary>
        /// One 300-long phase holding only an FHR offset.
        /// </summary>
        static CtgPatternType FhrPattern(string id, double offset)
        {
            var phase = new CtgPhase { MinDuration = 300, MaxDuration = 300 };
            phase.ParamCol.Add(new CtgParam { Id = "FhrOffset", PrimitiveValue = offset.ToString(System.Globalization.CultureInfo.InvariantCulture) });
            var pattern = new CtgPatternType { Id = id };
            pattern.PhaseCol.Add(phase);
            return pattern;
        }

        static string Presets(params CtgPatternType[] patterns)
        {
            var all = new CtgPatterns();
            all.PatternCol.AddRange(patterns);
            return all.ToXml();
        }

        /// <summary>
        /// Internal so that CtgEditorsTests can read the same parameters; tests both write to it,
        /// acting as the simulation, and read from it.
        /// </summary>
        internal static ParameterDocValue<T> Parameter<T>(string name)
        {
            return (ParameterDocValue<T>)ParameterMaker.sGet().createServerMirrorParameter(List, name, ParameterType.PT_ReadOnly);
        }

        [SetUp]
        public void KeepUserPresets()
        {
            // The program runs with a user interface language; the test runner's is the invariant culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            string dir = ObsaVex.FolderManager.Get().GetUserCtgDirectory();
            createdDir = null;
            // Climbs from dir while the folder is missing, so createdDir ends at the highest
            // missing ancestor. If only dir is missing it is dir itself; if dir exists it stays
            // null.
            for (string d = dir; !Directory.Exists(d); d = Path.GetDirectoryName(d))
                createdDir = d;
            Directory.CreateDirectory(dir);
            presetFile = Path.Combine(dir, "CtgPresets.xml");
            // Null means the user had no presets file.
            savedPresets = File.Exists(presetFile) ? File.ReadAllText(presetFile) : null;
        }

        [TearDown]
        public void RestoreUserPresets()
        {
            // Puts back the user's text, or deletes a file that only the test wrote.
            if (savedPresets != null)
                File.WriteAllText(presetFile, savedPresets);
            else if (File.Exists(presetFile))
                File.Delete(presetFile);
            // Recursively removes the highest folder SetUp created, with everything made inside
            // it.
            if (createdDir != null)
                Directory.Delete(createdDir, true);
        }

        [Test]
        public void Library_ReadsTheUserPresetsAndSendsTheChosenPattern()
        {
            // The library reads this file during SetupParameters.
            File.WriteAllText(presetFile, Presets(UaPattern("Labour", 180, 60, 50), FhrPattern("Tachycardia", 30)));
            var library = new CtgLibraryViewModel();
            library.SetupParameters();

            var labour = library.UaPresets.Single(p => p.Id == "Labour");
            Assert.That(library.FhrPresets.Select(p => p.Id), Does.Contain("Tachycardia"));
            Assert.That(labour.Source, Is.EqualTo("Local"));

            // Choosing a preset sends its Data as the UA pattern, selects all UA integer
            // parameters and marks the library as in labour.
            library.SelectedUaPreset = labour;

            Assert.That(Parameter<string>("Zalrevel.Control.CTG.UA.Pattern").paramValue, Is.EqualTo(labour.Data));
            Assert.That(library.UaParams.OfType<CtgInt_VM>().All(p => p.IsSelected), Is.True);
            Assert.That(library.IsInLabor, Is.True);
        }

        [Test]
        public void Library_FollowsThePatternTheSimulationRuns()
        {
            File.WriteAllText(presetFile, Presets(UaPattern("Labour", 180, 60, 50)));
            var library = new CtgLibraryViewModel();
            library.SetupParameters();
            var labour = library.UaPresets.Single(p => p.Id == "Labour");

            // A pattern sent by the simulation selects the matching preset, the very same
            // instance.
            Parameter<string>("Zalrevel.Control.CTG.UA.Pattern").paramValue = labour.Data;
            Assert.That(library.SelectedUaPreset, Is.SameAs(labour));

            // A pattern that matches no preset shows as the one custom entry.
            string other = UaPattern("Other", 300, 90, 80).ToXml();
            // A pattern matching no preset shows as one "Custom" entry holding its XML.
            Parameter<string>("Zalrevel.Control.CTG.UA.Pattern").paramValue = other;
            Assert.That(library.SelectedUaPreset.Id, Is.EqualTo("Custom"));
            Assert.That(library.SelectedUaPreset.Data, Is.EqualTo(other));
            Assert.That(library.UaPresets.Count(p => p.Id == "Custom"), Is.EqualTo(1));
        }

        [Test]
        public void Library_WithoutApplyDirectly_SendsOnlyOnApplySelections()
        {
            File.WriteAllText(presetFile, Presets(FhrPattern("Bradycardia", -40)));
            var library = new CtgLibraryViewModel();
            library.SetupParameters();
            var fhrPattern = Parameter<string>("Zalrevel.Control.CTG.FHR.Pattern");
            // Emptied first so that any write from the library can be seen.
            fhrPattern.paramValue = "";
            int updates = 0;
            library.SettingsUpdated += () => updates++;

            // With ApplyDirectly off, a selection raises SettingsUpdated once but leaves the
            // parameter empty until ApplySelections.
            library.ApplyDirectly = false;
            library.SelectedFhrPreset = library.FhrPresets.Single(p => p.Id == "Bradycardia");
            Assert.That(fhrPattern.paramValue, Is.EqualTo(""));
            Assert.That(updates, Is.EqualTo(1));

            library.ApplySelections();
            Assert.That(fhrPattern.paramValue, Is.EqualTo(library.SelectedFhrPreset.Data));
        }

        [Test]
        public void Library_SendsTwoValuesEditedWithinTheDebounce()
        {
            // An empty presets file, so only the parameter editors matter.
            File.WriteAllText(presetFile, Presets());
            var library = new CtgLibraryViewModel();
            library.SetupParameters();
            var ua = library.UaParams.OfType<CtgInt_VM>().ToDictionary(p => p.Id);

            // Two edits in quick succession; the 1.5 s sleep lets the debounce run out, and both
            // values must be sent, not only the later one.
            ua["Zalrevel.Response.CTG.UA.Interval"].Value = 180;
            ua["Zalrevel.Response.CTG.UA.Duration"].Value = 70;
            System.Threading.Thread.Sleep(1500);

            Assert.That(Parameter<int>("Zalrevel.Response.CTG.UA.Interval").paramValue, Is.EqualTo(180));
            Assert.That(Parameter<int>("Zalrevel.Response.CTG.UA.Duration").paramValue, Is.EqualTo(70));
        }

        [Test]
        public void Library_KeepsRunningWhileThePresetsFileIsBeingWritten()
        {
            File.WriteAllText(presetFile, Presets(UaPattern("Labour", 180, 60, 50)));
            var library = new CtgLibraryViewModel();
            library.SetupParameters();

            // FileShare.None keeps the library out of the file while simulation presets arrive;
            // setting them must not throw, and once the stream is closed the shared pattern is in
            // the FHR list.
            using (new FileStream(presetFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.DoesNotThrow(() => Parameter<string>("Zalrevel.Control.CTG.SimulationPresets").paramValue = Presets(FhrPattern("Shared", 20)));
            Assert.That(library.FhrPresets.Select(p => p.Id), Does.Contain("Shared"));
        }

        [Test]
        public void PresetManager_KeepsOnlyLocalPatternsAndLetsOnlyThemBeDeleted()
        {
            string local = Presets(UaPattern("Mine", 120, 40, 30), FhrPattern("Mine too", 10));
            string server = Presets(FhrPattern("Shared", 20));
            // Local patterns come from the first XML string and shared ones from the second.
            var manager = new CtgManagePresets_VM(local, server, "", 500, false, false);

            // Local patterns come first, in file order, then the shared one.
            Assert.That(manager.Patterns.Select(p => p.Id), Is.EqualTo(new[] { "Mine", "Mine too", "Shared" }));
            var shared = manager.Patterns.Single(p => p.Id == "Shared");
            Assert.That(manager.DeleteCommand.CanExecute(null), Is.False);

            // Deleting the shared pattern leaves it in place; deleting "Mine" removes it from both
            // the list and the LocalPatterns XML.
            manager.Delete(shared);
            manager.Delete(manager.Patterns.Single(p => p.Id == "Mine"));

            var written = new CtgPatterns();
            written.FromXml(manager.LocalPatterns);
            Assert.That(written.PatternCol.Select(p => p.Id), Is.EqualTo(new[] { "Mine too" }));
            Assert.That(manager.Patterns.Select(p => p.Id), Is.EqualTo(new[] { "Mine too", "Shared" }));
        }

        [Test]
        public void PresetManager_SaveReplacesTheEditedPatternAndSaveAsAddsOne()
        {
            var manager = new CtgManagePresets_VM(Presets(UaPattern("Mine", 120, 40, 30)), "", "", 500, false, false);
            var mine = manager.Patterns.Single();
            var edited = new CtgPattern_VM(UaPattern("Mine", 240, 60, 70), CtgPresetSource.Local);

            // Cancel leaves the same pattern instance in the list.
            manager.Apply("Cancel", edited, mine);
            Assert.That(manager.Patterns.Single(), Is.SameAs(mine));

            // Save writes the edited interval of 240 over the pattern in LocalPatterns.
            manager.Apply("Save", edited, mine);
            var saved = new CtgPatterns();
            saved.FromXml(manager.LocalPatterns);
            Assert.That(saved.PatternCol.Single().PhaseCol[0].ParamCol.Single(p => p.Id == "UaInterval").PrimitiveValue, Is.EqualTo("240"));

            edited.Id = "Copy";
            // SaveAs with the new Id adds "Copy" after "Mine" instead of replacing it.
            manager.Apply("SaveAs", edited, null);
            saved.FromXml(manager.LocalPatterns);
            Assert.That(saved.PatternCol.Select(p => p.Id), Is.EqualTo(new[] { "Mine", "Copy" }));
        }

        [Test]
        public void PatternPhase_WritesOnlyIncludedGroupsAndSelectsWhatItLoads()
        {
            var phase = new CtgPatternPhase_VM(UaPattern("Labour", 180, 60, 50).PhaseCol[0]);

            // Only the group that has parameters in the phase counts as included.
            Assert.That(phase.UA.IsIncludedInPattern, Is.True);
            Assert.That(phase.FHR.IsIncludedInPattern, Is.False);
            var written = phase.Obj.ParamCol.ToDictionary(p => p.Id, p => p.PrimitiveValue);
            Assert.That(written["UaInterval"], Is.EqualTo("180"));
            Assert.That(written["UaHeight"], Is.EqualTo("50"));
            // The FHR group is not included, so no FHR key is written.
            Assert.That(written.ContainsKey("FhrOffset"), Is.False);

            // Clearing the automatic contractions writes them as off.
            var automatic = phase.UA.Parameters.OfType<CtgParameterGroup_VM>().Single();
            // Deselecting the automatic contractions group writes its interval and duration as
            // "0".
            automatic.IsSelected = false;
            written = phase.Obj.ParamCol.ToDictionary(p => p.Id, p => p.PrimitiveValue);
            Assert.That(written["UaInterval"], Is.EqualTo("0"));
            Assert.That(written["UaDuration"], Is.EqualTo("0"));
        }

        [Test]
        public void ParameterValues_AreClampedAndWrittenInvariant()
        {
            var height = new CtgParameterDouble_VM("UaHeight", 0, 0, 150);
            height.ValueString = "200.5";
            // 200.5 is above the 150 limit and is clamped to it; entering a value also selects the
            // parameter.
            Assert.That(height.Value, Is.EqualTo(150));
            Assert.That(height.IsSelected, Is.True);

            height.ValueString = "12.5";
            height.IsVisible = false;
            // A hidden parameter reads "0", and showing it again brings back "12.5".
            Assert.That(height.ValueString, Is.EqualTo("0"));
            height.IsVisible = true;
            Assert.That(height.ValueString, Is.EqualTo("12.5"));

            var sinusoid = new CtgParameterBool_VM("FhrSinusoid", false);
            sinusoid.ValueString = "True";
            // The bool's PrimitiveValue reads "True".
            Assert.That(sinusoid.Obj.PrimitiveValue, Is.EqualTo("True"));
        }
    }
}
