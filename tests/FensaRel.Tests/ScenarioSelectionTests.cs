/*
 * Checks the select-scenario dialog's stored preferences: the defaults on first run, folders kept
 * and forgotten as they are expanded and collapsed, a fresh start after an unreadable file, and
 * which files can be started. Each test starts and ends by deleting the preferences file for mode
 * false.
 */
using System.IO;
using FensaRel.LoginManagers;
using NUnit.Framework;
using ObsaVex;

namespace FensaRel.Tests
{
    // The select-scenario dialog keeps its choices (expanded folders, selection) in a preferences file per mode.
    public class ScenarioSelectionTests
    {
        string file;

        [SetUp]
        public void NoPreferences()
        {
            // The folder manager is initialized first so it can give the file path.
            FolderManager.Init("TestClient");
            file = FolderManager.Get().GetCaseSelectionFile(false, null);
            // Deleting the file makes each test see the first-run defaults.
            if (File.Exists(file)) File.Delete(file);
        }

        [TearDown]
        public void Clean()
        {
            if (File.Exists(file)) File.Delete(file);
        }

        [Test]
        public void FirstRunSelectsTheHealthyPatientInTheThemesFolder()
        {
            // Without a file, the defaults select the healthy patient, expand the themes folder
            // and show only compatible scenarios.
            SelectScenarioPersistedData data = new ScenarioList_ViewModel().GetPersistedPreferences(false);
            Assert.AreEqual("Healthy patient", data.SelectedScenario);
            Assert.Contains(FensaRel.Properties.Resources.ScenarioFolder_Themes, data.ExpandedFolders);
            Assert.IsTrue(data.ShowOnlyCompatible);
        }

        [Test]
        public void FolderExpandedByTheUserIsKeptAndCollapsingForgetsIt()
        {
            var list = new ScenarioList_ViewModel();
            var folder = new DirectoryEntry("", "Cardiac") { next = new System.Collections.Generic.List<DirectoryEntry>() };
            list.setFilterCb(folder, false); // a change while the list loads is not kept; it ends the load
            list.setFilterCb(folder, true);
            // A new view model reads the file again, so this shows the expansion was written out
            // and not just kept in memory.
            Assert.Contains("Cardiac", new ScenarioList_ViewModel().GetPersistedPreferences(false).ExpandedFolders);
            list.setFilterCb(folder, false);
            CollectionAssert.DoesNotContain(new ScenarioList_ViewModel().GetPersistedPreferences(false).ExpandedFolders, "Cardiac");
        }

        [Test]
        public void UnreadablePreferencesStartAfresh()
        {
            // Text that is not XML gives fresh data with no selection, not the first-run choice,
            // and ShowOnlyCompatible still defaults to true.
            File.WriteAllText(file, "not xml");
            SelectScenarioPersistedData data = new ScenarioList_ViewModel().GetPersistedPreferences(false);
            Assert.IsNull(data.SelectedScenario);
            Assert.IsTrue(data.ShowOnlyCompatible);
        }

        /// <summary>
        /// Scenario .scx and theme .thx files can start when they are unlocked; expired or
        /// unavailable locks, and any other extension, cannot.
        /// </summary>
        [TestCase("a.scx", DirectoryEntryLockEnum.NotLocked, true)]
        [TestCase("a.thx", DirectoryEntryLockEnum.none, true)]
        [TestCase("a.scx", DirectoryEntryLockEnum.IotNotLocked, true)]
        [TestCase("a.scx", DirectoryEntryLockEnum.LockedHasExpiryDateHasExpired, false)]
        [TestCase("a.scx", DirectoryEntryLockEnum.LockedNotAvailableSC, false)]
        [TestCase("a.txt", DirectoryEntryLockEnum.NotLocked, false)]
        public void OnlyUnlockedScenariosAndThemesCanBeStarted(string file, DirectoryEntryLockEnum lockState, bool canStart)
        {
            Assert.AreEqual(canStart, ScenarioFileItem.FromScenarioOrTheme(file, lockState).CanBeStarted);
        }
    }
}
