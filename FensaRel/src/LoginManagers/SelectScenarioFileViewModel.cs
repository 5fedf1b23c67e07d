/*
 * Drives the scenario or theme picker. It reacts to selection, double-click and filter-done events
 * from the list view, and fills either a patient case panel or a scenario information panel.
 * CanContinue decides whether the choice may be applied. Applying, browsing and the info panel's
 * callback each save a path as a preference and reload the list. A 10-second timer polls the cloud
 * manager on a pool thread, clears cloud entries after logout and syncs at most every two minutes.
 * Closing flags the instance so that later callbacks and SelectedItem reads are ignored.
 */
using ObsaVex;
using Lleap.Ui.Base.Tools;
using LLEAP.ScenarioCloud;
using Microsoft.Win32;
using NetClientLib;
using NetDataLib;
using Log = ElteNoPublic.Tools.Log;
using Translator = SapsCommonResources.Translator;
using NetParamLibCS;
using NetRpcLib;
using SapsCommonResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UnifiedTools;

namespace FensaRel.LoginManagers
{
    public class SelectScenarioFileViewModel : Base_VM
    {
        private bool autoSelect;
        private string defaultBrowseFolder;
        private bool showOnlyCompatible;
        private bool isFiltering;
        private bool canContinue;
        private bool showPatientCase = false;
        private bool showScenarioInfo = false;

        /// <summary>
        /// Stopped while a sync started by the two-minute check runs, and restarted when it ends,
        /// so ticks do not run during that sync.
        /// </summary>
        private readonly System.Timers.Timer updateScenariosTimer;
        private readonly bool isScenarioMode;
        private readonly bool isForcedScenarioMode;
        /// <summary>
        /// Set when a logout clears the cloud entries, so that the next tick that finds the user
        /// logged in starts one sync.
        /// </summary>
        private bool updateCloudScenariosFirstTime = false;
        /// <summary>
        /// Limits the logout branch so cloud entries are cleared once per logout rather than on
        /// every tick.
        /// </summary>
        private bool cloudScenariosCleared = false;

        private readonly ScenarioList_View scenarioListView;
        private readonly ScenarioInformation_View scenarioInfoView;
        private readonly Window owner;

        private PhysiologicalPatientCaseInfoViewModel patientCaseViewModel = new PhysiologicalPatientCaseInfoViewModel();

        private string filter = string.Empty;

        /// <summary>
        /// Set by close, back and apply, so filter-done callbacks that arrive afterwards no longer
        /// change this view model.
        /// </summary>
        private bool cancelFilterDone = false;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first tick that finds the user logged in already
        /// counts as overdue and starts a sync.
        /// </summary>
        private DateTime lastUpdateScenarioTime = DateTime.MinValue;

        private readonly FolderManager folderManager = ObsaVex.FolderManager.Get();
        /// <summary>
        /// Makes SelectedItem return null after Close or Back, so a caller reading the result after
        /// the window closes sees no choice.
        /// </summary>
        private bool wasCancelled = false;

        /// <summary>
        /// The manager's sync-in-progress flag as seen on the previous tick. A change from true to
        /// false between ticks triggers a list rebuild.
        /// </summary>
        private bool isSyncing = false;

        public SelectScenarioFileViewModel(string title, Window owner, ScenarioList_View scenarioListView, ScenarioInformation_View scenarioInfoView, bool isScenarioMode, bool isForcedScenarioMode, Action closeAction)
        {
            this.Title = title;
            this.isScenarioMode = isScenarioMode;
            this.isForcedScenarioMode = isForcedScenarioMode;
            this.scenarioListView = scenarioListView;
            this.scenarioInfoView = scenarioInfoView;
            this.owner = owner;

            // Commands are created right after these subscriptions. The double-click handler and
            // the CanContinue setter both execute ApplyCommand, so the commands must exist before
            // any of these events fire.
            this.scenarioListView.SelectedItemChangedEvent += ScenarioListView_SelectedItemChangedEvent;
            this.scenarioListView.ItemDoubleClickedEvent += ScenarioListView_ItemDoubleClickedEvent;
            this.scenarioListView.SetFilterDone += ScenarioListView_SetFilterDone;

            InitializeCommands(closeAction);

            this.updateScenariosTimer = new System.Timers.Timer();
            // Cloud state is polled every 10 seconds (10000 ms), from the start.
            this.updateScenariosTimer.Interval = 10000;
            this.updateScenariosTimer.Elapsed += UpdateScenariosTimer_Elapsed;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the tick
            // code posts list updates through the view's Dispatcher.
            this.updateScenariosTimer.Start();

            SelectScenarioPersistedData selectScenarioPersistedData = this.scenarioListView.InitializeList(isScenarioMode, isForcedScenarioMode);
            this.defaultBrowseFolder = selectScenarioPersistedData.DefaultBrowseFolder;
            // Forced scenario mode always starts with compatible-only filtering off. The setter
            // also reissues the list filter, using the still empty filter text.
            this.ShowOnlyCompatible = selectScenarioPersistedData.ShowOnlyCompatible && !isForcedScenarioMode;
        }

        /// <summary>
        /// Constant values: this picker offers no back step and can always be closed.
        /// </summary>
        public static bool CanGoBack
        {
            get { return false; }
        }

        public static bool CanClose
        {
            get { return true; }
        }

        public string Title { get; private set; }

        public ICommand BackCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand ApplyCommand { get; set; }
        public ICommand BrowseCommand { get; set; }

        public string SelectText
        {
            get { return isScenarioMode ? Properties.Resources.SelectScenarioButton : Properties.Resources.SelectThemeButton; }
        }

        public string SearchHint
        {
            get { return isScenarioMode ? Properties.Resources.SelectScenariosSearchHint : Properties.Resources.SelectThemesSearchHint; }
        }

        public bool AutoSelect
        {
            get { return autoSelect; }
            set
            {
                autoSelect = value;
                NotifyPropertyChanged("AutoSelect");
            }
        }

        /// <summary>
        /// Rebuilt from the list's current selection on every read, so each access returns a new
        /// instance.
        /// </summary>
        public ScenarioFileItem SelectedItem
        {
            get
            {
                if (wasCancelled)
                {
                    return null;
                }
                var currentItem = scenarioListView?.GetSelectedItem();
                if (currentItem == null)
                {
                    return null;
                }
                // For patient case entries the entry path holds the patient id. If no patient
                // matches, the item has no description, so IsPhysicalPatientCase and CanBeStarted
                // are false.
                if (currentItem.isPatientCaseMode)
                {
                    var patientDescription = NetClientLib.NetClientManager.sGet().getPatients().FirstOrDefault(i => i.id.Equals(currentItem.path));
                    return ScenarioFileItem.FromPhysicalPatientCase(patientDescription, currentItem.lockState);
                }
                else
                {
                    return ScenarioFileItem.FromScenarioOrTheme(currentItem.path, currentItem.lockState);
                }

            }
            set
            {
                // Null clears the list selection. Otherwise only the ScenarioFile path is used to
                // locate the entry.
                if (value == null)
                {
                    scenarioListView.SetSelectedItem(null);
                    return;
                }
                DirectoryEntry item = new DirectoryEntry(value.ScenarioFile, DirectoryEntry.GetNiceName(value.ScenarioFile));
                scenarioListView.SetSelectedItem(item);
            }
        }

        public ScenarioList_ViewModel ScenarioList
        {
            // Precondition: the list view's DataContext must be a ScenarioList_ViewModel.
            // IsFiltering, OnBrowse and the logout branch of the timer use this value without a
            // null check.
            get { return this.scenarioListView.DataContext as ScenarioList_ViewModel; }
        }

        public PhysiologicalPatientCaseInfoViewModel PatientCaseViewModel
        {
            get { return this.patientCaseViewModel; }
            set
            {
                this.patientCaseViewModel = value;
                NotifyPropertyChanged("PatientCaseViewModel");
            }
        }

        public string BrowsedFile { get; private set; }
        public string ForcedConverterPath { get; private set; }

        public bool ShowOnlyCompatible
        {
            get { return this.showOnlyCompatible; }
            set
            {
                this.showOnlyCompatible = value;
                NotifyPropertyChanged("ShowOnlyCompatible");

                // Changing the switch hides both panels and marks filtering as running until the
                // list's SetFilterDone event arrives.
                this.ShowScenarioInfo = false;
                this.ShowPatientCase = false;
                this.IsFiltering = true;
                this.scenarioListView.SetFilter(this.Filter, value);
            }
        }

        public string Filter
        {
            get { return this.filter; }
            set
            {
                this.filter = value;
                NotifyPropertyChanged("Filter");

                this.ShowScenarioInfo = false;
                this.ShowPatientCase = false;
                this.IsFiltering = true;
                this.scenarioListView.SetFilter(value, this.ShowOnlyCompatible);
            }
        }

        public bool IsFiltering
        {
            get { return this.isFiltering; }
            set
            {
                this.isFiltering = value;
                NotifyPropertyChanged("IsFiltering");

                this.ScenarioList.IsFiltering = value;
            }
        }

        public bool CanContinue
        {
            get { return this.canContinue; }
            set
            {
                this.canContinue = value;
                NotifyPropertyChanged("CanContinue");
                // With AutoSelect on, each time a selection becomes continuable the picker applies
                // it and closes without user input.
                if (value && this.AutoSelect)
                {
                    this.ApplyCommand.Execute(null);
                }
            }
        }

        public bool ShowPatientCase
        {
            get { return this.showPatientCase; }
            set
            {
                this.showPatientCase = value;
                NotifyPropertyChanged("ShowPatientCase");
            }
        }

        public bool ShowScenarioInfo
        {
            get { return this.showScenarioInfo; }
            set
            {
                this.showScenarioInfo = value;
                NotifyPropertyChanged("ShowScenarioInfo");
            }
        }

        private void InitializeCommands(Action closeAction)
        {
            // Close and Back behave identically. They flag the instance as cancelled, which blocks
            // later filter callbacks and empties SelectedItem, and then close.
            this.CloseCommand = new RelayCommand(o =>
            {
                this.cancelFilterDone = true;
                this.wasCancelled = true;
                if (closeAction != null)
                {
                    closeAction.Invoke();
                }
            });

            this.BackCommand = new RelayCommand(o =>
            {
                this.cancelFilterDone = true;
                this.wasCancelled = true;
                if (closeAction != null)
                {
                    closeAction.Invoke();
                }
            });

            this.BrowseCommand = new RelayCommand(o =>
            {
                this.OnBrowse();
            });

            this.ApplyCommand = new RelayCommand(o =>
            {
                this.OnApply(closeAction);
            });
        }

        private void OnApply(Action closeAction)
        {
            // SelectedItem is rebuilt on each access here. A missing, unrecognised or locked item
            // leaves the window open.
            if (this.SelectedItem == null || this.SelectedItem.CanBeStarted == false)
            {
                return;
            }

            if (this.SelectedItem.IsScenario == false && this.SelectedItem.IsTheme == false && this.SelectedItem.IsPhysicalPatientCase == false)
            {
                string simboxCommonFolder = Simbox.Client.SimboxManager.ScenarioFolder;
                if (this.SelectedItem.ScenarioFile.StartsWith(simboxCommonFolder))
                {
                    this.ForcedConverterPath = Path.GetDirectoryName(this.SelectedItem.ScenarioFile);
                }
            }

            try
            {
                // Only file-based items are saved as a preference, since patient cases have no
                // ScenarioFile. Failures here are logged and the window still closes.
                if (this.SelectedItem?.ScenarioFile != null)
                {
                    this.scenarioListView.PersistPreferences(isScenarioMode, this.ShowOnlyCompatible, this.defaultBrowseFolder, this.SelectedItem?.ScenarioFile, true);
                    this.scenarioListView.InitializeList(isScenarioMode, isForcedScenarioMode);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error inializing with tweaked scenario");
            }

            // Set before closing so filter-done events arriving from now on are ignored.
            this.cancelFilterDone = true;
            if (closeAction != null)
            {
                closeAction.Invoke();
            }
        }

        private void OnBrowse()
        {
            this.BrowsedFile = null;
            var dialog = new OpenFileDialog();
            // Reloads the saved preferences first, so the dialog opens in the latest stored browse
            // folder.
            var selectScenarioPersistedData = this.ScenarioList.InitializeList(isScenarioMode, isForcedScenarioMode);
            this.defaultBrowseFolder = selectScenarioPersistedData.DefaultBrowseFolder;
            if (this.isScenarioMode)
            {
                // OpenFileDialog filters are alternating label|pattern parts, so joining with "|"
                // appends a patient case pair to the scenario filter.
                dialog.Filter = String.Join("|", FileLocationFilter.GetFilter(false, FileLocationEnum.SCENARIOS), $"{CultureConverter.translate("Patient case")} |*.patientcase");
                // Falls back to the local scenario folder when the saved folder is empty or no
                // longer exists.
                dialog.InitialDirectory = String.IsNullOrEmpty(this.defaultBrowseFolder) == false && Directory.Exists(this.defaultBrowseFolder) ? this.defaultBrowseFolder : this.folderManager.GetLocalScenarioDirectory(null);
            }
            else
            {
                dialog.Filter = FileLocationFilter.GetFilter(false, FileLocationEnum.THEMES);
                dialog.InitialDirectory = String.IsNullOrEmpty(this.defaultBrowseFolder) == false && Directory.Exists(this.defaultBrowseFolder) ? this.defaultBrowseFolder : this.folderManager.GetLocalThemesDirectory(null, true);
            }
            // Cancelling the dialog leaves BrowsedFile null, so the window reports that no file
            // was browsed.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            this.BrowsedFile = dialog.FileName;
            // The ShowOnlyCompatible setter reissues the filter with compatible-only off. The
            // browsed file is then saved as the preferred path, the list reloaded, and the file
            // selected by its path.
            this.ShowOnlyCompatible = false;
            this.scenarioListView.ShowRecentScenarios();
            this.scenarioListView.PersistPreferences(isScenarioMode, this.ShowOnlyCompatible, this.defaultBrowseFolder, this.BrowsedFile, true);
            this.scenarioListView.InitializeList(isScenarioMode, isForcedScenarioMode);
            this.scenarioListView.SetSelectedItemByPath(this.BrowsedFile);
        }

        private void ScenarioListView_SetFilterDone(object sender, SetFilterEventArgs e)
        {
            try
            {
                if (this.cancelFilterDone == false)
                {
                    // Invoke runs SetFilterDone synchronously on the application's UI thread. When
                    // there is no current Application, nothing runs.
                    Application.Current?.Dispatcher?.Invoke(new Action<bool>(this.SetFilterDone), e.CompatibleManikinsInfoValid);
                }
            }
            catch (Exception ex)
            {
                Log.Info("Error setting filter done", ex);
            }
        }

        private void SetFilterDone(bool compatibleManikinsInfoValid)
        {
            this.IsFiltering = false;

            // Invalid compatibility data turns compatible-only off. That setter refilters and sets
            // IsFiltering again, and the next callback finds ShowOnlyCompatible false, so the
            // turn-off happens once.
            if (this.ShowOnlyCompatible && !compatibleManikinsInfoValid)
            {
                this.ShowOnlyCompatible = false;
            }
        }

        private void ScenarioListView_ItemDoubleClickedEvent(object sender, SelectedItemEventArgs e)
        {
            this.ApplyCommand.Execute(null);
        }

        private void ScenarioListView_SelectedItemChangedEvent(object sender, SelectedItemEventArgs e)
        {
            DirectoryEntry item = e?.DirectoryEntry;
            if (item == null)
            {
                this.ShowPatientCase = false;
                this.ShowScenarioInfo = false;
                this.CanContinue = false;
                return;
            }

            if (item.path == null) // Example when reloading after changing show compatible scenario files.
            {
                return;
            }

            if (item.isPatientCaseMode)
            {
                this.SetPatientInformation(item.path, item.lockState);
            }
            else
            {
                try
                {
                    if (item.isFolder == false)
                    {
                        // Store entries carry their own display name; other entries derive it from
                        // the file path.
                        string name = (item.isSimStore || item.isSimStore2020) ? item.niceName : DirectoryEntry.GetNiceName(item.path);
                        this.SetScenarioInformationFromFile(name, item.path, item.lockState);
                    }
                    else
                    {
                        this.ShowScenarioInfo = false;
                        this.ShowPatientCase = false;
                        // Folders cannot be applied. The backing field is written directly, so no
                        // change notification is raised and AutoSelect cannot fire.
                        this.canContinue = false;
                    }
                }
                catch (Exception ex)
                {
                    ClientWarningManager.get().reportException(ex, "StartInstruModePatientCaseForm.treeView_AfterSelect: " + ex.Message);
                    this.ShowScenarioInfo = false;
                    this.ShowPatientCase = false;
                    this.canContinue = false;
                }
            }
        }

        private static void SetForcedScenarios(List<string> forcedScenarios)
        {
            // Writes a static setting, so the forced list is shared process-wide rather than held
            // by this window.
            CustomScenarioFilter.ForcedScenarios = forcedScenarios;
        }

        private void UpdateScenariosTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    var token = cts.Token;
                    var manager = ScenarioCloudManager.Get();
                    manager.ReloadLocalData();

                    // Falling edge: the previous tick saw a sync running and this one sees it
                    // finished. Forced scenarios are refreshed, the selection is cleared and the
                    // list rebuilt.
                    if (!manager._SyncInProgress && isSyncing)
                    {
                        SetForcedScenarios(ScenarioCloudManager.Get().GetForcedScenarioFiles());
                        SelectedItem = ScenarioFileItem.Empty;
                        scenarioListView.OnSelectedItem(null);
                        this.scenarioListView.InitializeList(isScenarioMode, isForcedScenarioMode);
                    }

                    isSyncing = manager._SyncInProgress;

                    // On logout, cloud entries are removed once. If the selected entry was one of
                    // them, SelectedItem listeners are notified and the list is told nothing is
                    // selected.
                    if (!manager.IsLoggedIn && !this.cloudScenariosCleared)
                    {
                        var currentItem = scenarioListView.GetSelectedItem();
                        bool cleanSelectedItem = currentItem != null && currentItem.isSimStore2020;
                        cts.Cancel();
                        ScenarioList.ClearSimStoreScenarioListOnChange();
                        if (cleanSelectedItem)
                        {
                            this.NotifyPropertyChanged("SelectedItem");
                            scenarioListView.OnSelectedItem(null);
                        }
                        this.cloudScenariosCleared = true;
                        this.updateCloudScenariosFirstTime = true;
                    }
                    else if (manager.IsLoggedIn && this.updateCloudScenariosFirstTime)
                    {
                        // After a logout, the first logged-in tick starts a sync right away
                        // instead of waiting for the two-minute check.
                        this.updateCloudScenariosFirstTime = false;
                        this.cloudScenariosCleared = false;
                        Task.Run(() => PerformSyncTask(token));
                    }

                    // Example: ticks come every 10 s, so while logged in, syncs from this check
                    // start at least 2 minutes apart. The timer stops here and PerformSyncTask
                    // restarts it, so no ticks run during that sync.
                    if (DateTime.Now - this.lastUpdateScenarioTime > new TimeSpan(0, 2, 0) && manager.IsLoggedIn)
                    {
                        this.lastUpdateScenarioTime = DateTime.Now;

                        Log.Info("SimStore2020, time to update scenarios");

                        this.updateScenariosTimer.Stop();
                        Task.Run(() => PerformSyncTask(token));
                    }
                    else
                    {
                        // Ticks without a sync only run the list's per-tick update on the UI
                        // thread.
                        this.scenarioListView.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            this.scenarioListView.UpdateTick();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error when updating scenarios");
            }
        }

        private void PerformSyncTask(CancellationToken token)
        {
            try
            {
                if (token.IsCancellationRequested)
                {
                    // Skips the sync when the token was cancelled; the throw is caught below,
                    // logged, and the timer restarted.
                    token.ThrowIfCancellationRequested();
                }

                // Each progress report posts the total percent to the list on its dispatcher.
                // Errors there are logged without stopping the sync.
                ScenarioCloudManager.Get().Sync(o =>
                {
                    try
                    {
                        this.scenarioListView.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            this.scenarioListView.UpdateSync(o.TotalProgressPercent);
                        }));
                    }
                    catch (Exception ex)
                    {
                        Log.Info("Error updating sync", ex);
                    }
                });
                // After Sync returns, the list is refreshed, SelectedItem bindings re-read and the
                // timer restarted, all on the UI thread.
                this.scenarioListView.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    this.scenarioListView.UpdateList();
                    this.NotifyPropertyChanged("SelectedItem");
                    this.updateScenariosTimer.Start();
                }));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error updating scenario list control on tick");
                // Restarting here keeps polling alive when the sync throws or the token was
                // cancelled.
                this.updateScenariosTimer.Start();
            }
        }

        private void SetPatientInformation(string id, DirectoryEntryLockEnum lockState)
        {
            // The entry path is the patient id. An unknown id resets the panel to a bare view
            // model and leaves CanContinue and both panel flags unchanged.
            PatientDescription patient = NetClientManager.sGet().getPatients().FirstOrDefault(i => i.id.Equals(id));
            if (patient == null)
            {
                this.PatientCaseViewModel = new PhysiologicalPatientCaseInfoViewModel();
                return;
            }
            string translatedDescription = Translator.gettextTranslate(patient.shortDescription, false);
            // Locale override: for "ko", descriptions ending in that text are replaced by the
            // translation of a fixed key.
            if (Translator.Locale == "ko" && translatedDescription.EndsWith("Ventricular Fibrillation"))
            {
                translatedDescription = Translator.gettextTranslate("PatientCase: Ventricular Fibrillation", false);
            }
            string info = null;
            // Each listed lock state maps to a message, and any other state leaves info null,
            // which makes the case continuable. Example: NotLocked gives CanContinue true, while
            // Not3G gives false and sets LockInfo to the 3G message.
            switch (lockState)
            {
                case DirectoryEntryLockEnum.NoSubscription:
                    {
                        info = Properties.Resources.DirectoryEntryLockEnum_NoSubscription;
                        break;
                    }
                case DirectoryEntryLockEnum.ScenarioNotDownloaded:
                    {
                        info = Properties.Resources.DirectoryEntryLockEnum_ScenarioNotDownloaded;
                        break;
                    }
                case DirectoryEntryLockEnum.NoScenarioFile:
                    {
                        info = Properties.Resources.DirectoryEntryLockEnum_NoScenarioFileFound;
                        break;
                    }
                case DirectoryEntryLockEnum.Not3G:
                    {
                        info = Properties.Resources.DirectoryEntryLockEnum_OnlyFor3G;
                        break;
                    }
                case DirectoryEntryLockEnum.ScenarioLocked:
                    {
                        info = Properties.Resources.DirectoryEntryLockEnum_ScenarioLocked;
                        break;
                    }
            }
            // Set before the panel is rebuilt, so with AutoSelect on the apply runs at this point.
            this.CanContinue = info == null;

            // Each text tries a per-patient translation by id first and falls back to translating
            // the stored text.
            string intro = Translator.patientIntroductionTranslate(patient.id);
            if (intro == null)
            {
                intro = Translator.gettextTranslate(patient.introduction, false);
            }

            string generalObjectives = Translator.patientGeneralLearningObjectivesTranslate(patient.id);
            if (generalObjectives == null)
            {
                generalObjectives = Translator.gettextTranslate(patient.generalLearningObjectives, false);
            }

            string specificObjectives = Translator.patientSpecificLearningObjectivesTranslate(patient.id);
            if (specificObjectives == null)
            {
                specificObjectives = Translator.gettextTranslate(patient.specificLearningObjectives, false);
            }

            this.PatientCaseViewModel = new PhysiologicalPatientCaseInfoViewModel()
            {
                Title = Translator.gettextTranslate(patient.name, false),
                Description = translatedDescription,
                LockInfo = info,
                Intro = intro,
                GeneralLearningObjectives = generalObjectives,
                SpecificLearningObjectives = specificObjectives
            };
            this.ShowPatientCase = true;
            this.ShowScenarioInfo = false;
        }

        private void SetScenarioInformationFromFile(string name, string path, DirectoryEntryLockEnum lockedState)
        {
            // The info view decides continuability from the file, manikin type name, executer
            // version and lock state. Its callback receives a new path, saves it as the preference
            // and reloads the list on the UI thread.
            this.CanContinue = this.scenarioInfoView.SetScenarioInformationFromFile(name, path, ManikinTypeManager.GetManikinTypeName(SessionManager.get().ManikinType), SessionManager.get().ExecuterVersion, lockedState, this.owner, null, (String newPath) =>
            {
                this.scenarioListView.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.scenarioListView.PersistPreferences(isScenarioMode, this.ShowOnlyCompatible, this.defaultBrowseFolder, newPath, true);
                        this.scenarioListView.InitializeList(isScenarioMode, isForcedScenarioMode);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error inializing with tweaked scenario");
                    }
                }));
            });
            this.ShowPatientCase = false;
            this.ShowScenarioInfo = true;
        }
    }
}
