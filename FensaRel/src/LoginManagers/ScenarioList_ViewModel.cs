/*
 * Builds and filters the scenario or theme selection trees shown on three tabs (local content,
 * recently used, scenario cloud) and saves the user's tree state to an XML file chosen by mode and
 * manikin type. InitializeList reads the saved preferences and builds RecentlyUsed, ItemsList and
 * the cloud collection list, then calls SetFilter. SetFilter queues a thread-pool pass that, under
 * the `sync` lock, rebuilds the filtered lists, restores folder expansion and selection, and
 * raises PropertyChanged and SetFilterDone from that worker thread. The class shares state with
 * other code through static members of DirectoryEntry and CustomScenarioFilter. Cloud sign-in runs
 * ScenarioCloudLogin, then PostScenarioCloudLogin, whose background task syncs and filters again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Zalrevel.ScenarioFileLib;
using ElteNoPublic.Tools;
using FensaRel.Help;
using FensaRel.Properties;
using ObsaVex;
using LLEAP.ScenarioCloud;
using LLEAP.ScenarioCloud.API_Dataformat;
using LLEAP.ScenarioCloud.DataClasses;
using LllConfigs.Api;
using NetClientLib;
using NetDataLib;
using NetRpcLib;
using SapsCommonResources;
using Simbox.Client;
using UnifiedTools_CS;
using Log = ElteNoPublic.Tools.Log;
using LicenseManager = ObsaVex.LicenseManager;
using ScenarioInfo = Zalrevel.ScenarioFileLib.ScenarioInfo;

namespace FensaRel.LoginManagers
{
    /// <summary>
    /// Bindings are notified through PropertyChanged, but most list notifications come from the
    /// filter worker thread, not the thread that called SetFilter or InitializeList.
    /// </summary>
    public class ScenarioList_ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Signature of SetFilterDone, which is raised once at the end of every filter pass after
        /// the `sync` lock is released.
        /// </summary>
        public delegate void SetFilterEventHandler(object sender, SetFilterEventArgs e);

        /// <summary>
        /// Identifies the visible tab. SelectedTab holds the value, and the three Is*Tab properties
        /// expose it as radio-button style booleans.
        /// </summary>
        public enum ScenarioSelectionTab
        {
            LocalContent,
            Recent,
            ScenarioCloud
        }

        /// <summary>
        /// Snapshot of one filter request handed to the thread pool. The worker stores the last one
        /// it ran in lastFilterInfo, and later refilters reuse its Filter text.
        /// </summary>
        private class FilterInfo
        {
            public string Filter;
            public List<string> ExpandedState;
            public string SelectedScenario;
            public string SelectedCollection;
            public bool ShowOnlyCompatible;
        }

        /// <summary>
        /// Tells SetFilterDone listeners whether manikin compatibility lists had been fully
        /// computed when the pass ran.
        /// </summary>
        public class SetFilterEventArgs
        {
            public SetFilterEventArgs(bool compatibleManikinsInfoValid)
            {
                CompatibleManikinsInfoValid = compatibleManikinsInfoValid;
            }

            public bool CompatibleManikinsInfoValid { get; private set; }
        }

        private bool _isSimStore2020Visible;
        /// <summary>
        /// True when scenarios are listed and false when themes are listed. Besides choosing which
        /// folders InitializeList builds, it selects the preferences file and decides which cloud
        /// files MayAttachScenario accepts.
        /// </summary>
        public bool _isScenarioMode { get; set; }
        private bool _isSignInButtonVisible;
        private bool showAsIfConnectedToInternet;
        private bool isLoginLoaded;
        private bool _isSigningInProgress;
        /// <summary>
        /// While true, setFilterCb neither saves nor refilters on an expand or collapse. Code sets
        /// it around programmatic IsExpanded writes, and setFilterCb clears it after every call. It
        /// starts as true, so the first callback that arrives before any reset is not saved.
        /// </summary>
        private static bool _explicitIsExpandedSet = true;
        /// <summary>
        /// Process-wide one-time flags. The first patient-case and first scenario load after start
        /// decide the default ShowOnlyCompatible and write it to the preferences file. Later
        /// instances skip this.
        /// </summary>
        private static bool _firstLoadPatient = true;
        private static bool _firstLoadScenario = true;
        private bool isSyncing;
        private bool isFiltering;
        private ScenarioSelectionTab selectedTab;

        /// <summary>
        /// Replaced by the worker on each pass. Until the first pass its Filter is null, so the
        /// first SetFilter from InitializeList runs unfiltered.
        /// </summary>
        private FilterInfo lastFilterInfo = new FilterInfo();
        /// <summary>
        /// Set to true once a compatibility pass finishes without cancellation. Compatibility
        /// filtering only takes effect in a pass while this is true.
        /// </summary>
        private bool compatibleManikinsInfoValid;
        /// <summary>
        /// Set by CancelSetFilter and cleared by every public SetFilter call.
        /// AddCompatibleManikinsInfo checks it for each entry to cut the slow file-reading pass
        /// short.
        /// </summary>
        private bool cancelSetFilter;

        public event SetFilterEventHandler SetFilterDone;

        private string _lastSyncText = "";
        /// <summary>
        /// Set by the view. ScenarioCloudLoginStateChanged calls it with null to clear any
        /// selection while the cloud tab is shown and the user is signed out.
        /// </summary>
        public Action<DirectoryEntry> PerformScenarioSelection { get; set; }

        public bool IsSimStore2020Visible
        {
            get { return _isSimStore2020Visible; }
            set
            {
                _isSimStore2020Visible = value;
                NotifyPropertyChanged("IsSimStore2020Visible");
            }
        }

        public string SimStore2020DisplayName { get; set; }

        /// <summary>
        /// Every assignment re-runs ScenarioCloudLoginStateChanged. That call may block on a
        /// connectivity check when the cloud tab is showing, so setting this from a UI thread can
        /// stall it.
        /// </summary>
        public bool IsSignInButtonVisible
        {
            get { return _isSignInButtonVisible; }
            set
            {
                _isSignInButtonVisible = value;
                NotifyPropertyChanged("IsSignInButtonVisible");
                ScenarioCloudLoginStateChanged();
            }
        }

        public bool ShowAsIfConnectedToInternet
        {
            get { return showAsIfConnectedToInternet; }
            set
            {
                showAsIfConnectedToInternet = value;
                NotifyPropertyChanged("ShowAsIfConnectedToInternet");
            }
        }

        public bool IsLoginLoaded
        {
            get { return isLoginLoaded; }
            set
            {
                isLoginLoaded = value;
                NotifyPropertyChanged("IsLoginLoaded");
            }
        }

        /// <summary>
        /// Notifies only on a real change. The same text also drives IsSyncing: any text containing
        /// '%' counts as a sync in progress, and empty or null clears it.
        /// </summary>
        public string LastSyncText
        {
            get { return _lastSyncText; }
            set
            {
                if (value != _lastSyncText)
                {
                    _lastSyncText = value;
                    NotifyPropertyChanged("LastSyncText");
                    IsSyncing = value?.Contains("%") ?? false;
                }
            }
        }

        public ICommand RetryInternetConnectionCommand { get; set; }

        public bool ShowOnlyCompatible_VM { get; set; }

        public bool IsSyncing
        {
            get { return isSyncing; }
            set
            {
                isSyncing = value;
                NotifyPropertyChanged("IsSyncing");
            }
        }

        public bool IsFiltering
        {
            get { return isFiltering; }
            set
            {
                isFiltering = value;
                NotifyPropertyChanged("IsFiltering");
            }
        }

        /// <summary>
        /// All three Is*Tab notifications are raised so that every radio binding re-reads its state
        /// when the tab changes.
        /// </summary>
        public ScenarioSelectionTab SelectedTab
        {
            get { return selectedTab; }
            set
            {
                if (value != selectedTab)
                {
                    selectedTab = value;
                    NotifyPropertyChanged("ScenarioSelectionTab");
                    NotifyPropertyChanged("IsLocalContentTab");
                    NotifyPropertyChanged("IsRecentTab");
                    NotifyPropertyChanged("IsScenarioCloudTab");
                }
            }
        }

        /// <summary>
        /// Assigning false only re-raises the notification. Unchecking a radio therefore can never
        /// leave the view without a selected tab.
        /// </summary>
        public bool IsLocalContentTab
        {
            get { return this.SelectedTab == ScenarioSelectionTab.LocalContent; }
            set
            {
                if (value)
                {
                    this.SelectedTab = ScenarioSelectionTab.LocalContent;
                }
                NotifyPropertyChanged("IsLocalContentTab");
            }
        }

        public bool IsRecentTab
        {
            get { return this.SelectedTab == ScenarioSelectionTab.Recent; }
            set
            {
                if (value)
                {
                    this.SelectedTab = ScenarioSelectionTab.Recent;
                }
                NotifyPropertyChanged("IsRecentTab");
            }
        }

        /// <summary>
        /// Choosing the cloud tab re-runs the login-state check, which may test connectivity and
        /// clear the current selection.
        /// </summary>
        public bool IsScenarioCloudTab
        {
            get { return this.SelectedTab == ScenarioSelectionTab.ScenarioCloud; }
            set
            {
                if (value)
                {
                    this.SelectedTab = ScenarioSelectionTab.ScenarioCloud;
                    ScenarioCloudLoginStateChanged();
                }
                NotifyPropertyChanged("IsScenarioCloudTab");
            }
        }

        /// <summary>
        /// Windows Script Host shell, used only to resolve .lnk shortcuts to their targets in
        /// GetCompatibleManikins.
        /// </summary>
        IWshRuntimeLibrary.IWshShell wsh 
            = new IWshRuntimeLibrary.WshShell() as IWshRuntimeLibrary.IWshShell;

        /// <summary>
        /// Unfiltered trees are built by InitializeList and the cloud refresh. The Filtered* and
        /// RecentlyUsedFiltered lists are replaced with new instances on each filter pass rather
        /// than edited, so bindings pick them up on notification.
        /// </summary>
        private List<DirectoryEntry> ItemsList { get; set; }
        private List<DirectoryEntry> ItemsSimStore2020List { get; set; }
        public List<DirectoryEntry> FilteredList { get; set; }
        public List<DirectoryEntry> FilteredSimStore2020List { get; set; }
        public List<DirectoryEntry> RecentlyUsed { get; set; }
        public List<DirectoryEntry> RecentlyUsedFiltered { get; set; }
        /// <summary>
        /// Serialises filter passes. CancelSetFilter also takes it, only to wait for a running pass
        /// to end.
        /// </summary>
        object sync = new object();
        public bool HasAnyRecentlyUsed { get; set; }
        public bool HasAnyLocalContent { get; set; }
        public bool HasAnyScenarioCloudContent { get; set; }

        /// <summary>
        /// The retry command only repeats the login-state check, which re-tests internet
        /// connectivity when the cloud tab is open and signed out.
        /// </summary>
        public ScenarioList_ViewModel()
        {
            RetryInternetConnectionCommand = new RelayCommand((o) =>
            {
                ScenarioCloudLoginStateChanged();
            });
        }

        /// <summary>
        /// Rebuilds every source list for the given mode and returns the saved preferences, which
        /// the caller later hands back to PersistPreferences. Other list methods expect this to
        /// have run first, because ItemsList, RecentlyUsed and ItemsSimStore2020List are only
        /// created here. The call returns before filtering finishes, because SetFilter is queued.
        /// </summary>
        public SelectScenarioPersistedData InitializeList(bool isScenarioMode, bool isForcedScenarios)
        {
            _isScenarioMode = isScenarioMode;
            NotifyPropertyChanged("_isScenarioMode");

            // Sends expand and collapse changes on any DirectoryEntry to this instance's
            // setFilterCb. The hook is static, so the most recently initialised instance receives
            // them.
            DirectoryEntry.st_setFilterCb = setFilterCb;
            RecentlyUsed = new List<DirectoryEntry>();
            ItemsList = new List<DirectoryEntry>();
            ItemsSimStore2020List = new List<DirectoryEntry>();

            var data = readTreePreferences(isScenarioMode);

            // Add recently used
            if (data.RecentFiles.Count > 0)
            {
                // A recent entry whose path is not an existing file is treated as a patient case
                // id. The code lists the patients, keeps those that are licensed or have a Simbox
                // case, and adds the first whose display name or id matches the recent record.
                var recentFilesList = new List<DirectoryEntry>();
                foreach (var recentFile in data.RecentFiles)
                {
                    if (!File.Exists(recentFile.Path))
                    {
                        try
                        {
                            var recentlyUsedPatients = new List<DirectoryEntry>();
                            // The patient list is fetched again for every missing-file recent
                            // entry, not once per call.
                            var patients = NetClientManager.sGet().getPatients();
                            foreach (var patient in patients)
                            {
                                if (LicenseManager.HasLicenseForPatient(patient.licenseDescription, patient.id, ScenarioCloudManager.Get())
                                    || SimboxManager.GetPatientCase(patient.id) != null)
                                {
                                    string name = Translator.patientNameTranslate(patient.name) + " - " + Translator.patientShortDescriptionTranslate(patient.shortDescription);
                                    // In Korean locale, a name ending in the English "Ventricular
                                    // Fibrillation" is rebuilt with the separately translated
                                    // patient-case text.
                                    if (Translator.Locale == "ko")
                                    {
                                        if (name.EndsWith("Ventricular Fibrillation"))
                                        {
                                            name = Translator.patientNameTranslate(patient.name) + " - " + Translator.gettextTranslate("PatientCase: Ventricular Fibrillation");
                                        }
                                    }
                                    var dirEntry = new DirectoryEntry()
                                    {
                                        path = patient.id,
                                        niceName = name,
                                        isPatientCaseMode = true,
                                        relativePath = "Recent"
                                    };

                                    List<ManikinNameEnum> manikins;

                                    // Locked unless the app setting enables patient cases for
                                    // non-3G manikins or the current manikin belongs to the
                                    // SimMan3GSpecies group. Example: setting absent and a manikin
                                    // outside that group gives LockedNotAvailablePC.
                                    if (!((ConfigurationManager.AppSettings["enablePatientCasesForNon3GManikins"]
                                        == "true")
                                        || ((manikins = ManikinCapabilitiesModel.get().GetGroup("SimMan3GSpecies")) != null
                                        && manikins.Contains(SessionManager.get().ManikinType))))
                                    {
                                        dirEntry.lockState = DirectoryEntryLockEnum.LockedNotAvailablePC;
                                    }
                                    recentlyUsedPatients.Add(dirEntry);
                                }
                            }
                            // Takes only the first matching patient, so one recent record adds at
                            // most one entry.
                            for (int x = 0; x < recentlyUsedPatients.Count; x++)
                            {
                                var p = recentlyUsedPatients[x];
                                if (p.displayName == recentFile.Name || p.path == recentFile.Path)
                                {
                                    recentFilesList.Add(p);
                                    break;
                                }
                            }
                        }
                        catch { //It is probably a list of SimStore2020 scenarios and the 
                                //scenario cloud has not yet been initialized
                        }
                        // Entries with a missing file never reach the file-path handling below,
                        // even when no patient matched.
                        continue;
                    }
                    var de = new DirectoryEntry();
                    de.niceName = recentFile.Name;
                    de.path = recentFile.Path;
                    // Joins every backslash segment except the last to get the folder. Example:
                    // "C:\A\B\x.scx" gives "C:\A\B"; with a local scenario folder of "C:\A", the
                    // prefix and separator are stripped, leaving "B".
                    string[] files = recentFile.Path.Split(new char[] { '\\' });
                    string folderStr = "";
                    for (int i = 0; i < files.Length - 1; i++)
                    {
                        if (i != 0)
                            folderStr += "\\";
                        folderStr += files[i];
                    }
                    var local = FolderManager.Get().GetLocalScenarioDirectory(null);
                    var ss20 = ScenarioCloudManager.Get();
                    if (folderStr.StartsWith(local) && folderStr.Length > local.Length + 1)
                    {
                        folderStr = folderStr.Substring(local.Length + 1);
                    }
                    de.relativePath = folderStr;

                    // A recent file under a folder named like the SimStore2020 directory is locked
                    // while the cloud user is signed out.
                    if (folderStr.Contains(
                        Path.GetFileName(
                        FolderManager.Get().GetSimStore2020Directory())) && !ss20.IsLoggedIn)
                    {
                        de.lockState = DirectoryEntryLockEnum.LockedNotAvailableSC;
                    }
                        
                    recentFilesList.Add(de);
                }

                // Reads each recent file now to get its compatible manikins, so the compatibility
                // filter can judge recents without a later pass.
                AddCompatibleManikinsInfo(recentFilesList);

                RecentlyUsed = (recentFilesList);
            }

            // Scenario mode builds up to three top-level folders: preprogrammed local cases,
            // SimStore cases, and physiological patient cases. A folder is added only if it ends
            // up with children.
            if (_isScenarioMode)
            {
                var sublist = new DirectoryEntry("", Resources.ScenarioFolder_Preprogrammed);
                sublist.next = FolderManager.Get().GetCases(FolderManager.Get().GetLocalScenarioDirectory(), null, true);
                // Keeps the folder structure and only entries whose isSimStore flag is false. The
                // result is a new tree, so the DirectoryEntry objects from GetCases are not shared
                // with it.
                var preProgrammed = removeItems(sublist, true);
                preProgrammed.niceName = Resources.ScenarioFolder_Preprogrammed;
                if (preProgrammed.next != null && preProgrammed.next.Count > 0)
                    ItemsList.Add(preProgrammed);

                // The local folder and the Simbox scenario folder are combined, and only
                // SimStore-flagged entries are kept. This tree is never shown; it only supplies
                // replacement paths to ReplaceConvertedItems.
                sublist = new DirectoryEntry("", Resources.ScenarioFolder_ConvertedLegacy);
                sublist.next = FolderManager.Get().GetCases(FolderManager.Get().GetLocalScenarioDirectory(), null, true);
                sublist.next.AddRange(FolderManager.Get().GetCases(SimboxManager.ScenarioFolder, null, true));
                var customs = removeItems(sublist, false);

                sublist = new DirectoryEntry("", Resources.ScenarioFolder_SimStore);
                sublist.next = GetSimStoreCases();

                // Points matching SimStore leaves at their converted copies before the folder is
                // added.
                ReplaceConvertedItems(sublist.next, customs);
                if (sublist.next != null && sublist.next.Count > 0)
                    ItemsList.Add(sublist);

                List<ManikinNameEnum> manikins;
                // Same lock rule as for recent patient cases, evaluated once for every patient
                // added below.
                var pregnancyModesLocked = (!((ConfigurationManager.AppSettings["enablePatientCasesForNon3GManikins"]
                                        == "true")
                                        || ((manikins = ManikinCapabilitiesModel.get().GetGroup("SimMan3GSpecies")) != null
                                        && manikins.Contains(SessionManager.get().ManikinType))));

                sublist = new DirectoryEntry("", Resources.ScenarioFolder_Physiological);
                sublist.next = new List<DirectoryEntry>();
                // A null patient list leaves the physiological folder empty, so it is not added.
                PatientDescription[] mList = NetClientManager.sGet().getPatients();
                if (mList != null)
                {
                    foreach (var patientdescription in mList)
                    {
                        if (LicenseManager.HasLicenseForPatient(patientdescription.licenseDescription, patientdescription.id, ScenarioCloudManager.Get()) 
                            || SimboxManager.GetPatientCase(patientdescription.id) != null)
                        {
                            AddPatient(patientdescription, sublist.next, pregnancyModesLocked);
                        }
                    }
                }
                if (sublist.next != null && sublist.next.Count > 0)
                    ItemsList.Add(sublist);
            }
            else
            {
                // add themes
                var sublist = new DirectoryEntry("", Resources.ScenarioFolder_Themes);
                // Themes mode: lists .thx.scx themes, then legacy .thm themes. A legacy theme is
                // hidden when a theme in the first folder has the same name without extension.
                sublist.next = FolderManager.Get().GetCases(FolderManager.Get().GetLocalThemesDirectory(null, true), ".thx.scx", true);
                var preProgrammed = removeItems(sublist, true);
                preProgrammed.niceName = Resources.ScenarioFolder_Themes;
                if (preProgrammed.next != null && preProgrammed.next.Count > 0)
                    ItemsList.Add(preProgrammed);

                // add legacy ones
                sublist = new DirectoryEntry("", Resources.ScenarioFolder_LegacyThemes);
                sublist.next = FolderManager.Get().GetCases(FolderManager.Get().GetLocalThemesDirectory(null, true), ".thm", false);
                // Matches are collected first and removed afterwards, because removing from
                // sublist.next inside the foreach over it would throw.
                var hideList = new List<DirectoryEntry>();
                foreach (var de in sublist.next)
                {
                    var name = Path.GetFileNameWithoutExtension(de.displayName);
                    if (FindNameWithoutExtension(preProgrammed, name))
                    {
                        hideList.Add(de);
                    }
                }
                foreach (var de in hideList)
                {
                    sublist.next.Remove(de);
                }

                if (sublist.next != null && sublist.next.Count > 0)
                    ItemsList.Add(sublist);
            }

            // Fills the cloud list. This must come after ItemsSimStore2020List is created above.
            UpdateList();

            // The first patient-case list opened in this process, unless forced, defaults to
            // showing only compatible entries, and that choice is saved.
            if (_firstLoadPatient && !isScenarioMode && !isForcedScenarios)
            {
                _firstLoadPatient = false;
                data.ShowOnlyCompatible = true;
                storeTreePreferences(isScenarioMode, data);
            }

            // This block and the next are mutually exclusive: this one needs neither forced
            // scenarios nor a cloud launch, and the next needs one of them.
            if (_firstLoadScenario & isScenarioMode && !isForcedScenarios 
                && !ScenarioCloudManager.Get().StartedApplicationFromScenarioCloud)
            {
                _firstLoadScenario = false;
                data.ShowOnlyCompatible = true;
                storeTreePreferences(isScenarioMode, data);
            }

            // On the first load after a cloud launch or with forced scenarios, and with no sync
            // running, the compatibility filter is turned off. With forced scenarios the saved
            // selection is also dropped, so SelectFirstIfNoneSelected can pick the first forced
            // entry.
            if (_firstLoadScenario & (ScenarioCloudManager.Get().StartedApplicationFromScenarioCloud | isForcedScenarios)
                && !ScenarioCloudManager.Get()._SyncInProgress)
            {
                _firstLoadScenario = false;
                data.ShowOnlyCompatible = false;

                if (CustomScenarioFilter.ForcedScenarios.Count > 0)
                {
                    data.SelectedScenario = null;
                    data.SelectedScenarioInCollection = null;
                    DirectoryEntry.selected = null;
                    DirectoryEntry.selectedScenarioInCollection = null;
                }

                storeTreePreferences(isScenarioMode, data);
            }

            // Empty lists give bindings and getExpandedState non-null lists until the queued pass
            // replaces them.
            FilteredList = new List<DirectoryEntry>();
            FilteredSimStore2020List = new List<DirectoryEntry>();
            RecentlyUsedFiltered = new List<DirectoryEntry>();

            // Reuses the filter text of the last completed pass, which is null on first use.
            SetFilter(lastFilterInfo.Filter, data);

            return data;
        }

        /// <summary>
        /// Adds folder names to auto-expand for the current manikin: its translated type name,
        /// "Pregnant" when pregnant, and a family folder for baby, newborn and maternity models.
        /// Every readTreePreferences path calls this, so these folders open on each load.
        /// </summary>
        static internal void ExpandRelevantFolders(ExpandedFolders folders)
        {
            var sm = SessionManager.get();
            folders.Add(UnifiedTranslation.Translator.Translate("ManikinNameEnum_" + sm.ManikinType.ToString()));
            if (sm.ManikinIsPregnant)
                folders.Add("Pregnant");
            switch (sm.ManikinType)
            {
                case ManikinNameEnum.SimBaby:
                    folders.Add("Baby");
                    break;
                case ManikinNameEnum.SimNewB:
                case ManikinNameEnum.SimNewB_Preemie:
                    folders.Add("Newborn");
                    break;
                case ManikinNameEnum.SimMom:
                case ManikinNameEnum.SimMom_Ruth:
                case ManikinNameEnum.SimMom_Ultrasound:
                    folders.Add("Maternity");
                    break;
            }
        }

        /// <summary>
        /// Empties the visible cloud list. Unless a sign-in is running, it also shows the
        /// signed-out name and the sign-in button.
        /// </summary>
        public void ClearSimStoreScenarioListOnChange()
        {
            if (FilteredSimStore2020List != null)
            {
                FilteredSimStore2020List.Clear();
                FilteredSimStore2020List = new List<DirectoryEntry>();
                NotifyPropertyChanged("FilteredSimStore2020List");
            }

            if (!_isSigningInProgress)
            {
                SimStore2020DisplayName = Resources.SimStore2020_UserNotLoggedIn;
                NotifyPropertyChanged("SimStore2020DisplayName");
                IsSignInButtonVisible = true;
            }
        }

        /// <summary>
        /// Formats the percentage into LastSyncText. The setter then marks IsSyncing if the
        /// formatted text contains '%'.
        /// </summary>
        public void UpdateSync(int progress)
        {
            LastSyncText = string.Format(Resources.SimStore2020_SyncProgress_Format, progress);
        }

        public void UpdateList()
        {
            UpdateSimStore2020Scenarios();
        }

        /// <summary>
        /// Shows time since the last sync in whole minutes. Example: 90 seconds truncates to 1 and
        /// uses the singular text; 30 minutes uses the format string. Negative values or more than
        /// 60 minutes clear the text. When signed out, the text is cleared unless a sign-in is in
        /// progress.
        /// </summary>
        public void UpdateTick()
        {
            var manager = ScenarioCloudManager.Get();
            if (manager.IsLoggedIn)
            {
                var ss20_1 = (DateTime.Now - manager.LastSynched);
                var minutes = (int)ss20_1.TotalMinutes;

                if (minutes < 0 || minutes > 60)
                {
                    LastSyncText = "";
                    return;
                }

                LastSyncText = minutes == 1
                    ? Resources.SimStore2020_Updated_1_minute_ago
                    : string.Format(Resources.SimStore2020_Updated_x_minutes_ago_format, minutes);
            }
            else if (!_isSigningInProgress)
            {
                LastSyncText = "";
            }
        }

        /// <summary>
        /// Falls back to the not-logged-in text when the cloud returns no display name.
        /// </summary>
        public void UpdateLoggedInUserName()
        {
            var ss20 = ScenarioCloudManager.Get();
            SimStore2020DisplayName = ss20.GetUserDisplayName();
            if (string.IsNullOrEmpty(SimStore2020DisplayName))
                SimStore2020DisplayName = Resources.SimStore2020_UserNotLoggedIn;
            NotifyPropertyChanged("SimStore2020DisplayName");
        }

        /// <summary>
        /// Merges the current cloud collections into ItemsSimStore2020List in place, so existing
        /// collection entries are kept, then removes collections the cloud no longer returns. When
        /// signed out it leaves the list untouched and only shows the sign-in button. An empty or
        /// missing collection set clears the list.
        /// </summary>
        private void UpdateSimStore2020Scenarios()
        {
            var manager = ScenarioCloudManager.Get();
            UpdateLoggedInUserName();
            var isForcingScenarios = CustomScenarioFilter.ForcedScenarios != null && CustomScenarioFilter.ForcedScenarios.Count > 0;

            if (!manager.IsLoggedIn)
            {
                IsSignInButtonVisible = true;
                IsSimStore2020Visible = true;

                return;
            }
            else
            {
                IsSignInButtonVisible = false;
            }

            UpdateTick();

            var cols = ScenarioCloudManager.Get().GetCollections();

            if (cols == null || cols.Collections == null || cols.Collections.Count == 0)
            {
                ItemsSimStore2020List.Clear();
                IsSimStore2020Visible = true;
                return;
            }
            foreach (var collection in cols.Collections)
            {
                AddSimStore2020Collection(manager, collection, isForcingScenarios);
            }
            // Stepping i back after RemoveAt keeps the next element from being skipped.
            for (int i = 0; i < ItemsSimStore2020List.Count; i++)
            {
                var entry = ItemsSimStore2020List[i];
                if(!(cols.Collections?.Any(item => item._id == entry.path) ?? false))
                {
                    //template collection deleted, removing DE from the list
                    ItemsSimStore2020List.RemoveAt(i);
                    i--;
                }
            }
                IsSimStore2020Visible = true;
        }

        /// <summary>
        /// Decides by substring on the lower-cased path whether a cloud file fits the current mode.
        /// Example: "x.patientcase" in themes mode returns false, while "x.thx.scx" is accepted in
        /// both modes. Forced lists accept everything.
        /// </summary>
        private static bool MayAttachScenario(bool isForcingScenarios, bool isScenarioMode, string scenarioPath)
        {
            if (isForcingScenarios)
            {
                return true; // this is a forced list, lets not look at it
            }
            var path = scenarioPath.ToLowerInvariant();

            if (path.Contains(".scx") & isScenarioMode)
            {
                return true;
            }

            if (path.Contains(".patientcase") & isScenarioMode)
            {
                return true;
            }

            if (path.Contains(".thx") && !isScenarioMode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds or updates the entry for one downloaded cloud scenario, keyed by its file path.
        /// Lock checks overwrite each other in order, so the last applicable one wins: patient-case
        /// or not-downloaded, then licence, then expiry. The final lock is copied onto recent
        /// entries with the same path.
        /// </summary>
        private void AddSimStore2020ScenarioEntry(ScenarioCloudManager manager, CollectionSimplified collection,
            ScenarioSimplified scenario, DirectoryEntry dirEntry,
            string scenarioFileFolder, string firstAttachedScenario)
        {
            var scenarioDisplayName = scenario.name.getLanguageString(Translator.SpecificLocale);
            if (String.IsNullOrEmpty(scenarioDisplayName))
                scenarioDisplayName = scenario._id;
            var ssde = AddOrUpdateListItem(dirEntry.next, new DirectoryEntry(firstAttachedScenario, scenarioDisplayName, collection._id));
            ssde.isSimStore2020 = true;
            ssde.isPatientCaseMode = false;
            ssde.relativePath = scenarioFileFolder;
            ssde.compatibleManikins = GetCompatibleManikins(ssde);

            // A patient-case file is re-keyed by its patient id, which matches how recents and
            // physiological entries identify patient cases.
            if (File.Exists(firstAttachedScenario) && firstAttachedScenario.ToLowerInvariant().Contains(".patientcase"))
            {
                ssde.isPatientCaseMode = true;
                string patientId = manager.FindPatientByFile(firstAttachedScenario);
                ssde.path = patientId;

                List<ManikinNameEnum> manikins;
				
                if (!((ConfigurationManager.AppSettings["enablePatientCasesForNon3GManikins"] == "true")
                      || ((manikins = ManikinCapabilitiesModel.get().GetGroup("SimMan3GSpecies")) != null
                          && manikins.Contains(SessionManager.get().ManikinType))))
                {
                    ssde.lockState = DirectoryEntryLockEnum.LockedNotAvailablePC;
                }
            }
            else if (!WindowsLongFilenames.Exists(firstAttachedScenario))
            {
                ssde.lockState = DirectoryEntryLockEnum.NotDownloaded;
            }

            if (!manager.IsLicenseValidForScenario(scenario))
            {
                ssde.lockState = DirectoryEntryLockEnum.LockedNotAvailableSC;
            }

            // The expiry lock applies only with an end date and at most 30 days left. Example:
            // noOfDays 12 gives LockedHasExpiryDateNotExpired, -1 gives
            // LockedHasExpiryDateHasExpired, and 45 adds no expiry lock.
            var collectionHasLimitedDays = scenario.scenarioEndDate != null && !(30 < scenario.noOfDays);

            if(collectionHasLimitedDays && 0 <= scenario.noOfDays)
            {
                ssde.lockState = DirectoryEntryLockEnum.LockedHasExpiryDateNotExpired;
            }

            if (collectionHasLimitedDays && 0 > scenario.noOfDays)
            {
                ssde.lockState = DirectoryEntryLockEnum.LockedHasExpiryDateHasExpired;
            }

            ssde.scenarioId = scenario._id;
            UpdateRecentlyUsedLock(ssde);
        }

        /// <summary>
        /// Every recent entry with the same path gets the cloud lock state and scenario id, so
        /// recents reflect licence and expiry.
        /// </summary>
        private void UpdateRecentlyUsedLock(DirectoryEntry newEntry)
        {
            foreach (DirectoryEntry de in RecentlyUsed)
            {
                if (de.path == newEntry.path)
                {
                    de.lockState = newEntry.lockState;
                    de.scenarioId = newEntry.scenarioId;
                }
            }
        }

        /// <summary>
        /// Returns true only when a scenario entry was added. Without a local file, a Locked
        /// placeholder keyed by the scenario id is added and false returned. The folder name is the
        /// second-to-last path segment, e.g. "...\Coll\s.scx" gives "Coll". Any exception is logged
        /// and counts as false.
        /// </summary>
        private bool TryAddSimStore2020Scenario(ScenarioCloudManager manager,
            CollectionSimplified collection, ScenarioSimplified scenario, 
            bool isForcingScenarios, DirectoryEntry dirEntry)
        {
            try
            {
                var scenarioFile = manager.FindScenarioFile(scenario);
                var splitted = scenarioFile?.Split(new char[] { '\\' });
                string scenarioFileFolder = null;
                if (splitted != null)
                {
                    scenarioFileFolder = splitted[splitted.Length - 2];
                }

                if (scenarioFile == null)
                {
                    var ssde = AddOrUpdateListItem(dirEntry.next, new DirectoryEntry(scenario._id, scenario.name.getLanguageString(Translator.SpecificLocale), null));
                    ssde.lockState = DirectoryEntryLockEnum.Locked;
                    ssde.isSimStore2020 = true;

                    return false;
                }

                if (!MayAttachScenario(isForcingScenarios, _isScenarioMode, scenarioFile))
                {
                    return false;
                }

                AddSimStore2020ScenarioEntry(manager, collection, scenario, dirEntry,
                    scenarioFileFolder, scenarioFile);
                return true;
            }
            catch (Exception err)
            {
                Log.Error(err, "Error building scenario tree");
            }
            return false;
        }

        /// <summary>
        /// Collections without scenarios are skipped, so no entry is created or refreshed for them.
        /// The children list is replaced on every refresh, so scenario entries are rebuilt, while
        /// the collection entry object is reused.
        /// </summary>
        private void AddSimStore2020Collection(ScenarioCloudManager manager, CollectionSimplified collection, bool isForcingScenarios)
        {
            if ((collection.scenarios?.Count ?? 0) == 0)
                return;

            var ssde = AddOrUpdateListItem(ItemsSimStore2020List, new DirectoryEntry(collection._id, collection.name, false));
            ssde.isSimStore2020 = true;
            ssde.next = new List<DirectoryEntry>();

            if (collection.scenarios != null)
            {
                foreach (ScenarioSimplified scenario in collection.scenarios)
                {
                    TryAddSimStore2020Scenario(manager, collection, scenario, isForcingScenarios,
                        ssde);
                }
            }

            // Stepping i back after RemoveAt keeps the next element from being checked twice or
            // skipped.
            for (int i = 0; i < ssde.next.Count; i++)
            {
                DirectoryEntry entry = ssde.next[i];
                if (!IsEntryInCollection(manager, collection, entry))
                {
                    ssde.next.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// An entry belongs to the collection if its path equals a scenario's id, its local file
        /// path, or the patient id found for that file. FindScenarioFile runs for every scenario on
        /// each call.
        /// </summary>
        private static bool IsEntryInCollection(ScenarioCloudManager manager, CollectionSimplified collection, DirectoryEntry entry)
        {
            foreach (var scenario in collection.scenarios)
            {
                string scenarioFile = manager.FindScenarioFile(scenario);
                if (entry.path == scenario._id)
                {
                    return true;
                }
                if (scenarioFile != null)
                {
                    //id of a scenario or patientCase
                    if ((entry.path == scenarioFile) || (entry.path == scenario._id) || (entry.path == manager.FindPatientByFile(scenarioFile)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches by path anywhere in the tree. On a hit, only niceName, path and relativePath are
        /// copied, so lock state and children of the existing object survive. The live object is
        /// returned for the caller to change further.
        /// </summary>
        private DirectoryEntry AddOrUpdateListItem(List<DirectoryEntry> list, DirectoryEntry newEntry)
        {
            var old = FindEntryRecursively(list, newEntry);
            if (old != null)
            {
                // update it
                old.niceName = newEntry.niceName;
                old.path = newEntry.path;
                old.relativePath = newEntry.relativePath;
                return old;
            }
            list.Add(newEntry);
            return newEntry;
        }

        /// <summary>
        /// Checks all direct children before descending, so a match nearer the top wins over a
        /// deeper one with the same path. Returns null when nothing matches.
        /// </summary>
        internal DirectoryEntry FindEntryRecursively(List<DirectoryEntry> list, DirectoryEntry entryToFind)
        {
            foreach (var l in list)
            {
                if (l.path == entryToFind.path)
                    return l;
            }
            foreach (var l in list)
            {
                if (l.next != null && l.next.Count > 0)
                {
                    var entry = FindEntryRecursively(l.next, entryToFind);
                    if (entry != null)
                        return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Saves expansion as currently shown in the filtered trees. RecentFiles is nulled while
        /// empty so XmlSerializer writes no element for it, then replaced with a new empty list so
        /// callers can keep adding to it.
        /// </summary>
        public void PersistPreferences(bool isScenarioMode, SelectScenarioPersistedData data)
        {
            var expandedState = new List<string>();
            getExpandedState(expandedState, FilteredList);
            getExpandedState(expandedState, FilteredSimStore2020List);

            data.ExpandedFolders = new ExpandedFolders();
            data.ExpandedFolders.AddRange(expandedState);

            if (data.RecentFiles.Count == 0)
                data.RecentFiles = null;
            storeTreePreferences(isScenarioMode, data);
            data.RecentFiles = new List<RecentFile>();
        }

        /// <summary>
        /// Depth-first: with nothing selected, selects the entry whose path equals the first forced
        /// scenario, ignoring case, and saves that choice. Once a match sets
        /// DirectoryEntry.selected, later branches no longer match.
        /// </summary>
        private void SelectFirstIfNoneSelected(DirectoryEntry folder)
        {
            if (DirectoryEntry.selected == null
                && CustomScenarioFilter.ForcedScenarios.Count > 0
                && string.Compare(folder.path, CustomScenarioFilter.ForcedScenarios[0], true,
                    CultureInfo.InvariantCulture) == 0)
            {
                var relativePath = folder?.relativePath;
                var name = folder?.niceName;
                // Example: relativePath "Coll" and niceName "Case A" give "Coll\Case A". Without a
                // relative path the bare name is stored.
                string path = ((relativePath != null) ? Path.Combine(relativePath, name) : name);
                DirectoryEntry.selected = path;
                DirectoryEntry.selectedScenarioInCollection = folder?.collectionId;
                var persisted_data = GetPersistedPreferences(_isScenarioMode);
                persisted_data.SelectedScenario = path;
                storeTreePreferences(_isScenarioMode, persisted_data);
                return;
            }

            if (folder.next != null)
            {
                foreach (var subFolder in folder.next)
                {
                    SelectFirstIfNoneSelected(subFolder);
                }
            }
        }

        /// <summary>
        /// Returns whether the folder or any descendant matches the selection. Only the first child
        /// branch that matches is followed, and that child, which may be the leaf itself, is
        /// expanded on the way back up. The flag around the write makes setFilterCb skip saving and
        /// refiltering.
        /// </summary>
        private bool ExpandIfWithin(DirectoryEntry folder, string selectedName, string filter)
        {
            if (folder.next == null || selectedName == null)
            {
                return IsSearchMatch(folder, selectedName, filter);
            }

            foreach (var subFolder in folder.next)
            {
                if (ExpandIfWithin(subFolder, selectedName, filter))
                {
                    // we are the one to expand, make sure the change of IsExpanded on non-expanded folders is written to file
                    _explicitIsExpandedSet = true;
                    subFolder.IsExpanded = true;
                    _explicitIsExpandedSet = false;
                    return true;
                }
            }
            return IsSearchMatch(folder, selectedName, filter);
        }

        /// <summary>
        /// Compares the trimmed, lower-cased entry name with the last backslash segment of the
        /// selection, with and without its last extension. Example: "Folder\Case.scx" matches an
        /// entry named "Case". An active filter must also occur in the entry name, or there is no
        /// match.
        /// </summary>
        internal static bool IsSearchMatch(DirectoryEntry entry, string selectedName, string filter)
        {
            if (selectedName == null || entry?.niceName == null)
            {
                return false;
            }

			var looking_for = selectedName.Trim().ToLowerInvariant();

            if (looking_for.Contains("\\"))
            {
                looking_for = looking_for.Substring(looking_for.LastIndexOf("\\") + 1);
            }

			var looking_for_without_extension = looking_for;

            if (looking_for_without_extension.Contains("."))
            {
                looking_for_without_extension =
                    looking_for_without_extension.Substring(0, looking_for_without_extension.LastIndexOf("."));
            }

			var entryName = entry.niceName.Trim().ToLowerInvariant();

            var filterHasNoEffect = string.IsNullOrEmpty(filter) || entryName.Contains(filter.ToLowerInvariant());
             
            return (looking_for.Equals(entryName) || looking_for_without_extension.Equals(entryName)) && filterHasNoEffect;
        }

        /// <summary>
        /// Depth-first search comparing names without extension, case-sensitively.
        /// </summary>
        private bool FindNameWithoutExtension(DirectoryEntry folder, string filenameWithoutExtension)
        {
            if (folder.next == null)
                return false;

            foreach (var subFolder in folder.next)
            {
                var name = Path.GetFileNameWithoutExtension(subFolder.displayName);
                if (filenameWithoutExtension.Equals(name))
                {
                    return true;
                }
                if (subFolder.next != null)
                {
                    var b = FindNameWithoutExtension(subFolder, filenameWithoutExtension);
                    if (b)
                        return b;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks to every leaf of the SimStore tree and asks ReplaceConvertedItem to search the
        /// whole converted tree for it.
        /// </summary>
        private void ReplaceConvertedItems(List<DirectoryEntry> entriesToRemoveFrom, DirectoryEntry convertedEntries)
        {
            foreach (var de in entriesToRemoveFrom)
            {
                if (de.next != null && de.next.Count > 0)
                    ReplaceConvertedItems(de.next, convertedEntries);
                else
                    ReplaceConvertedItem(entriesToRemoveFrom, de, convertedEntries);
            }
        }

        /// <summary>
        /// A converted entry replaces a leaf when the leaf's name without extension starts with the
        /// converted name without extension and the leaf is not a .scx file. The leaf then takes
        /// the converted path and relative path, and stays in its place in the tree.
        /// </summary>
        private void ReplaceConvertedItem(List<DirectoryEntry> entriesToRemoveFrom, DirectoryEntry currentEntry, DirectoryEntry convertedEntry)
        {
            var defaultFilename = Path.GetFileNameWithoutExtension(convertedEntry.path);
            var convertedFilename = Path.GetFileNameWithoutExtension(currentEntry.path);
            if (defaultFilename != null && convertedFilename != null
                && convertedFilename.StartsWith(defaultFilename) && !currentEntry.path.ToLower().EndsWith(".scx"))
            {
                // if we find the converted one in the default folder change the datas to the default folder we already got
                currentEntry.path = convertedEntry.path;
                currentEntry.relativePath = convertedEntry.relativePath;
                return;
            }
            if (convertedEntry.next != null && convertedEntry.next.Count > 0)
            {
                foreach (var de in convertedEntry.next)
                {
                    ReplaceConvertedItem(entriesToRemoveFrom, currentEntry, de);
                }
            }
        }

        /// <summary>
        /// Copies the tree, keeping every folder (even one left empty) and only the leaves whose
        /// isSimStore flag differs from removeSimStoreScenarios. The caller sets the root's
        /// niceName.
        /// </summary>
        private DirectoryEntry removeItems(DirectoryEntry sublist, bool removeSimStoreScenarios)
        {
            var res = new DirectoryEntry();
            DoSomething(sublist, res, removeSimStoreScenarios);

            return res;
        }

        /// <summary>
        /// res.next is created only when origin has at least one child. An origin with no children
        /// therefore leaves res.next null, which callers test for.
        /// </summary>
        private void DoSomething(DirectoryEntry origin, DirectoryEntry res, bool removeSimStoreScenarios)
        {
            if (origin == null || origin.next == null)
            {
                return;
            }
            foreach (var entry in origin.next)
            {
                if (res.next == null)
                    res.next = new List<DirectoryEntry>();
                if (entry.isFolder)
                {
                    var de = entry.Clone(true);
                    de.next = new List<DirectoryEntry>();
                    res.next.Add(de);
                    de = res.next.Last();
                    DoSomething(entry, de, removeSimStoreScenarios);
                }
                else if (entry.isSimStore != removeSimStoreScenarios)
                {
                    var de = entry.Clone(false);
                    res.next.Add(de);
                }
            }
        }

        /// <summary>
        /// Places the patient under a group node keyed "package|group". The same group name from
        /// two packages gives two separate nodes with the same translated name.
        /// </summary>
        private void AddPatient(PatientDescription patient, List<DirectoryEntry> sublist, bool locked)
        {
            var packageName = LicenseManager.GetPackageNameFromFileName(patient.binaryFileName);
            var name = Translator.patientNameTranslate(patient.name) + " - " + Translator.patientShortDescriptionTranslate(patient.shortDescription);
            if (Translator.Locale == "ko")
            {
                if (name.EndsWith("Ventricular Fibrillation"))
                {
                    name = Translator.patientNameTranslate(patient.name) + " - " + Translator.gettextTranslate("PatientCase: Ventricular Fibrillation");
                }
            }
            var newEntry = new DirectoryEntry()
            {
                path = patient.id,
                niceName = name,
                isPatientCaseMode = true
            };
            if (locked)
                newEntry.lockState = DirectoryEntryLockEnum.LockedNotAvailablePC;
            var groupName = Translator.patientGroupTranslate(patient.group);
            var groupNodeName = packageName + "|" + patient.group;
            var groupEntry = sublist.FirstOrDefault(x => x.path == groupNodeName);
            if (groupEntry == null)
            {
                groupEntry = new DirectoryEntry()
                {
                    path = groupNodeName, niceName = groupName
                };
                groupEntry.next = new List<DirectoryEntry>();
                sublist.Add(groupEntry);
            }
            groupEntry.next.Add(newEntry);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the caller's thread, which is the thread-pool worker when called from the
        /// filter pass.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Builds one folder per non-empty group name, in SortedList key order, then appends the
        /// ungrouped scenarios at the top level. Each group pass scans the full scenario list.
        /// </summary>
        public List<DirectoryEntry> GetSimStoreCases()
        {
            var entries = new List<DirectoryEntry>();
            var scenarios = SimboxManager.GetScenarios();

            var groups = new SortedList<string, int>();

            foreach (var si in scenarios)
            {
                if (!groups.ContainsKey(si.group))
                    groups.Add(si.group, 0);
            }

            foreach (string groupName in groups.Keys)
            {
                if (groupName != "")
                {
                    var de = new DirectoryEntry("", groupName, true);
                    entries.Add(de);
                    de.next = new List<DirectoryEntry>();

                    foreach (var sim in scenarios)
                    {
                        if (sim.group == groupName)
                        {
                            de.next.Add(new DirectoryEntry(sim.scenarioFilenameOnDisk, sim.name, true));
                        }
                    }
                }
            }

            foreach (var simb in scenarios)
            {
                if (simb.group == "")
                {
                    entries.Add(new DirectoryEntry(simb.scenarioFilenameOnDisk, simb.name, true));
                }
            }

            return entries;
        }

        public List<string> GetCurrentExpandedState()
        {
            var expandedState = new List<string>();
            getExpandedState(expandedState, FilteredList);
            getExpandedState(expandedState, FilteredSimStore2020List);
            return expandedState;
        }

        public SelectScenarioPersistedData GetPersistedPreferences(bool isScenarioMode)
        {
            return readTreePreferences(isScenarioMode);
        }

        /// <summary>
        /// Each mode and manikin type has its own preferences file. With no file, the defaults are
        /// an expanded Themes folder and "Healthy patient" selected. An unreadable file gives empty
        /// defaults. Every path then adds the manikin's relevant folders.
        /// </summary>
        private SelectScenarioPersistedData readTreePreferences(bool isScenarioMode)
        {
            var data = new SelectScenarioPersistedData();
            var casesSelectionFile = FolderManager.Get().GetCaseSelectionFile(isScenarioMode,
                ManikinTypeManager.GetManikinTypeName(SessionManager.get().ManikinType));
            if (!File.Exists(casesSelectionFile))
            {
                data.ExpandedFolders.Add(Resources.ScenarioFolder_Themes);
                data.SelectedScenario = "Healthy patient";
                ExpandRelevantFolders(data.ExpandedFolders);
                return data;
            }

            try
            {
                var serializer = new XmlSerializer(typeof(SelectScenarioPersistedData));
                using (var file = File.OpenRead(casesSelectionFile))
                {
                    data = (SelectScenarioPersistedData)serializer.Deserialize(file);
                }
            }
            catch (Exception)
            {
                // If we couldn't read the tree preferences, lets create a new object.
                data = new SelectScenarioPersistedData();
                ExpandRelevantFolders(data.ExpandedFolders);
                return data;
            }
            ExpandRelevantFolders(data.ExpandedFolders);
            return data;
        }

        /// <summary>
        /// Overwrites the file. Errors are reported to ClientWarningManager and not rethrown, so
        /// callers continue even if saving failed.
        /// </summary>
        private void storeTreePreferences(bool isScenarioMode, SelectScenarioPersistedData data)
        {
            try
            {
                var fileName = FolderManager.Get().GetCaseSelectionFile(isScenarioMode,
                    ManikinTypeManager.GetManikinTypeName(SessionManager.get().ManikinType));

                var serializer = new XmlSerializer(typeof(SelectScenarioPersistedData));
                using (var tw = File.CreateText(fileName))
                {
                    serializer.Serialize(tw, data);
                }
            }
            catch (Exception err)
            {
                ClientWarningManager.get().reportException(err, "CaseBaseForm.StoreTreePreferences " + err.Message);
            }
        }

        /// <summary>
        /// Keys folders the same way getExpandedState does: displayName for entries marked as
        /// duplicates, niceName otherwise. The flag keeps each IsExpanded write from being saved
        /// back through setFilterCb.
        /// </summary>
        private void restoreExpandedState(List<string> expandedState, List<DirectoryEntry> list)
        {
            list.ForEach(directoryEntry =>
            {
                if (directoryEntry.isFolder)
                {
                    _explicitIsExpandedSet = true;
                    directoryEntry.IsExpanded =
                        expandedState.Contains(directoryEntry.includePathInName ? directoryEntry.displayName : directoryEntry.niceName);
                    _explicitIsExpandedSet = false;

                    restoreExpandedState(expandedState, directoryEntry.next);
                }
            });
        }

        /// <summary>
        /// Descends into every folder, expanded or not, so expanded folders inside collapsed
        /// parents are also recorded.
        /// </summary>
        private void getExpandedState(List<string> expandedState, List<DirectoryEntry> list)
        {
            list.ForEach(directoryEntry =>
            {
                if (directoryEntry.isFolder)
                {
                    if (directoryEntry.IsExpanded)
                    {
                        expandedState.Add(directoryEntry.includePathInName ? directoryEntry.displayName : directoryEntry.niceName);
                    }
                    getExpandedState(expandedState, directoryEntry.next);
                }
            });
        }

        /// <summary>
        /// Returns at once. Results arrive through PropertyChanged and SetFilterDone from a pool
        /// thread. Queued passes run one at a time under the lock, and the one that runs last
        /// decides the lists.
        /// </summary>
        public void SetFilter(string filter, SelectScenarioPersistedData data)
        {
            cancelSetFilter = false;

            ThreadPool.QueueUserWorkItem(SetFilter, new FilterInfo
            {
                Filter = filter,
                ExpandedState = data.ExpandedFolders,
                SelectedScenario = data.SelectedScenario,
                SelectedCollection = data.SelectedScenarioInCollection,
                ShowOnlyCompatible = data.ShowOnlyCompatible,
            });
        }

        private void SetFilter(object state)
        {
            lock (sync)
            {
                // Cleared and then refilled with the path of every leaf that passes this filter
                // pass.
                CustomScenarioFilter.FoundScenarios.Clear();

                lastFilterInfo = state as FilterInfo;
                string filter = ((FilterInfo) state).Filter;
                var expandedState = ((FilterInfo)state).ExpandedState;
                var selectedScenario = ((FilterInfo)state).SelectedScenario;
                var selectedCollection = ((FilterInfo)state).SelectedCollection;
                var showOnlyCompatible = ((FilterInfo)state).ShowOnlyCompatible;

                // Compatibility lists are recomputed only when requested. A cancelled pass leaves
                // compatibleManikinsInfoValid unchanged, so a first cancelled pass disables the
                // compatibility filter for this pass.
                if (showOnlyCompatible)
                {
                    AddCompatibleManikinsInfo(ItemsList);
                    AddCompatibleManikinsInfo(ItemsSimStore2020List);
                    if (!cancelSetFilter)
                        compatibleManikinsInfoValid = true;
                }

                // Without saved expansion, the expansion shown by the previous pass is carried
                // over.
                if (expandedState == null)
                {
                    expandedState = new List<string>();
                    getExpandedState(expandedState, FilteredList);
                    getExpandedState(expandedState, FilteredSimStore2020List);
                }
                if (selectedScenario == null)
                {
                    selectedScenario = DirectoryEntry.selected;
                }

                FilteredList = new List<DirectoryEntry>();
                FilteredSimStore2020List = new List<DirectoryEntry>();
                RecentlyUsedFiltered = new List<DirectoryEntry>();

                SetFilter(filter, ItemsList, FilteredList, showOnlyCompatible && compatibleManikinsInfoValid);
                SetFilter(filter, RecentlyUsed, RecentlyUsedFiltered, showOnlyCompatible && compatibleManikinsInfoValid);
                // While signed out, the cloud list stays empty and HasAnyScenarioCloudContent is
                // false.
                if (ScenarioCloudManager.Get().IsLoggedIn)
                {
                    SetFilter(filter, ItemsSimStore2020List, FilteredSimStore2020List, showOnlyCompatible && compatibleManikinsInfoValid);
                }

                this.HasAnyRecentlyUsed = this.RecentlyUsedFiltered.Count > 0;
                this.HasAnyLocalContent = this.FilteredList.Count > 0;
                this.HasAnyScenarioCloudContent = this.FilteredSimStore2020List.Count > 0;

                NotifyPropertyChanged("HasAnyRecentlyUsed");
                NotifyPropertyChanged("HasAnyLocalContent");
                NotifyPropertyChanged("HasAnyScenarioCloudContent");

                restoreExpandedState(expandedState, FilteredList);
                restoreExpandedState(expandedState, FilteredSimStore2020List);

                DirectoryEntry.selected = selectedScenario;
                DirectoryEntry.selectedScenarioInCollection = selectedCollection;

                bool selectedScenarioMatches = false;

                foreach (DirectoryEntry folder in FilteredList)
                {
                    folder.RefreshSelection(null);
                }
                foreach (DirectoryEntry folder in FilteredSimStore2020List)
                {
                    folder.RefreshSelection(selectedScenario);
                }
                foreach (DirectoryEntry folder in RecentlyUsedFiltered)
                {
                    folder.RefreshSelection(null);
                }

                foreach (var folder in FilteredSimStore2020List)
                    SelectFirstIfNoneSelected(folder);
                foreach (var folder in FilteredList)
                    SelectFirstIfNoneSelected(folder);

                // The non-short-circuit `|` makes every tree get walked, so matching branches are
                // expanded in all three trees, not just the first.
                foreach (var folder in FilteredList)
                    selectedScenarioMatches = selectedScenarioMatches | ExpandIfWithin(folder, selectedScenario, filter);
                foreach (var folder in FilteredSimStore2020List)
                    selectedScenarioMatches = selectedScenarioMatches | ExpandIfWithin(folder, selectedScenario, filter);
                foreach (var folder in RecentlyUsedFiltered)
                    selectedScenarioMatches = selectedScenarioMatches | ExpandIfWithin(folder, selectedScenario, filter);

                // A selection hidden by the filter is dropped.
                if (!selectedScenarioMatches)
                    DirectoryEntry.selected = null;

                // With forced scenarios, every top-level folder of both trees is opened so the
                // forced entries are visible.
                if(CustomScenarioFilter.ForcedScenarios != null && CustomScenarioFilter.ForcedScenarios.Count > 0)
                {
                    foreach (var folder in FilteredList)
                    {
                        _explicitIsExpandedSet = true;
                        folder.IsExpanded = true;
                        _explicitIsExpandedSet = false;
                    }
                    foreach (var folder in FilteredSimStore2020List)
                    {
                        _explicitIsExpandedSet = true;
                        folder.IsExpanded = true;
                        _explicitIsExpandedSet = false;
                    }
                }

                FilteredList.Sort();
                foreach (var f in FilteredList)
                {
                    f.Sort();
                }
                if (FilteredList.Count == 1 && FilteredList[0].displayName != Resources.ScenarioFolder_Physiological)
                {
                    FilteredList[0].IsContainerVisible = false;
                }

                NotifyPropertyChanged("FilteredList");
                NotifyPropertyChanged("FilteredSimStore2020List");
                NotifyPropertyChanged("RecentlyUsedFiltered");
                NotifyPropertyChanged("ShowRecentlyUsed");
                NotifyPropertyChanged("SelectedScenario");
            }

            // Raised after the lock is released, on the worker thread.
            if (SetFilterDone != null)
                SetFilterDone(this, new SetFilterEventArgs(compatibleManikinsInfoValid));
        }

        /// <summary>
        /// True when name2 occurs in name1, ignoring case, after GUID-shaped suffixes in both are
        /// masked. Differing GUIDs therefore do not prevent a match.
        /// </summary>
        public static bool IsSameName(string name1, string name2)
        {
            string filterA = ReplaceGUIDWithStars(name1);
            string filterB = ReplaceGUIDWithStars(name2);
            if (filterA.IndexOf(filterB, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Masks the characters after the last '.' when dashes sit at offsets 9, 14, 19 and 24 from
        /// it. Example: "scn.aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee" becomes
        /// "scn.********-****-****-****-************". With no dot or the dashes elsewhere, the
        /// name is returned unchanged.
        /// </summary>
        public static string ReplaceGUIDWithStars(string name)
        {
            // match ".********-****-****-****-************"
            if (!name.Contains("."))
                return name;
            var ix = name.LastIndexOf(".");
            if (name.Length < ix + 36)
                return name;
            if (name[ix + 9] != '-' || name[ix + 14] != '-' || name[ix + 19] != '-' || name[ix + 24] != '-')
                return name;

			var builder = new StringBuilder(name);
            for (int i = ix + 1; i < ix + 9; i++)
                builder[i] = '*';
            for (int i = ix + 9 + 1; i < ix + 14; i++)
                builder[i] = '*';
            for (int i = ix + 14 + 1; i < ix + 19; i++)
                builder[i] = '*';
            for (int i = ix + 19 + 1; i < ix + 24; i++)
                builder[i] = '*';
            for (int i = ix + 24 + 1; i < ix + 37; i++)
                builder[i] = '*';
            return builder.ToString();
        }

        /// <summary>
        /// A leaf passes if it is forced, or no forced list exists and the filter text occurs in
        /// its name (ignoring case) and it is compatible. A missing or empty compatibility list
        /// counts as compatible. Leaves are added as the same objects, while folders are rebuilt
        /// with only path, name and surviving children. Folders left empty are dropped.
        /// </summary>
        private void SetFilter(string filter, List<DirectoryEntry> list, List<DirectoryEntry> filteredList, bool showOnlyCompatible)
        {
            list.ForEach(d =>
            {
                try
                {
                    if (d.next == null)
                    {
                        bool forced = false;
                        foreach (var fh in CustomScenarioFilter.ForcedScenarios)
                        {
                            if (string.Compare(d.path, fh, true, CultureInfo.InvariantCulture) == 0)
                            {
                                forced = true;
                                break;
                            }
                        }

                        if ((CustomScenarioFilter.ForcedScenarios.Count == 0 || forced)
                            && (string.IsNullOrEmpty(filter) || d.niceName.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                            && (forced
                                || !showOnlyCompatible
                                || d.compatibleManikins == null
                                || d.compatibleManikins.Count == 0
                                || d.compatibleManikins.Contains(ManikinTypeManager.GetManikinTypeName(SessionManager.get().ManikinType))))
                        {
                            if (d.compatibleManikins == null & showOnlyCompatible)
                            {
                                Log.Info("CompatibleManikins on " + d.displayName + " is null");
                            }
                            d.includePathInName = false;
                            filteredList.Add(d);
                            // Paths are recorded once each, compared without case.
                            if (!CustomScenarioFilter.FoundScenarios.Contains(d.path, StringComparer.OrdinalIgnoreCase))
                                CustomScenarioFilter.FoundScenarios.Add(d.path);
                        }
                    }
                    else
                    {
                        var subFilteredList = new List<DirectoryEntry>();
                        SetFilter(filter, d.next, subFilteredList, showOnlyCompatible);
                        if (subFilteredList.Count > 0)
                            filteredList.Add(new DirectoryEntry()
                            {
                                path = d.path,
                                niceName = d.niceName,
                                next = subFilteredList
                            });
                    }
                }
                catch (Exception err)
                {
                    // A failing entry is logged and skipped, and its siblings are still processed.
                    Log.Error(err, "Error in ScenarioList_ViewMOdel");
                }
            });

            // Siblings at this level with the same name and legacy flag are all marked
            // includePathInName. The flag is set on the shared source leaves, and expansion state
            // for these entries is keyed by displayName.
            var duplicates = filteredList.GroupBy(f => (f.niceName + f.isConvertedLegacy.ToString())).Where(g => g.Count() > 1).ToList();
            duplicates.ForEach(h =>
                {
                    h.ToList().ForEach(j => j.includePathInName = true);
                });
        }

        /// <summary>
        /// Sets the flag, then takes and releases the lock, so the caller waits until a running
        /// pass ends. The flag only stops the compatibility computation; the rest of that pass
        /// still runs.
        /// </summary>
        public void CancelSetFilter()
        {
            cancelSetFilter = true;
            lock (sync)
            {
                
            }
        }

        /// <summary>
        /// Called when a folder is expanded or collapsed. Unless suppressed, it reloads the
        /// preferences from disk, adds or removes the folder's displayName and saves them. An
        /// expand also refilters with the last filter text and the view's compatibility setting.
        /// The suppress flag is cleared in every case.
        /// </summary>
        public void setFilterCb(DirectoryEntry thisobj, bool isExpanded)
        {
            if (!_explicitIsExpandedSet)
            {
                var data = GetPersistedPreferences(_isScenarioMode);
                if (isExpanded)
                {
                    data.ExpandedFolders.Add(thisobj.displayName);
                }
                else
                {
                    data.ExpandedFolders.Remove(thisobj.displayName);
                }

                storeTreePreferences(_isScenarioMode, data);

                if (isExpanded)
                {
                    data.ShowOnlyCompatible = this.ShowOnlyCompatible_VM;
                    SetFilter(lastFilterInfo.Filter, data);
                }
            }
            _explicitIsExpandedSet = false;
        }

        /// <summary>
        /// Runs after manager.Login. If the subscription refresh still reports signed out, the
        /// sign-in button returns. Otherwise the list refreshes and a background task handles any
        /// nag windows, refreshes and filters, syncs with progress into LastSyncText, then
        /// refreshes and filters again. Both filters use scenario-mode preferences.
        /// </summary>
        public void PostScenarioCloudLogin()
        {
            _isSigningInProgress = false;
            var ss2020 = ScenarioCloudManager.Get();
            ss2020.UpdateLoginInformationAndSubscription(true);
            if (!ss2020.IsLoggedIn)
            {
                IsSignInButtonVisible = true;
                LastSyncText = "";
                NotifyPropertyChanged("LastSyncText");
                return;
            }

            IsSignInButtonVisible = false;
            LastSyncText = string.Format(Resources.Signing_In_User_SC, ss2020._LoginData.SignInName);
            NotifyPropertyChanged("LastSyncText");
            UpdateLoggedInUserName();
            UpdateSimStore2020Scenarios();

            var syncTask = new Task(() =>
            {
                try
                {
                    UpdateSync(0);
                    // The nag-window callback runs its own sync on a separate task and reports
                    // progress through the supplied delegate, then signals completion with
                    // syncDone.
                    ss2020.CheckNagWindows((progress, syncDone) =>
                    {
                        new Task(() =>
                        {
                            ss2020.Sync(prog => progress(prog.TotalProgressPercent));
                            syncDone();
                        }).Start();
                    });
                    UpdateSimStore2020Scenarios();
                    SetFilter(lastFilterInfo.Filter, GetPersistedPreferences(true));
                    ss2020.Sync(prog => UpdateSync(prog.TotalProgressPercent));
                    UpdateSimStore2020Scenarios();
                    SetFilter(lastFilterInfo.Filter, GetPersistedPreferences(true));
                }
                catch (Exception err)
                {
                    Log.Error(err.ToString());
                }
            });
            syncTask.Start();
        }

        /// <summary>
        /// Does nothing when already signed in. A sign-in in progress hides the button and sets
        /// _isSigningInProgress, which stops ClearSimStoreScenarioListOnChange and UpdateTick from
        /// resetting the display. Any exception, including from PostScenarioCloudLogin before its
        /// task starts, restores the button.
        /// </summary>
        public void ScenarioCloudLogin()
        {
            var manager = ScenarioCloudManager.Get();
            try
            {
                if (!manager.IsLoggedIn)
                {
                    IsSignInButtonVisible = false;
                    _isSigningInProgress = true;
                    LastSyncText = Resources.Signing_In_SC;
                    NotifyPropertyChanged("LastSyncText");
                    manager.Login();
                    PostScenarioCloudLogin();
                }
            }
            catch (Exception err)
            {
                NetDataLib.Log.Error(err, "");
                _isSigningInProgress = false;
                IsSignInButtonVisible = true;
            }
        }

        /// <summary>
        /// Connectivity is assumed until the cloud tab is shown while signed out. Only then does it
        /// check the internet, with a 5000 argument, and clear the current selection through
        /// PerformScenarioSelection.
        /// </summary>
        private void ScenarioCloudLoginStateChanged()
        {
            ShowAsIfConnectedToInternet = true;
            if (IsScenarioCloudTab && IsSignInButtonVisible)
            {
                ShowAsIfConnectedToInternet = NetworkConnectivity.IsConnectedToInternet(5000);
                Log.Info("Ensure there is no selected scenario (scenario cloud tab but not signed in)");
                if (PerformScenarioSelection == null)
                {
                    Log.Info("PerformScenarioSelection not set, failed to clear scenario selection");
                    return;
                }
                PerformScenarioSelection(null);
            }
        }

        /// <summary>
        /// Recurses into folders and fills compatibleManikins for leaves. The cancel flag is
        /// checked for each entry, so the remaining entries are skipped once it is set.
        /// </summary>
        private void AddCompatibleManikinsInfo(List<DirectoryEntry> list)
        {
            list.ForEach(directoryEntry =>
            {
                if (cancelSetFilter)
                    return;
                if (directoryEntry.isFolder)
                    AddCompatibleManikinsInfo(directoryEntry.next);
                else
                    directoryEntry.compatibleManikins = GetCompatibleManikins(directoryEntry);
            });
        }

        /// <summary>
        /// Patient cases get the five SimMan3G-family names. A missing file or empty path gives an
        /// empty list, which SetFilter treats as compatible with every manikin. A .lnk is resolved
        /// to its target's extension and path. Other legacy files are identified by SimStore
        /// product or extension. .scx and .thx files are identified from their embedded scenario
        /// info.
        /// </summary>
        private List<string> GetCompatibleManikins(DirectoryEntry directoryEntry)
        {
            if (directoryEntry.isPatientCaseMode)
            {
                return new List<string> () { "SimMan3G", "SimMan3GMystic", "SimMan3GTrauma", "SimMan3GEssential", "SimMan3GEssentialBleeding"};
            }

            if (!File.Exists(directoryEntry.path))
                return new List<string>();

            var result = new List<string>();
            if (directoryEntry.path == null || directoryEntry.path == "")
                return result;

            var extension = Path.GetExtension(directoryEntry.path).ToLowerInvariant();
            string filepath = directoryEntry.path;

            if (extension == ".lnk")
            {
                IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)
                wsh.CreateShortcut(directoryEntry.path);
                extension = Path.GetExtension(link.TargetPath).ToLowerInvariant();
                filepath = link.TargetPath;
            }

            if (directoryEntry.isPatientCaseMode)
            {
                result.AddRange(new List<string> () { "SimMan3G", "SimMan3GMystic", "SimMan3GTrauma", "SimMan3GEssential", "SimMan3GEssentialBleeding"});
                return result;
            }

            if (extension != ".scx" && extension != ".thx")
            {
                // legacy scenario, figure out what it is by looking inside it
                string manikinType = null;
                // The SimStore check and product lookup use the entry's own path, even when it is
                // a shortcut.
                if (SimboxManager.IsSimStoreScenario(directoryEntry.path))
                {
                    manikinType = SimboxManager.GetProductName(directoryEntry.path);
                }
                else
                {
                    switch (extension) // maybe we can get a quick answer from the file extension
                    {
                        case ".sce":
                            string fileContent = SessionResources.GetScenarioFileAsString(directoryEntry.path, "scenario.tcl");
                            if (String.IsNullOrEmpty(fileContent))
                                break;
                            // Looks for a line starting "# Code generator:" in scenario.tcl.
                            // Example: "# Code generator: 4.2-SimMan" gives SimMan3G, while
                            // "3.1-SimMan" gives SimMan. With no such line, the type stays unknown
                            // and the list empty.
                            Match match = Regex.Match(fileContent, "^# Code generator:[\\s]*(.)\\.(.)-SimMan", RegexOptions.Multiline);
                            if (match.Success)
                            {
                                manikinType = match.Groups[1].ToString() == "4" ? "SimMan3G" : "SimMan";
                            }
                            break;
                        case ".scb":
                            manikinType = "SimBaby";
                            break;
                        case ".sct":
                            manikinType = "SimNewB";
                            break;
                        case ".sca":
                            manikinType = "AlsIa";
                            break;
                        case ".scj":
                            manikinType = "SimJunior";
                            break;
                        case ".scm":
                            manikinType = "SimMom";
                            break;
                    }
                }

                // Family names are expanded into the concrete type names compared in SetFilter,
                // e.g. SimMom becomes both delivery variants.
                if (manikinType == "SimMan3G")
                {
                    result.Add("SimMan3G");
                    result.Add("SimMan3GMystic");
                    result.Add("SimMan3GTrauma");
                    result.Add("SimMan3GEssential");
                    result.Add("SimMan3GEssentialBleeding");
                }
                else if (manikinType == "AlsIa")
                {
                    result.Add("ALS");
                }
                else if (manikinType == "SimMom")
                {
                    result.Add("SimMomManualDelivery");
                    result.Add("SimMomAutomaticDelivery");
                }
                else if (!String.IsNullOrEmpty(manikinType))
                {
                    result.Add(manikinType);
                }
            }
            else
            {
                // Unknown XML attributes and elements are ignored. A read or parse failure gives a
                // null scenario, and the result stays empty.
                var ctx = new LiquidTechnologies.Runtime.SerializationContext();
                ctx.IgnoreUnknownAttributes = true;
                ctx.IgnoreUnknownElements = true;
                ScenarioInfo scenario;
                try
                {
                    var scInfoXmlStr = SessionResources.GetScenarioInfo(filepath);
                    scenario = scInfoXmlStr != null 
                        ? (ScenarioInfo) Zalrevel.ScenarioFile.ClassFactory.FromXml(scInfoXmlStr, ctx) 
                        : null;
                }
                catch (Exception)
                {
                    scenario = null;
                }
                if (scenario != null)
                {
                    // A StandardizedPatient scenario also falls into the non-TaskTrainer branch,
                    // so its targeted and allowed manikins are added as well. A TaskTrainer yields
                    // only "TaskTrainer".
                    if (scenario.ScenarioType == "StandardizedPatient")
                    {
                        result.Add("StandardizedPatient");
                    }
                    if (scenario.ScenarioType == "TaskTrainer")
                    {
                        result.Add("TaskTrainer");
                    }
                    else
                    {
                        // A SimMom target or allowed entry adds both delivery variants, so names
                        // can appear more than once in the result.
                        if (scenario.TargetedManikin == "SimMom")
                        {
                            result.Add("SimMomManualDelivery");
                            result.Add("SimMomAutomaticDelivery");
                        }
                        else
                            result.Add(scenario.TargetedManikin);
                        if (scenario.AllowedManikins != null)
                        {
                            foreach (var manikinName in scenario.AllowedManikins.NameCol)
                            {
                                if (manikinName == "SimMom")
                                {
                                    result.Add("SimMomManualDelivery");
                                    result.Add("SimMomAutomaticDelivery");
                                }
                                else
                                    result.Add(manikinName);
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
