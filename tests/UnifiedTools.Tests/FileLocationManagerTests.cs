/*
 * Tests FileLocationManager against a temporary root holding a settings file and a base folder.
 * NewManager builds each manager on the same settings file and points Base at root\base, so
 * relative locations resolve under it. The tests cover saving and reloading, age or group
 * subfolder choice, fallback to existing parents, special-folder tokens, copying installed
 * resources with conflict reporting, and dialog filter strings.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using UnifiedTools;

namespace UnifiedTools.Tests
{
    // A settings file and a folder tree under a temporary root; the Base folder is pointed there.
    // The translation stand-in gives each key as the folder name (e.g. "FileLocationEnum_TrendFiles").
    public class FileLocationManagerTests
    {
        string root, settingsFile, oldDir;

        [SetUp]
        public void MakeRoot()
        {
            // Saved because one test changes the current directory that the resource lookup
            // resolves against. TearDown restores it before deleting root.
            oldDir = Environment.CurrentDirectory;
            root = Path.Combine(Path.GetTempPath(), "ut-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "base"));
            settingsFile = Path.Combine(root, "FileLocations.xml");
        }

        [TearDown]
        public void RemoveRoot()
        {
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(root, true);
        }

        FileLocationManager NewManager()
        {
            // Every manager reads and writes settingsFile, so a later NewManager sees what an
            // earlier one saved.
            var manager = new FileLocationManager(true, Path.Combine(root, "system"), null, settingsFile);
            Location(manager, FileLocationEnum.Base).Path = Path.Combine(root, "base");
            return manager;
        }

        static SettingsFileLocation Location(FileLocationManager manager, FileLocationEnum location)
        {
            return manager.FileLocations.Single(l => l.FileLocation == location);
        }

        [Test]
        public void SettingsAreSavedAndLoadedWithDefaultsForMissingLocations()
        {
            var manager = NewManager();
            // The default TrendFiles path is relative: the Resources folder name joined with the
            // TrendFiles folder name.
            Assert.That(Location(manager, FileLocationEnum.TrendFiles).Path,
                Is.EqualTo("FileLocationEnum_Resources" + Path.DirectorySeparatorChar + "FileLocationEnum_TrendFiles"));
            Location(manager, FileLocationEnum.TrendFiles).Path = "trends";
            manager.Save();

            var loaded = NewManager();
            Assert.That(Location(loaded, FileLocationEnum.TrendFiles).Path, Is.EqualTo("trends"));
            // ThemeFiles is present after loading even though only TrendFiles was changed, so
            // missing locations are filled with defaults.
            Assert.That(loaded.FileLocations.Select(l => l.FileLocation), Does.Contain(FileLocationEnum.ThemeFiles));

            // A clone saves to the same settings file as its source.
            var clone = loaded.Clone();
            Location(clone, FileLocationEnum.TrendFiles).Path = "other";
            clone.Save();
            Assert.That(Location(NewManager(), FileLocationEnum.TrendFiles).Path, Is.EqualTo("other"));
        }

        [Test]
        public void PathPicksTheAgeOrGroupSubfolderOnlyWhenItExists()
        {
            var manager = NewManager();
            string trends = manager.GetPathWithoutCategory(FileLocationEnum.eTrend, false);
            // Only Infant and Child subfolders exist; there is deliberately no Adult folder.
            Directory.CreateDirectory(Path.Combine(trends, "Infant"));
            Directory.CreateDirectory(Path.Combine(trends, "Child"));

            // Without thresholds the manikin's group decides.
            manager.ManikinTypeChanged("SimBaby");
            Assert.That(manager.GetPath(FileLocationEnum.eTrend), Is.EqualTo(Path.Combine(trends, "Infant")));

            // With thresholds (65, 12, 1), age 5 is expected to give Child and age 0.5 Infant. Age
            // 30 would need the missing Adult folder, so the bare trends folder comes back.
            manager.SetAgeThresholds(65, 12, 1);
            manager.ManikinAgeChanged(5);
            Assert.That(manager.GetPath(FileLocationEnum.eTrend), Is.EqualTo(Path.Combine(trends, "Child")));
            Assert.That(manager.GetPath(FileLocationEnum.eTrend, null, 0.5), Is.EqualTo(Path.Combine(trends, "Infant")));
            Assert.That(manager.GetPath(FileLocationEnum.eTrend, null, null, 30, true), Is.EqualTo(trends), "no Adult folder");

            // A missing folder steps up to its nearest existing parent when asked to.
            string sessions = manager.GetPathWithoutCategory(FileLocationEnum.eSession, false);
            // The eSession folder was never created. With false its path is returned as is; with
            // true the call steps up to root\base, the nearest existing parent.
            Assert.That(manager.GetPath(FileLocationEnum.eSession, false), Is.EqualTo(sessions));
            Assert.That(manager.GetPath(FileLocationEnum.eSession, true), Is.EqualTo(Path.Combine(root, "base")));
            string scenarios = manager.GetPathWithoutCategory(FileLocationEnum.SCENARIOS, false);
            Directory.CreateDirectory(scenarios);
            // The manikin subfolder does not exist. false still returns its path, and true falls
            // back to the existing scenarios folder.
            Assert.That(manager.GetManikinTypePath(FileLocationEnum.eScenario, "SimBaby", false), Is.EqualTo(Path.Combine(scenarios, "ManikinNameEnum_SimBaby")));
            Assert.That(manager.GetManikinTypePath(FileLocationEnum.eScenario, "SimBaby", true), Is.EqualTo(scenarios));
        }

        [Test]
        public void ContractPathPutsTheSpecialFolderTokenInFront()
        {
            string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The Personal folder prefix is expected to become "{Personal}".
            Assert.That(NewManager().ContractPath(personal + Path.DirectorySeparatorChar + "x"),
                Is.EqualTo("{" + Environment.SpecialFolder.Personal + "}" + Path.DirectorySeparatorChar + "x"));
        }

        [Test]
        public void CreateDirectoriesCopiesNewResourcesAndReportsChangedOnes()
        {
            // The installed resources are looked for in ..\SimPlayClientBuild when the registry names none.
            string installed = Path.Combine(root, "SimPlayClientBuild", "Resources", "Picture files");
            Directory.CreateDirectory(installed);
            File.WriteAllText(Path.Combine(installed, "new.png"), "new");
            File.WriteAllText(Path.Combine(installed, "changed.png"), "installed");
            Directory.CreateDirectory(Path.Combine(root, "work"));
            // With the current directory at root\work, ..\SimPlayClientBuild resolves to
            // root\SimPlayClientBuild, where the installed pictures were written.
            Environment.CurrentDirectory = Path.Combine(root, "work");

            var manager = NewManager();
            string pictures = manager.GetPathWithoutCategory(FileLocationEnum.PictureFiles, false);
            Directory.CreateDirectory(pictures);
            File.WriteAllText(Path.Combine(pictures, "changed.png"), "user");

            // new.png is copied and a per-manikin scenario folder is created. changed.png differs
            // from the user's copy, so it is left alone and returned as a conflict keyed by its
            // target path.
            var conflicts = manager.CreateDirectories(new[] { "SimBaby" }.ToList(), null);

            Assert.That(File.ReadAllText(Path.Combine(pictures, "new.png")), Is.EqualTo("new"));
            Assert.That(Directory.Exists(Path.Combine(manager.GetPathWithoutCategory(FileLocationEnum.ScenarioFiles, false), "ManikinNameEnum_SimBaby")));
            Assert.That(conflicts.Select(c => c.target), Is.EqualTo(new[] { Path.Combine(pictures, "changed.png") }));
            Assert.That(File.ReadAllText(Path.Combine(pictures, "changed.png")), Is.EqualTo("user"));

            // Copying the reported conflicts then overwrites the user's file with the installed
            // one.
            manager.CopyConflicts(conflicts);
            Assert.That(File.ReadAllText(Path.Combine(pictures, "changed.png")), Is.EqualTo("installed"));
        }

        [Test]
        public void FilterNamesEachLocationAndEndsWithAllFiles()
        {
            // Each location becomes "name (*.ext) |*.ext", joined by '|', with the all-files entry
            // last. eTrend maps to the TrendFiles entry and THEMES to ThemeFiles.
            Assert.That(FileLocationFilter.GetFilter(false, FileLocationEnum.THEMES),
                Is.EqualTo("FileLocationEnum_ThemeFiles (*.thx) |*.thx|Filter_AllFiles (*.*) |*.*"));
            Assert.That(FileLocationFilter.GetFilter(true, FileLocationEnum.SCENARIOS, FileLocationEnum.eTrend),
                Is.EqualTo("FileLocationEnum_ScenarioFiles (*.scx) |*.scx|FileLocationEnum_TrendFiles (*.tnd) |*.tnd|Filter_AllFiles (*.*) |*.*"));
        }
    }
}
