/*
 * View model behind a scenario's list of states and the details of the chosen one, kept in step
 * with a server through mirrored parameters and network client calls. SetupParameters attaches
 * listeners whose callbacks run UpdateFrames, which rebuilds StateInfos from the server and sets
 * SelectedFrameIndex. That setter then fetches the chosen state's responses and turns them into
 * display items for FrameParams and FrameRowParams, grouping paired readings. The shock count and
 * energy threshold are edited through a slider that indexes a list of allowed joule values, and
 * each edit is sent back to the server. The updatingSelectedFrame flag stops those setters from
 * writing back while a state is still loading. Commands reorder, create, delete and activate
 * states, and saving a theme also updates the persisted recent-files list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using NetRpcLib;
using NetDataLib;
using Lleap.EventHub.Abstractions;
using NetParamLibCS;
using ElteNoPublic.Tools;
using Log = ElteNoPublic.Tools.Log;
using Zalrevel.ScenarioFileLib;
using ObsaVex;
using System.Linq.Expressions;
using Zalrevel.ManikinCapabilitiesLib;
using Zalrevel.ManikinCapabilitiesHelper.Wpf;
using Zalrevel.ManikinCapabilitiesHelper;
using FensaRel.ThemeView.Views;
using FensaRel.ThemeView.ViewModels;
using IWshRuntimeLibrary;
using System.IO;
using Lleap.Ui.Base.Tools;
using ElteNoPublic;
using FensaRel.LoginManagers;
using SapsCommonResources;
using System.Windows;
using Lleap.Ui.Base;
using FensaRel.ThemeView.Util;
using FensaRel.UserControls.ViewModels;
using Zalrevel.ScenarioFileLib.Validation;
using System.Windows.Controls;
using FensaRel.ThemeView.Validations;
using NetClientLib;
using System.Windows.Forms;
using static NetParamLibCS.ParameterTypes;
using static Zalrevel.ScenarioFileLib.Enumerations;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace FensaRel.ThemeView
{
    public class ThemeView_VM : Base_VM
    {
        /// <summary>
        /// Resolved once, when the type is first used, so every instance shares it; all three
        /// mirrored parameters below are looked up in this list.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");
        /// <summary>
        /// Folder the theme list was built from. The SelectedAvailableTheme setter uses it to
        /// resolve keys that are not existing file paths.
        /// </summary>
        private string _localThemeDir = "";
        #region ParameterList variables
        /// <summary>
        /// Mirrored frame-name value; its listener refreshes the states without moving the
        /// selection to the active state.
        /// </summary>
        private ParameterDocValue<string> frameNameDoc;
        /// <summary>
        /// Mirrored event raised when the set of states changes; its listener refreshes the states
        /// and lets the selection follow the active state.
        /// </summary>
        private ParameterDocEvent statesChanged;
        /// <summary>
        /// Title of the current theme. It has no listener: the theme selector reads it to skip
        /// reloading the same theme, and it is written after a switch or save in on-the-fly
        /// sessions.
        /// </summary>
        private ParameterDocValue<string> currentSessionDescriptor;

        /// <summary>
        /// Set just before a new state is created so that the next UpdateFrames selects the last
        /// entry, which holds the new state; every UpdateFrames that receives a state array clears
        /// it.
        /// </summary>
        private Boolean _switchToLastState = false;
        private string frameName;
        private string description;
        #endregion

        /// <summary>
        /// List index, not Id, of the state last known to be active, or -1 before one has been
        /// seen. UpdateFrames moves the selection only when the active index differs from this, so
        /// repeated refreshes don't keep pulling the user back.
        /// </summary>
        int _lastActiveState = -1;
        /// <summary>
        /// Keyed by state Id: the first nonzero shock count seen for a state, so the toggle command
        /// can restore it after shocks were switched off. Cleared when a session is ready to start.
        /// </summary>
        Dictionary<int, int> _shockCounterDefaults = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by state Id: the threshold remembered for a state, written whenever
        /// EnergyThreshold is set for it and when a shock count is first recorded.
        /// </summary>
        Dictionary<int, int> _energyThresholdDefaults = new Dictionary<int, int>();
        /// <summary>
        /// Shell object used only to read the target path of .lnk shortcut files found among
        /// themes.
        /// </summary>
        IWshShell wsh = new WshShell();
        #region Constructor/Destructor
        /// <summary>
        /// Builds the table of paired readings. Each entry has a title resource key, a composite
        /// format string and the responses whose display values fill {0} and {1}. For example, a
        /// systolic value of 120 and a diastolic value of 80 render as "120/80".
        /// </summary>
        public ThemeView_VM() : base()
        {
            // Groups are matched in this order and consume their parts from the value map, so a
            // response that an earlier group has taken cannot also complete a later group.
            _combinedResponsesDefinitions = new List<CombinedResponse>(
                new CombinedResponse[]
                {
                    new CombinedResponse("Zalrevel.Response.Ecg.HeartRate_bpm_Short", "{0} {1}", 
                        new List<CombinedResponsePart>(new CombinedResponsePart[]
                        {
                            new CombinedResponsePart(AllResponsesEnum.Response_Ecg_HeartRate_bpm),
                            new CombinedResponsePart(AllResponsesEnum.Response_Ecg_HeartRateUnit),
                        })),
                    new CombinedResponse("Zalrevel.Response.Temp_Both_Short", "{0} ({1})", 
                        new List<CombinedResponsePart>(new CombinedResponsePart[]
                        {
                            new CombinedResponsePart(AllResponsesEnum.Zalrevel_Response_Temp_Both),
                            new CombinedResponsePart(AllResponsesEnum.Zalrevel_Response_Temp_BothUnit),
                        })),
                    new CombinedResponse("Zalrevel.Response.BloodPressure_Both_Short", "{0}/{1}", 
                        new List<CombinedResponsePart>(new CombinedResponsePart[]
                        {
                            new CombinedResponsePart(AllResponsesEnum.Response_Bp_SbpBoth_BpUnit),
                            new CombinedResponsePart(AllResponsesEnum.Response_Bp_DbpBoth_BpUnit),
                        })),
                    new CombinedResponse("Zalrevel.Response.PAP_Both_Short", "{0}/{1}", 
                        new List<CombinedResponsePart>(new CombinedResponsePart[]
                        {
                            new CombinedResponsePart(AllResponsesEnum.Response_Pap_SysBoth_Value),
                            new CombinedResponsePart(AllResponsesEnum.Response_Pap_DiaBoth_Value),
                        })),
                    new CombinedResponse("Zalrevel.Response.N2O_Both_Short", "{0}/{1}", 
                        new List<CombinedResponsePart>(new CombinedResponsePart[]
                        {
                            new CombinedResponsePart(AllResponsesEnum.Zalrevel_Response_N20_EtBoth),
                            new CombinedResponsePart(AllResponsesEnum.Zalrevel_Response_N2O_InspBoth),
                        })),                    
                    new CombinedResponse("Zalrevel.Response.O2_Both_Short", "{0}/{1}", 
                        new List<CombinedResponsePart>(new CombinedResponsePart[]
                        {
                            new CombinedResponsePart(AllResponsesEnum.Zalrevel_Response_O2_EtBoth),
                            new CombinedResponsePart(AllResponsesEnum.Zalrevel_Response_O2_InspBoth),
                        })),
                    new CombinedResponse("Zalrevel.Response.AGT_Both_Short", "{0}/{1}", 
                        new List<CombinedResponsePart>(new CombinedResponsePart[]
                        {
                            new CombinedResponsePart(default(AllResponsesEnum)),
                            new CombinedResponsePart(default(AllResponsesEnum)),
                        })),
                    new CombinedResponse("Zalrevel.Response.TOF_Both_Short", "{0}/{1}", 
                        new List<CombinedResponsePart>(new CombinedResponsePart[]
                        {
                            new CombinedResponsePart(AllResponsesEnum.Response_Tof_FirstBoth),
                            new CombinedResponsePart(AllResponsesEnum.Response_Tof_SecondBoth),
                        })),
                }
            );
        }

        /// <summary>
        /// Creates or fetches the three mirrored parameters and wires their listeners. The as-casts
        /// give null when a parameter is not of the expected kind, in which case no listener is
        /// attached. Any exception is reported and leaves the later parameters unset.
        /// </summary>
        public override void SetupParameters()
        {
            try
            {
                // The base setup runs first, before this class registers its own parameters.
                base.SetupParameters();

                ParameterMaker pm = ParameterMaker.sGet();
                frameNameDoc = pm.createServerMirrorParameter(ThemeView_VM.ParameterListName, "frameName", NetParamLibCS.ParameterType.Data) as ParameterDocValue<string>;
                if (frameNameDoc != null)
                {
                    frameNameDoc.AddValueListener(FrameNameChanged);
                }

                statesChanged = pm.createServerMirrorParameter(ThemeView_VM.ParameterListName, "Scenario States Changed", NetParamLibCS.ParameterType.Data) as ParameterDocEvent;
                if (statesChanged != null)
                {
                    statesChanged.AddEventListener(ScenarioStatesChanged);
                }

                currentSessionDescriptor = pm.createServerMirrorParameter(ThemeView_VM.ParameterListName, "CurrentSessionDescriptor", NetParamLibCS.ParameterType.Data) as ParameterDocValue<string>;
                // Fills the view from the current server state at once, instead of waiting for the
                // first change notification.
                TriggerUpdateParameters();
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }

        /// <summary>
        /// Runs both refresh paths with null arguments: first a plain refresh, then one that may
        /// move the selection to the active state.
        /// </summary>
        internal void TriggerUpdateParameters()
        {
            FrameNameChanged(null, null);
            ScenarioStatesChanged(null, null);
        }

        /// <summary>
        /// Prepares for a new session. It forgets remembered shock counts and writes the backing
        /// index directly, so the setter does not reload. The following UpdateFrames then selects
        /// the active state; its -1 trick forces a reload even when the chosen index is 0.
        /// </summary>
        public void SessionReadyToStart()
        {
            _shockCounterDefaults.Clear();

            selectedFrameIndex = 0;
            UpdateFrames(null, null, true);
        }

        public void PauseChanged(bool b)
        {
            
        }

        /// <summary>
        /// Set from the manikin capabilities; drives ShowEnergyThreshold. Collapsed removes the
        /// threshold controls from the layout entirely.
        /// </summary>
        private bool hasEnergyThreshold = false;
        public Visibility ShowEnergyThreshold
        {
            get
            {
                if (!hasEnergyThreshold)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Reapplies everything that depends on the connected manikin: the theme list, the default
        /// threshold, whether a threshold can be set, and the allowed threshold values. The default
        /// arrives as a string, and 150 is used when it is missing or not an integer.
        /// </summary>
        public void UpdateGUIFromCapabilities()
        {
            SetupAvailableThemes();

            ManikinNameEnum manikinType = SessionManager.get().ManikinType;
            try
            {
                _defaultEnergyThresholdForManikin = int.Parse(ManikinCapabilitiesModel.get().GetDefaultValue(AllResponsesEnum.Response_Defibrillation_EnergyThreshold, manikinType));
            }
            catch (Exception)
            {
                _defaultEnergyThresholdForManikin = 150; // Fallback

            }
            // The visibility is notified before the values are replaced, so the view can show the
            // controls while the list is still being updated.
            hasEnergyThreshold = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Response_Defibrillation_EnergyThreshold, manikinType);
            NotifyPropertyChanged(() => ShowEnergyThreshold);
            if (hasEnergyThreshold)
            {
                try
                {
                    // Choices arrive as strings in slider order; slider position i maps to
                    // energyThresholdValues[i], so their order defines the slider's direction.
                    var choices = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.Response_Defibrillation_EnergyThreshold, manikinType, null);
                    if (choices != null)
                    {
                        energyThresholdValues = new int[choices.Count];
                        int i = 0;
                        foreach (string thresholdStr in choices)
                        {
                            energyThresholdValues[i] = int.Parse(thresholdStr);
                            ++i;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Always recomputed from whichever array is in use; with the eight built-in values the
            // maximum index is 7.
            ThresholdSliderMax = energyThresholdValues.Length-1;
        }
        #endregion
        /// <summary>
        /// Adds theme entries found under path, recursing into subfolders, and returns how many
        /// entries it kept at this level. Files come first, then shortcuts, then folders, each
        /// folder followed by its contents. Titles carry the indent prefix, which grows by two
        /// spaces per level. Errors on single items are logged and skipped; an error listing the
        /// folder ends the scan with the count so far.
        /// </summary>
        private int AddAvailableThemes(string path, string indent="")
        {
            int count = 0;
            try
            {
                foreach (string file in Directory.GetFiles(path, "*.thx"))
                {
                    try
                    {
                        string name = System.IO.Path.GetFileNameWithoutExtension(file);
                        AvailableThemes.Add(new ThemeFile(file, indent + name));
                        ++count;
                    }
                    catch (Exception e)
                    {
                        Log.Info(e, "Error adding themes");
                    }

                }
                // A shortcut is listed under its own name, but its Key is the shortcut's target
                // path, so choosing it opens the target.
                foreach (string file in Directory.GetFiles(path, "*.lnk"))
                {
                    try
                    {
                        string name = System.IO.Path.GetFileNameWithoutExtension(file);

                        IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(file);
                        string targetFile = shortcut.TargetPath;

                        AvailableThemes.Add(new ThemeFile(targetFile, indent + name));
                        ++count;
                    }
                    catch (Exception e)
                    {
                        Log.Info(e, "Error adding themes");
                    }

                }

                // A folder becomes a header entry with an empty Key, which the theme selector
                // ignores and which IsSelectable reports as false.
                foreach (string dir in Directory.GetDirectories(path))
                {
                    try
                    {
                        AvailableThemes.Add(new ThemeFile("", indent + System.IO.Path.GetFileName(dir)));
                        // When the recursion kept nothing, the header is still the last item in
                        // the list, so removing the last index drops exactly that header. An empty
                        // folder A therefore leaves no trace and adds nothing to count.
                        if (AddAvailableThemes(dir, indent+"  ") == 0)
                        {
                            AvailableThemes.RemoveAt(AvailableThemes.Count - 1);
                        }
                        else
                        {
                            ++count;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Info(e, "Error adding themes");
                    }
                }



            }
            catch (Exception e)
            {
                Log.Info(e, "Error adding themes");
            }

            return count;
        }      
        /// <summary>
        /// Rebuilds the theme list on the master client only; other clients keep their current
        /// list. The list root is the folder of the current session file. When that folder lies
        /// under the user's local themes folder, the local root is used instead so the whole user
        /// tree appears. Any exception while deriving the folder falls back to the local root.
        /// </summary>
        private void SetupAvailableThemes()
        {
            if (!IsMaster)
            {
                return;
            }

            // A new list object is created rather than cleared, because the view is told about the
            // change only through the notifications at the end.
            AvailableThemes = new List<ThemeFile>();

            string localThemesDir = FolderManager.Get().GetLocalThemesDirectory(ManikinNameEnumToString(SessionManager.get().ManikinType), true);
            string currentSessionFilePath = SessionManager.get().GetCurrentSessionFilePath();
            try
            {
                _localThemeDir = System.IO.Path.GetDirectoryName(currentSessionFilePath);
                if (_localThemeDir.StartsWith(localThemesDir)) // If the current theme is from local user theme directory,show themes from this folder
                {
                    _localThemeDir = localThemesDir;
                }
            }
            catch
            {
                _localThemeDir = localThemesDir;
            }

            AddAvailableThemes(_localThemeDir, "");

            // Selects the entry whose Key matches the session file. The setter only stores a key
            // that equals the previous key or the scenario path. For any other key it may switch
            // themes.
            for (int i = 0; i < AvailableThemes.Count; i++)
            {
                if (AvailableThemes[i].Key.Equals(currentSessionFilePath))
                {
                    SelectedAvailableTheme = AvailableThemes[i];
                    break;
                }
            }

            NotifyPropertyChanged(() => AvailableThemes);
            NotifyPropertyChanged(() => SelectedAvailableTheme);

        }
        /// <summary>
        /// Returns every response the manikin supports that is writable and whose name contains
        /// neither "TrendMin" nor "TrendMax". A null read-only flag counts as writable.
        /// </summary>
        public static List<AllResponsesEnum> GetAllowedThemeResponses()
        {
            ManikinNameEnum manikin = SessionManager.get().ManikinType;
            var allowedResponses = new List<AllResponsesEnum>();
            foreach (AllResponsesEnum response in Enum.GetValues(typeof(AllResponsesEnum)))
            {
                if (ManikinCapabilitiesModel.get().HasFeature(response, manikin) && !AllResponsesEnumToString(response).Contains("TrendMin") && !AllResponsesEnumToString(response).Contains("TrendMax"))
                {
                    if (!ManikinCapabilitiesModel.get().GetReadOnly(response).GetValueOrDefault())
                    {
                        allowedResponses.Add(response);
                    }
                }
            }

            return allowedResponses;
        }
        /// <summary>
        /// Server state list changed: refresh and allow the selection to jump to the active state.
        /// </summary>
        protected void ScenarioStatesChanged(object sender, EventArgs args)
        {
            UpdateFrames(sender, args, true);
        }
        /// <summary>
        /// Frame name changed: refresh while keeping the user's current selection, unless a new
        /// state is pending.
        /// </summary>
        protected void FrameNameChanged(object sender, EventArgs args)
        {
            UpdateFrames(sender, args);
        }

        /// <summary>
        /// Rebuilds StateInfos from the server list and picks the index to select. That index
        /// starts as the current selection. It moves to the active state only when changeToActive
        /// is set, no new state is pending, and the active index differs from _lastActiveState. For
        /// example, with A active and nothing recorded, A is selected and recorded. When B later
        /// becomes active the selection moves to B, but a plain refresh after the user picks C
        /// keeps C. A pending new state forces the last index. Exceptions are reported, not
        /// rethrown.
        /// </summary>
        protected void UpdateFrames(object sender, EventArgs args, bool changeToActive = false)
        {
            try
            {
                int activeIndex = -1;
                int indexForlowestId = int.MaxValue;
                StateInfo[] states = NetClientManager.sGet().GetAvailableStates();
                if (states != null)
                {
                    BindingList<ThemeStateInfo_VM> tempStateInfos = new BindingList<ThemeStateInfo_VM>();

                    int index = 0;
                    int currentSelectedFrameIndex = SelectedFrameIndex;
                    foreach (StateInfo stateInfo in states)
                    {
                        ThemeStateInfo_VM sInfo = new ThemeStateInfo_VM();

                        if (sInfo.Id < indexForlowestId)
                        {
                            indexForlowestId = sInfo.Id;
                            activeIndex = index;
                        }

                        sInfo.Name = stateInfo.displayName;
                        sInfo.Description = stateInfo.description;
                        sInfo.Id = stateInfo.id;
                        sInfo.IsActive = stateInfo.isActive;

                        if (stateInfo.isActive && changeToActive && !_switchToLastState && _lastActiveState != index)
                        {
                            currentSelectedFrameIndex = index;
                            _lastActiveState = index;
                        }

                        if (_lastActiveState == -1 && stateInfo.isActive)
                        {
                            _lastActiveState = index;
                        }

                        // Every rebuilt entry starts with "0:00"; the transition dialog changes it
                        // on the selected entry.
                        sInfo.TransitionTime =
                           "0:00";
                        tempStateInfos.Add(sInfo);
                        ++index;
                    }
                    if (_switchToLastState)
                    {
                        currentSelectedFrameIndex = tempStateInfos.Count - 1;
                    }

                    _switchToLastState = false;
                    // The list is replaced as a whole, so per-entry values held only in the old
                    // entries are gone until set again.
                    StateInfos = tempStateInfos;

                    // The SelectedFrameIndex setter reloads only when the value changes. Resetting
                    // the backing field to -1 forces a reload of the same index with the fresh
                    // entries.
                    if (selectedFrameIndex == currentSelectedFrameIndex)
                    {
                        selectedFrameIndex = -1; // Trick to get the UI to update
                    }
                    SelectedFrameIndex = currentSelectedFrameIndex;
                }

                // The entry picked through activeIndex gets the translated initial-state text when
                // the server sent no name for it.
                if (activeIndex >= 0 && activeIndex < StateInfos.Count && String.IsNullOrEmpty(StateInfos[activeIndex].Name))
                {
                    string s = "";
                    SessionResources.Get().TranslatePresentation("Initial state", ref s);
                    StateInfos[activeIndex].Name = s;
                }
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }

        #region IView implementation
        public void PrepareToClose() { }

        /// <summary>
        /// Raises a notification only when the text actually changes.
        /// </summary>
        public string FrameName
        {
            get { return frameName; }
            set
            {
                if (frameName != value)
                {
                    frameName = value;
                    NotifyPropertyChanged("FrameName");
                }
            }
        }

        /// <summary>
        /// Also notifies HasDescription, which is derived from this value.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    NotifyPropertyChanged("Description");
                    NotifyPropertyChanged("HasDescription");
                }
            }
        }

        /// <summary>
        /// Empty when no list has been loaded or nothing valid is selected.
        /// </summary>
        public string TransitionTime
        {
            get
            {
                if (stateInfos == null || selectedFrameIndex < 0 || selectedFrameIndex >= stateInfos.Count)
                {
                    return "";
                }

                return stateInfos[selectedFrameIndex].TransitionTime;
            }
        }

        /// <summary>
        /// Plain list with no change events of its own; SetupAvailableThemes raises the property
        /// notification after replacing it.
        /// </summary>
        public List<ThemeFile> AvailableThemes { get; set; }

        /// <summary>
        /// Starts as an entry with an empty key so the setter's comparison on Key never meets a
        /// null reference.
        /// </summary>
        private ThemeFile _selectedAvailableTheme = new ThemeFile("", "");
        /// <summary>
        /// Null entries and folder headers (empty Key) are ignored. A different key that is not the
        /// scenario path is stored and, if the file can be found, loaded: the theme is switched
        /// only when its title differs from the current session title. In on-the-fly sessions the
        /// title is then published. The same key or the scenario path is just stored.
        /// </summary>
        public ThemeFile SelectedAvailableTheme
        {
            get
            {
                return _selectedAvailableTheme;
            }
            set
            {
                if (value == null || string.IsNullOrEmpty(value.Key))
                {
                    return;
                }

                if (!value.Key.Equals(_selectedAvailableTheme.Key) && value.Key != SessionManager.get().ScenarioFilePath)
                {
                    _selectedAvailableTheme = value;
                    // You probably won't have many scenarios to choose from, so this synchronous operation is acceptable.
                    string path = value.Key;
                    // In case the themes path is relative, we append the local theme path to it
                    if (!System.IO.File.Exists(path))
                    {
                        // Key "Basic" becomes Basic.thx inside _localThemeDir.
                        path = System.IO.Path.Combine(_localThemeDir, value.Key) + ".thx";
                    }
                    if (System.IO.File.Exists(path))
                    {
                        if (_selectedAvailableTheme.Title != this.currentSessionDescriptor.paramValue)
                        {
                            SessionManager.get().switchTheme(path);
                            // The backing field is set directly, so the setter neither reloads nor
                            // notifies here.
                            selectedFrameIndex = 0;

                        }
                        string temp = _selectedAvailableTheme.Title;
                        if(!string.IsNullOrEmpty(temp) && SessionManager.get().IsOnTheFly)
                        {
                            currentSessionDescriptor.paramValue = temp;
                        }
                    }
                }
                else
                {
                    this._selectedAvailableTheme = value;
                }
            }
        }

        /// <summary>
        /// Read on every call, so it follows the session's current master status.
        /// </summary>
        public bool IsMaster
        {
            get
            {
                return SessionManager.get().isMasterClient();
            }
        }

        /// <summary>
        /// False when nothing valid is selected, or when the selected entry has the smallest Id in
        /// the list. With Ids 3, 5 and 9, the state with Id 3 cannot be deleted.
        /// </summary>
        public bool CanDeleteState
        {
            get
            {
                if (selectedFrameIndex < 0 || selectedFrameIndex >= this.stateInfos.Count)
                {
                    return false;
                }
                else
                {
                    int iMinState = Int32.MaxValue;
                    foreach (ThemeStateInfo_VM stateInfo in stateInfos)
                    {
                        if (stateInfo.Id < iMinState)
                        {
                            iMinState = stateInfo.Id;
                        }
                    }
                    if (this.stateInfos[this.selectedFrameIndex].Id == iMinState)
                    {
                        return false; // Cannot delete the state with the first scenarioInterval
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Each get returns a new command. The command repeats the lowest-Id check and shows a
        /// message instead of deleting. Before asking the server to delete by Id, it moves the
        /// backing index one entry up, so a neighbour stays selected; deleting index 2 leaves index
        /// 1. The setter is bypassed, so nothing reloads here. Failures are reported.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    try
                    {
                        int iMinState = Int32.MaxValue;
                        foreach (ThemeStateInfo_VM stateInfo in stateInfos)
                        {
                            if (stateInfo.Id < iMinState)
                            {
                                iMinState = stateInfo.Id;
                            }
                        }
                        if (this.stateInfos[this.selectedFrameIndex].Id == iMinState)
                        {
                            System.Windows.Forms.MessageBox.Show(global::FensaRel.Properties.Resources.Warning_CannotRemoveInitialState);
                            return;
                        }

                        int stateId = this.stateInfos[this.selectedFrameIndex].Id;
                        if (this.selectedFrameIndex > 0)
                        {
                            this.selectedFrameIndex--;
                        }
                        NetClientManager.sGet().DeleteState(stateId);
                    }
                    catch (Exception ex)
                    {
                        ClientWarningManager.get().reportException(ex);
                    }
                });
            }
        }

        public bool HasDescription
        {
            get
            {
                return !String.IsNullOrEmpty(Description);
            }
        }

        /// <summary>
        /// Passes through the selected entry's flag; false when nothing valid is selected.
        /// </summary>
        public bool AllOthersSetToDefault
        {
            get
            {
                if (SelectedFrameIndex < 0 || SelectedFrameIndex >= stateInfos.Count)
                {
                    return false;
                }

                return stateInfos[SelectedFrameIndex].AllOthersSetToDefault;
            }
        }

        /// <summary>
        /// Getter: a negative stored threshold stands for the manikin default, and with no valid
        /// selection the text is "25". Setter: the value must be an integer string. It is written
        /// to the state only when a valid entry is selected and no load is in progress. A negative
        /// value becomes the manikin default. The value is remembered per state Id and sent to the
        /// server together with the shock count.
        /// </summary>
        public string EnergyThreshold
        {
            get
            {
                if(SelectedFrameIndex >= 0 && SelectedFrameIndex < stateInfos.Count)
                {
                    if(stateInfos[SelectedFrameIndex].DefaultShockThreshold < 0)
                    {
                        return _defaultEnergyThresholdForManikin.ToString();
                    }
                    return stateInfos[SelectedFrameIndex].DefaultShockThreshold.ToString();

                }
                return "25";
            }
            set
            {
                if (SelectedFrameIndex >= 0 && SelectedFrameIndex < stateInfos.Count && !updatingSelectedFrame)
                {
                    stateInfos[SelectedFrameIndex].DefaultShockThreshold = Int32.Parse(value);
                    if(stateInfos[SelectedFrameIndex].DefaultShockThreshold < 0)
                    {
                        stateInfos[SelectedFrameIndex].DefaultShockThreshold = _defaultEnergyThresholdForManikin;
                    }
                    _energyThresholdDefaults[stateInfos[SelectedFrameIndex].Id] = stateInfos[SelectedFrameIndex].DefaultShockThreshold;
                    NetClientManager.sGet().SetWaitingForShocksState(stateInfos[SelectedFrameIndex].Id, stateInfos[SelectedFrameIndex].DefaultNrShocks, stateInfos[SelectedFrameIndex].DefaultShockThreshold);
                }

                NotifyPropertyChanged(() => EnergyThreshold);
                // Keeps the slider in step. A value between two steps moves the slider, and the
                // slider writes the stepped value back. For example, "120" maps to index 3, the
                // slider then sets "150", and 150 maps to index 3 again, which ends the loop.
                int thresholdSliderValue = mapThresholdValuesToThresholdSlider(Int32.Parse(value));
                if (_thresholdSliderValue != thresholdSliderValue)
                {
                    ThresholdSliderValue = thresholdSliderValue;
                }
            }
        }
        /// <summary>
        /// Filled from the manikin capabilities; it stays 0 until UpdateGUIFromCapabilities has
        /// run.
        /// </summary>
        int _defaultEnergyThresholdForManikin;

        /// <summary>
        /// Highest slider position, equal to the last index of energyThresholdValues.
        /// </summary>
        int _thresholdSliderMax = 0;
        public int ThresholdSliderMax
        {
            get
            {
                return _thresholdSliderMax;
            }
            set
            {
                _thresholdSliderMax = value;
                NotifyPropertyChanged(() => ThresholdSliderMax);
            }
        }
        int _thresholdSliderValue = 0;
        /// <summary>
        /// Every slider move rewrites EnergyThreshold with the value at that position, which also
        /// sends it to the server unless a state is loading.
        /// </summary>
        public int ThresholdSliderValue
        {
            get
            {
                return _thresholdSliderValue;
            }
            set
            {
                _thresholdSliderValue = value;
                NotifyPropertyChanged(() => ThresholdSliderValue);
                EnergyThreshold = mapThresholdSliderToThresholdValues(value).ToString();
            }
        }
        /// <summary>
        /// Returns the index of the first value at or above the given joules, so values between
        /// steps round up; for example 120 J maps to index 3 (150) in the built-in list, and
        /// anything above the last value returns the last index.
        /// </summary>
        private int mapThresholdValuesToThresholdSlider(int jouleValue)
        {
            int index = 0;
            foreach (int val in energyThresholdValues)
            {
                if (val >= jouleValue)
                {
                    return index;
                }
                ++index;
            }
            // With an empty list the loop never runs and index 0 is returned.
            return Math.Max(index - 1, 0);
        }
        private int mapThresholdSliderToThresholdValues(int sliderValue)
        {
            // Throws when sliderValue is outside the array.
            return energyThresholdValues[sliderValue];
        }
        /// <summary>
        /// Built-in joule steps, replaced by the manikin's own choices when it offers a threshold
        /// feature.
        /// </summary>
        private int[] energyThresholdValues = new int[] { 25, 50, 100, 150, 200, 250, 300, 360 };

        /// <summary>
        /// Getter: 0 when nothing valid is selected, or when the list is missing, because the
        /// exception is swallowed. Setter: writes to the state and sends the count with the current
        /// threshold to the server only outside a load, then always notifies; any exception is
        /// swallowed.
        /// </summary>
        public int DefaultNrShocks
        {
            get
            {
                try
                {
                    if (SelectedFrameIndex >= 0 && SelectedFrameIndex < stateInfos.Count)
                    {
                        return stateInfos[SelectedFrameIndex].DefaultNrShocks;
                    }
                    
                }
                catch
                {
                }
                return 0;
            }
            set
            {
                try
                {
                    if (SelectedFrameIndex >= 0 && SelectedFrameIndex < stateInfos.Count && !updatingSelectedFrame)
                    {
                        stateInfos[SelectedFrameIndex].DefaultNrShocks = value;
                        NetClientManager.sGet().SetWaitingForShocksState(stateInfos[SelectedFrameIndex].Id, value, stateInfos[SelectedFrameIndex].DefaultShockThreshold);
                    }
                    NotifyPropertyChanged("DefaultNrShocks");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Switches shocks off when the selected state has any, which sends a count of 0 and keeps
        /// the threshold. Otherwise it restores the remembered count and threshold for that state
        /// Id, or uses 2 shocks at the manikin default. Example: a state first seen with 3 shocks
        /// at 200 J returns to 200 J and 3 shocks after being toggled off and on. Each assignment
        /// here is sent to the server separately.
        /// </summary>
        public ICommand ToggleShockActivationCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (DefaultNrShocks > 0)
                    {

                        DefaultNrShocks = 0;
                    }
                    else if (this.selectedFrameIndex >= 0 && this.selectedFrameIndex < this.stateInfos.Count && _shockCounterDefaults.ContainsKey(stateInfos[this.selectedFrameIndex].Id))
                    {
                        // Crazy logic below is the retain the selected shocks and shock threshold upon activation

                        EnergyThreshold = _energyThresholdDefaults[stateInfos[this.selectedFrameIndex].Id].ToString();
                        DefaultNrShocks = _shockCounterDefaults[stateInfos[this.selectedFrameIndex].Id];
                        // A remembered count of 0 falls back to 2 shocks, and a remembered
                        // threshold of 0 to the manikin default.
                        if(DefaultNrShocks == 0)
                        {
                            DefaultNrShocks = 2;
                            if(_energyThresholdDefaults[stateInfos[this.selectedFrameIndex].Id] == 0)
                            {
                                EnergyThreshold = _defaultEnergyThresholdForManikin.ToString();
                            }
                        }
                    }
                    else
                    {
                        DefaultNrShocks = 2;
                        EnergyThreshold = _defaultEnergyThresholdForManikin.ToString();
                    }
                });
            }
        }

        /// <summary>
        /// Moves one step up the list without passing the last position; the slider setter carries
        /// the change through to the state and the server.
        /// </summary>
        public ICommand IncreaseShockThresholdCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (ThresholdSliderValue < ThresholdSliderMax)
                    {
                        ThresholdSliderValue += 1;
                    }
                });
            }
        }
        /// <summary>
        /// Moves one step down the list without going below the first position.
        /// </summary>
        public ICommand DecreaseShockThresholdCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (ThresholdSliderValue > 0)
                    {
                        ThresholdSliderValue -= 1;
                    }
                });
            }
        }
        /// <summary>
        /// Loads the chosen state when the index changes; assigning the same value does nothing.
        /// The flag set first stops the shock setters, reached through slider and count updates,
        /// from writing back while loading. The load marks the entry selected and copies its name
        /// and description. It fetches the state's responses, filters and groups them into display
        /// items, adds media, sounds, trends and handlers, and then raises all dependent
        /// notifications.
        /// </summary>
        public int SelectedFrameIndex
        {
            get { return selectedFrameIndex; }
            set
            {
                if (selectedFrameIndex != value)
                {
                    updatingSelectedFrame = true;
                    selectedFrameIndex = value;

                    // Both lists are cleared in place, so bound views see their items removed
                    // before the new ones arrive.
                    frameParams.Clear();
                    frameRowParams.Clear();
                    if (selectedFrameIndex >= 0 && selectedFrameIndex < stateInfos.Count)
                    {
                        foreach (ThemeStateInfo_VM sInfo in stateInfos)
                        {
                            sInfo.IsSelected = false;
                        }
                        stateInfos[SelectedFrameIndex].IsSelected = true;

                        FrameName = stateInfos[SelectedFrameIndex].Name;
                        Description = stateInfos[SelectedFrameIndex].Description;

                        ExtendedStateInfo extendedStateInfo = NetClientManager.sGet().GetResponsesInState(stateInfos[SelectedFrameIndex].Id);
                        // Sends the shock count and threshold stored on the server for this state
                        // back to the server as soon as the state is selected.
                        NetClientManager.sGet().SetWaitingForShocksState(extendedStateInfo.id, extendedStateInfo.defaultNrShocksToEnterState, extendedStateInfo.defaultShockThreshold);
                        Dictionary<AllResponsesEnum, ParameterSettingInfo> valueMap = new Dictionary<AllResponsesEnum, ParameterSettingInfo>();
                        ManikinNameEnum manikin = SessionManager.get().ManikinType;
                        bool manuallySet = false;
                        bool artificialBreathingSet = false;
                        List<ParameterSettingInfo> filteredParamsWithValues = new List<ParameterSettingInfo>();
                        // Six on/off style responses are dropped when their value counts as normal
                        // against the manikin default, so they appear only when changed. A
                        // parameter whose name cannot be converted is dropped by the empty catch.
                        foreach (ParameterSettingInfo param in extendedStateInfo.paramsWithValues)
                        {
                            try
                            {
                                if (param.parameterEnumName.Equals(AllResponsesEnumToString(AllResponsesEnum.Zalrevel_Response_RemoveFilter_Compressions)) ||
                                    param.parameterEnumName.Equals(AllResponsesEnumToString(AllResponsesEnum.Zalrevel_Response_RemoveFilter_Ventilations)) ||
                                    param.parameterEnumName.Equals(AllResponsesEnumToString(AllResponsesEnum.Response_Airway_Pulses)) ||
                                    param.parameterEnumName.Equals(AllResponsesEnumToString(AllResponsesEnum.Response_Airway_ExtraSystole)) ||
                                    param.parameterEnumName.Equals(AllResponsesEnumToString(AllResponsesEnum.Response_Cpr_Stacking)) ||
                                    param.parameterEnumName.Equals(AllResponsesEnumToString(AllResponsesEnum.Response_Lung_CprPhysiology))
                                    )
                                {
                                    CreateNewState_ViewModel.ResponseStatus status =
                                        new CreateNewState_ViewModel.ResponseStatus(
                                            AllResponsesEnumFromString(param.parameterEnumName),
                                            param.value,
                                            ManikinCapabilitiesModel.get().GetDefaultValue(
                                                AllResponsesEnumFromString(param.parameterEnumName), manikin));
                                    if (status.IsNormal) continue;
                                }

                                // An extra-systole value other than Standard counts as set on
                                // purpose.
                                if (param.parameterEnumName.Equals(AllResponsesEnumToString(AllResponsesEnum.Response_Airway_ExtraSystole)) && !param.value.Equals(ExtraSystoleEnumToString(ExtraSystoleEnum.Standard)))
                                {
                                    manuallySet = true;
                                }

                                // Any pulses parameter that survived the filter marks artificial
                                // breathing as set.
                                if (param.parameterEnumName.Equals(AllResponsesEnumToString(AllResponsesEnum.Response_Airway_Pulses)))
                                {
                                    artificialBreathingSet = true;
                                }

                                filteredParamsWithValues.Add(param);
                            }
                            catch
                            {
                            }
                        }

                        // Builds the value map keyed by response, so a later parameter for the
                        // same response replaces an earlier one.
                        PopulateOnlySupportedThemeFeaturesForSimulator(ref valueMap, filteredParamsWithValues);

                        // With pulses present and extra systole left at Standard, the
                        // extra-systole line is hidden.
                        if (artificialBreathingSet && !manuallySet)
                        {
                            valueMap.Remove(AllResponsesEnum.Response_Airway_ExtraSystole);
                        }

                        stateInfos[SelectedFrameIndex].UpdateFromExtendedInfo(extendedStateInfo);

                        #region Group responses
                        // A group is shown only when every part is in the map. Its values are
                        // rendered without units, and it is flagged as delayed or trending when
                        // any part has a delay or trend duration. Its parts are then removed from
                        // the map so they don't also appear as single items.
                        foreach (CombinedResponse combinedDef in _combinedResponsesDefinitions)
                        {
                            int uniqueKey = 0;
                            foreach (CombinedResponsePart part in combinedDef.Parts)
                            {
                                if (valueMap.ContainsKey(part.Response))
                                {
                                    ++uniqueKey;
                                }
                            }

                            if (uniqueKey == combinedDef.Parts.Count)
                            {
                                string title = combinedDef.Title;

                                int maxDelaySec = 0;
                                int maxTrendDurationSec = 0;
                                SessionResources.Get().TranslateResponse(title, false, ref title);
                                List<string> formatParts = new List<string>();
                                foreach (CombinedResponsePart part in combinedDef.Parts)
                                {
                                    string text = "";

                                    ParameterSettingInfo paramSetting;
                                    // A missing value, or a pulses value of "0", is shown as "-".
                                    if (!valueMap.TryGetValue(part.Response, out paramSetting) ||
                                        (part.Response == AllResponsesEnum.Response_Airway_Pulses && paramSetting.value == "0"))
                                    {
                                        text = "-";
                                    }
                                    else
                                    {
                                        text = this.TranslateResponseValueWithProfiledUnits(part.Response, manikin, paramSetting.value, false);
                                        if (paramSetting.setDelaySeconds > maxDelaySec)
                                        {
                                            maxDelaySec = paramSetting.setDelaySeconds;
                                        }
                                        if (paramSetting.setTrendDurationSeconds > maxTrendDurationSec)
                                        {
                                            maxTrendDurationSec = paramSetting.setTrendDurationSeconds;
                                        }
                                    }
                                    formatParts.Add(text);
                                }

                                string resString = String.Format(combinedDef.Formatting, formatParts.ToArray());
                                // A title plus value under 13 characters goes to the compact grid
                                // and longer ones take a full row. A 4-character title with
                                // "120/80" gives 10 and stays compact.
                                if (title.Length + resString.Length < 13)
                                {
                                    frameParams.Add(new FrameItemInfo_VM(title, resString, maxDelaySec > 0, maxTrendDurationSec > 0, combinedDef.ItemColorKey));
                                }
                                else
                                {
                                    frameRowParams.Add(new FrameItemInfo_VM(title, resString, maxDelaySec > 0, maxTrendDurationSec > 0, combinedDef.ItemColorKey, true));
                                }

                                foreach (var part in combinedDef.Parts)
                                {
                                    valueMap.Remove(part.Response);
                                }

                            }
                        }
                        #endregion

                        #region Add the remainder
                        List<FrameItemInfo_VM> shortItems = new List<FrameItemInfo_VM>();
                        List<FrameItemInfo_VM> longItems = new List<FrameItemInfo_VM>();
                        String translation = "";
                        // Remaining responses get the first translation kind; when that returns
                        // the name unchanged the second kind is tried. Values include units. Items
                        // longer than 13 characters in total go to full rows, and all compact
                        // items are added before all row items.
                        foreach (AllResponsesEnum response in valueMap.Keys)
                        {
                            string originalName = AllResponsesEnumToString(response);
                            SessionResources.Get().TranslateResponse(originalName, true, ref translation);
                            if (originalName == translation)
                            {
                                SessionResources.Get().TranslateResponse(originalName, false, ref translation);
                            }
                            ParameterSettingInfo setting = valueMap[response];
                            string rawValue = setting.value;
                            string valueText = TranslateResponseValueWithProfiledUnits(response, manikin, rawValue);
                            if (translation.Length + valueText.Length > 13)
                            {
                                longItems.Add(new FrameItemInfo_VM(translation, valueText, setting.setDelaySeconds > 0, setting.setTrendDurationSeconds > 0, originalName, true));
                            }
                            else
                            {
                                shortItems.Add(new FrameItemInfo_VM(translation, valueText, setting.setDelaySeconds > 0, setting.setTrendDurationSeconds > 0, originalName, false));
                            }
                        }


                        foreach (FrameItemInfo_VM item in shortItems)
                        {
                            frameParams.Add(item);
                        }

                        foreach (FrameItemInfo_VM item in longItems)
                        {
                            frameRowParams.Add(item);
                        }
                        #endregion

                        #region Media and sound
                        // Media, vocal sounds, trends and handlers always take full rows, labelled
                        // from resources and without a colour key.
                        foreach (String mediaName in extendedStateInfo.mediaShown)
                        {
                            frameRowParams.Add(new FrameItemInfo_VM(global::FensaRel.Properties.Resources.ThemeView_MediaShown, mediaName, false, false, null, true));
                        }
                        foreach (String soundName in extendedStateInfo.vocalSoundsPlayed)
                        {
                            frameRowParams.Add(new FrameItemInfo_VM(global::FensaRel.Properties.Resources.ThemeView_VocalSoundPlayed, soundName, false, false, null, true));
                        }
                        foreach (String trendName in extendedStateInfo.trendsStarted)
                        {
                            frameRowParams.Add(new FrameItemInfo_VM(global::FensaRel.Properties.Resources.ThemeView_TrendStarted, trendName, false, false, null, true));
                        }
                        foreach (String handlerName in extendedStateInfo.handlersStarted)
                        {
                            frameRowParams.Add(new FrameItemInfo_VM(global::FensaRel.Properties.Resources.ThemeView_HandlerStarted, handlerName, false, false, null, true));
                        }
                        #endregion
                    }
                    // Runs even when the index is out of range, but syncs the slider and count
                    // only for a valid entry. A state first seen with shocks has its count and
                    // threshold remembered for the toggle command.
                    if (SelectedFrameIndex >= 0 && SelectedFrameIndex < stateInfos.Count)
                    {
                        ThresholdSliderValue = mapThresholdValuesToThresholdSlider(stateInfos[SelectedFrameIndex].DefaultShockThreshold);
                        
                        DefaultNrShocks = stateInfos[selectedFrameIndex].DefaultNrShocks;
                        if (!_shockCounterDefaults.ContainsKey(stateInfos[selectedFrameIndex].Id) && DefaultNrShocks > 0)
                        {
                            _shockCounterDefaults[stateInfos[selectedFrameIndex].Id] = DefaultNrShocks;
                            _energyThresholdDefaults[stateInfos[SelectedFrameIndex].Id] = DefaultNrShocks == 0 ? _defaultEnergyThresholdForManikin : stateInfos[SelectedFrameIndex].DefaultShockThreshold;
                        }
                    }
                    NotifyPropertyChanged(() => CanDeleteState);
                    NotifyPropertyChanged(() => FrameParams);
                    NotifyPropertyChanged(() => FrameRowParams);
                    NotifyPropertyChanged(() => SelectedFrameIndex);
                    NotifyPropertyChanged(() => AllOthersSetToDefault);
                    NotifyPropertyChanged(() => TransitionTime);
                    NotifyPropertyChanged(() => DefaultNrShocks);
                    NotifyPropertyChanged(() => EnergyThreshold);
                    NotifyPropertyChanged(() => ThresholdSliderValue);
                    NotifyPropertyChanged(() => IsNotFirstState);
                    NotifyPropertyChanged(() => IsNotLastState);
                    // Cleared only after all notifications, so setters run by bindings during them
                    // still see a load in progress.
                    updatingSelectedFrame = false;
                }
            }
        }

        /// <summary>
        /// Keeps parameters whose names start with the auscultation or pulses prefixes, or that the
        /// manikin supports, even though those two groups may lack a capability entry. A later
        /// parameter for the same response replaces an earlier one. An exception is reported and
        /// stops the filling at that point, keeping what was added.
        /// </summary>
        private void PopulateOnlySupportedThemeFeaturesForSimulator(ref Dictionary<AllResponsesEnum, ParameterSettingInfo> valueMap, List<ParameterSettingInfo> parameters)
        {
            try
            {
                if (valueMap != null && parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        /* Even though Heart auscultation sound and Pulsation isn't available in product md, but those maybe is set from the scenario builder.   */
                        /* Force printing those even though it is not visible ConfigurationTool screens                                                         */
                        if (param.parameterEnumName.StartsWith("Zalrevel.Response.Auscultation") || param.parameterEnumName.StartsWith("Zalrevel.Response.Pulses") ||
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnumFromString(param.parameterEnumName), SessionManager.get().ManikinType))
                        {
                            valueMap[AllResponsesEnumFromString(param.parameterEnumName)] = param;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }

        /// <summary>
        /// Converts numerical response values into humanly readable text with their units
        /// </summary>
        /// <param name="key">The response</param>
        /// <param name="manikin">The manikin that contains the response</param>
        /// <param name="rawValue">The response value as received by the server</param>
        /// <param name="showUnit">Indicates if the unit should be included in the output (e.g. cmH2O)</param>
        /// <returns>The response value as should be shown to the user</returns>
        private string TranslateResponseValueWithProfiledUnits(AllResponsesEnum key, ManikinNameEnum manikin, string rawValue, bool showUnit = true)
        {
            string text = "";
            var resString = AllResponsesEnumToString(key);
            switch (key)
            {
                case AllResponsesEnum.Response_Icp_LeftIcp:
                case AllResponsesEnum.Response_Icp_RightIcp:
                case AllResponsesEnum.Response_Icp_Minimum:
                    text = ProfileManager.get().ConvertICP(double.Parse(rawValue,CultureInfo.InvariantCulture)).ToString() + (showUnit ? " " + ProfileManager.get().GetICPUnitName() : "");
                    break;

                case AllResponsesEnum.Zalrevel_Response_Ultrasound_Endtidal_PCO2:
                case AllResponsesEnum.Zalrevel_Response_Ultrasound_Routine_PCO2:
                    text = ProfileManager.get().ConvertCO2(double.Parse(rawValue, CultureInfo.InvariantCulture)).ToString() + (showUnit ? " " + ProfileManager.get().GetCO2UnitName() : "");
                    break;

                case AllResponsesEnum.Zalrevel_Response_Temp_Both:
                case AllResponsesEnum.Zalrevel_Response_Temp_TempBodyMax:
                case AllResponsesEnum.Zalrevel_Response_Temp_TempBodyMin:
                case AllResponsesEnum.Zalrevel_Response_Temp_TempRoomMax:
                case AllResponsesEnum.Zalrevel_Response_Temp_TempRoomMin:
                    text = ProfileManager.get().ConvertTemperature(double.Parse(rawValue, CultureInfo.InvariantCulture)).ToString() + (showUnit ? " " + ProfileManager.get().GetTemperatureUnitName() : "");
                    break;

                default:
                    if(!TryGetIntegerEnumValue(key, manikin, rawValue, out text))
                    {
                        SessionResources.Get().TranslateResponseValue(resString, rawValue, true, ref text);
                        if (rawValue == text && showUnit)
                        {
                            // There was no translation for the display value, so we have to rely on the unit instead.
                            SessionResources.Get().TranslateResponseValue(resString, rawValue, false, ref text);
                        }
                    }
                    break;

            }

            return text;
        }

        /// <summary>
        /// Performs a best-effort translation of integer value to its Listbox-Control-shown-counterpart (eg. 1500 -> 15 cmH20)
        /// </summary>
        /// <param name="response">The response to translate</param>
        /// <param name="manikin">The manikin that contains the response</param>
        /// <param name="value">The value to translate</param>
        /// <param name="text">Receptacle for the translated value</param>
        /// <returns>True if the translation was done with a helper value. False if no choices were found</returns>
        internal static bool TryGetIntegerEnumValue(AllResponsesEnum response, ManikinNameEnum manikin, string value, out string text)
        {
            var model = ManikinCapabilitiesModel.get();

            bool valid;
            bool isOverride;

            if (model.GetDataType(response, manikin, out valid, out isOverride) != DATATYPE_INTEGER)
            {
                text = value;
                return false;
            }
            try
            {
                var map = model.GetEnumMap(response, out _, manikin);
                var choices = map.GetChoices();
                if (choices.Count < 1)
                {
                    text = value;
                    isOverride = false;
                    return false;
                }

                if (!int.TryParse(value, out var val))
                {
                    text = value;
                    isOverride = false;
                    return false;
                }
                var distance = int.MaxValue;

                var reverseMatch = value;
                foreach (var choice in choices)
                {
                    //Try int-parsing the upper value of the choice
                    if (int.TryParse(map.LookUp(choice.Name), out var upperValue))
                    {
                        var d = Math.Abs(upperValue - val);
                        if (d < distance)
                        {
                            distance = d;
                            reverseMatch = AllResponsesEnumToString(response) + "_Mapping_" + choice.Name;
                        }
                    }
                }

                SessionResources.Get().Translate(reverseMatch, null, out var translated);
                if (string.IsNullOrEmpty(translated) || translated == reverseMatch)
                {
                    text = value;
                }
                else
                {
                    text = translated;
                }

                isOverride = true;
            }
            catch(Exception ex)
            {
                Log.Info("Error handling enum choices", ex);

                text = value;
                isOverride = false;
            }

            return isOverride;
        }

        /// <summary>
        /// Reused across selections: the setter clears and refills it in place, and replacing the
        /// list object raises its own notification.
        /// </summary>
        private BindingList<FrameItemInfo_VM> frameParams = new BindingList<FrameItemInfo_VM>();
        public BindingList<FrameItemInfo_VM> FrameParams
        {
            get { return frameParams; }
            set
            {
                if (frameParams != value)
                {
                    frameParams = value;
                    NotifyPropertyChanged("FrameParams");
                }
            }
        }


        /// <summary>
        /// Full-row items: long values and every media, sound, trend and handler entry.
        /// </summary>
        private BindingList<FrameItemInfo_VM> frameRowParams = new BindingList<FrameItemInfo_VM>();
        public BindingList<FrameItemInfo_VM> FrameRowParams
        {
            get { return frameRowParams; }
            set
            {
                if (frameRowParams != value)
                {
                    frameRowParams = value;
                    NotifyPropertyChanged("FrameRowParams");
                }
            }
        }

        /// <summary>
        /// Null until UpdateFrames first receives a state array; the members that read its Count
        /// assume that has happened.
        /// </summary>
        private BindingList<ThemeStateInfo_VM> stateInfos;
        public BindingList<ThemeStateInfo_VM> StateInfos
        {
            get { return stateInfos; }
            set
            {
                if (stateInfos != value)
                {
                    stateInfos = value;
                    NotifyPropertyChanged("StateInfos");
                }
            }
        }

        /// <summary>
        /// Records the selected index as last active before asking the server, so a later refresh
        /// that sees this state active leaves the selection where it is. Does nothing when nothing
        /// valid is selected.
        /// </summary>
        private void Activate()
        {
            #region ScenarioTimelineIPC_PI_16_4898
            if (0 <= this.SelectedFrameIndex && this.SelectedFrameIndex < this.stateInfos.Count)
            {
                _lastActiveState = SelectedFrameIndex;
                NetClientManager.sGet().SetActiveState(stateInfos[this.SelectedFrameIndex].Id, 0, "LINEAR");
            }
            #endregion ScenarioTimelineIPC_PI_16_4898
        }

        /// <summary>
        /// Moves the state by Id to the target position and selects that index at once. Equal or
        /// negative indexes are ignored.
        /// </summary>
        public void DragDropStatesEx(int sourceIndex, int targetIndex)
        {
            if (sourceIndex >= 0 && targetIndex >= 0 && sourceIndex != targetIndex)
            {
                NetClientManager.sGet().MoveState(this.stateInfos[sourceIndex].Id, targetIndex);
                this.SelectedFrameIndex = targetIndex;
            }
        }

        /// <summary>
        /// Positions are list indexes. Each move asks the server to move the state by Id, then
        /// selects the index where it should now be. Bounds are checked by the calling commands.
        /// </summary>
        public void MoveStates(StateMovement eMove)
        {
            if (StateMovement.eSetAsInitalState == eMove)
            {
                NetClientManager.sGet().MoveState(this.stateInfos[this.SelectedFrameIndex].Id, 0);
                this.SelectedFrameIndex = 0;
                stateInfos[selectedFrameIndex].IsSelected = true;

            }
            else if (StateMovement.eMoveOneUp == eMove)
            {
                NetClientManager.sGet().MoveState(stateInfos[SelectedFrameIndex].Id, this.SelectedFrameIndex - 1);
                this.SelectedFrameIndex = this.SelectedFrameIndex - 1;
            }
            else if (StateMovement.eMoveOneDown == eMove)
            {
                NetClientManager.sGet().MoveState(stateInfos[SelectedFrameIndex].Id, this.SelectedFrameIndex + 1);
                this.SelectedFrameIndex = this.SelectedFrameIndex + 1;
            }
        }
        public bool IsNotFirstState
        {
            get
            {
                return this.SelectedFrameIndex > 0;
            }

        }

        /// <summary>
        /// Notified together with IsNotFirstState whenever a state is loaded, so move buttons
        /// follow the selection.
        /// </summary>
        public bool IsNotLastState
        {
            get
            {
                return this.SelectedFrameIndex < this.stateInfos.Count - 1;
            }
        }

        /// <summary>
        /// Does nothing when the first entry is already selected.
        /// </summary>
        public ICommand SetAsInitialState
        {
            get
            {
                return new RelayCommand(o =>
                {
                    try
                    {
                        if (this.SelectedFrameIndex > 0)
                        {
                            this.MoveStates(StateMovement.eSetAsInitalState);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientWarningManager.get().reportException(ex);
                    }
                });
            }
        }

        public ICommand MoveOneUp
        {
            get
            {
                return new RelayCommand(o =>
                {
                    try
                    {
                        this.MoveStates(StateMovement.eMoveOneUp);
                    }
                    catch (Exception ex)
                    {
                        ClientWarningManager.get().reportException(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Moves down only when the selection is not the last entry.
        /// </summary>
        public ICommand MoveOneDown
        {
            get
            {
                return new RelayCommand(o =>
                {
                    try
                    {
                        int iSelectedFIndex = SelectedFrameIndex;
                        int iCount = stateInfos.Count;
                        if (iSelectedFIndex < iCount -1 )
                        {
                            this.MoveStates(StateMovement.eMoveOneDown);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientWarningManager.get().reportException(ex);
                    }
                });
            }
        }
        public ICommand SaveThemeCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    saveTheme();
                });
            }
        }

        /// <summary>
        /// Asks the session to save under a new name; an empty result ends here. In on-the-fly
        /// sessions it publishes the saved name and rebuilds the theme list. It also records the
        /// file in the persisted recent list and marks it as the selected scenario. Failures are
        /// reported.
        /// </summary>
        private void saveTheme()
        {
            try
            {
                string savedFilePath = SessionManager.get().saveCurrentThemeAs(null);
                if(!string.IsNullOrEmpty(savedFilePath) && SessionManager.get().IsOnTheFly)
                {
                    string Name = System.IO.Path.GetFileNameWithoutExtension(savedFilePath);
                    currentSessionDescriptor.paramValue = Name; //Assigning the current scenario name in ITS to the update variable
                    SetupAvailableThemes();
                    //Also update the persisted list of user theme files to prevent issues when the user wants the scenario update later. 
                    var scenarioListVM = new ScenarioList_ViewModel();
                    scenarioListVM.InitializeList(false, false);
                    SelectScenarioPersistedData persistedData = scenarioListVM.GetPersistedPreferences(false);

                    // Timestamped now. Replacing an entry with the same path, inserting at the
                    // front and trimming means a sixth file drops the oldest one from the end.
                    RecentFile file = new RecentFile();
                    file.DateTime = DateTime.Now;
                    file.Name = Name;
                    file.Path = savedFilePath;

                    // The same path is replaced rather than duplicated, the newest file goes first
                    // and the list is capped at five; a missing list is created first.
                    if (persistedData.RecentFiles != null) // If user already have any modified scenario 
                    {
                        foreach (var f in persistedData.RecentFiles) // If one previous scenario has the same path override it entirely and then break.
                        {
                            if (f.Path == file.Path)
                            {
                                persistedData.RecentFiles.Remove(f);
                                break;
                            }
                        }
                    }
                    else
                    {
                        persistedData.RecentFiles = new List<RecentFile>();
                    }
                    persistedData.RecentFiles.Insert(0, file);
                    if ( persistedData.RecentFiles.Count > 5)
                    {
                        persistedData.RecentFiles.RemoveAt(persistedData.RecentFiles.Count - 1);
                    }

                    persistedData.SelectedScenario = savedFilePath; // Make last saved scenario as the last active scenario.
                    scenarioListVM.PersistPreferences(false, persistedData);
                }
                }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }
        /// <summary>
        /// USES BOTH SELECTED FRAME AND INFO IN STATE, SHOULD NOT BE USED AFTER CHANGING SELECTED FRAME.
        /// </summary>
        public void SaveTheme()
        {
            try
            {

                // Updates the state whose name matches the selected entry's, using the first
                // match. It copies the shown shock count, threshold and transition type. The
                // transition time is parsed from its text, and when parsing fails the built
                // state's own time is kept. Then the theme file is saved. Nothing is saved when
                // the state object cannot be built.
                string name = stateInfos[SelectedFrameIndex].Name;
                CreateNewState_ViewModel createNewStateVM = CreateNewState_ViewModel.CreateWithoutDialog(name, stateInfos);
                if (createNewStateVM != null)
                {
                    foreach (ThemeStateInfo_VM si in stateInfos)
                    {
                        if (si.Name.Equals(name))
                        {
                            ExtendedStateInfo state = createNewStateVM.GetState(si.Id);

                            state.defaultNrShocksToEnterState = DefaultNrShocks;
                            state.defaultShockThreshold = Int32.Parse(EnergyThreshold);
                            try
                            {
                                state.transitionTime = (int)TransitionControl_ViewModel.GetStringAsTime(TransitionTime).Value.TotalSeconds;
                            }
                            catch
                            {
                            }
                            state.transitionTypeEnum = stateInfos[selectedFrameIndex].TransitionType.ToString();
                            _switchToLastState = false;
                            NetClientManager.sGet().UpdateState(state, SessionResources.Get().GetSessionLanguage().ToString());
                            break;
                        }
                    }
                    this.saveTheme();
                }
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }
        /// <summary>
        /// Opens the new-state dialog pre-filled with the selected name, or empty when there is
        /// none. A name that already exists updates that state in place. Otherwise the server
        /// creates one: Id 0 is reported as a failure, and any other Id gets the shown shock
        /// settings, zero transition time and a linear curve. The pending-new-state flag makes the
        /// next refresh select it.
        /// </summary>
        public ICommand NewStateFromCurrentCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    try
                    {
                        string lastTypedStateName = "";
                        try
                        {
                            lastTypedStateName = this.stateInfos[this.SelectedFrameIndex].Name;
                        }
                        catch
                        {
                        }
                        CreateNewState_ViewModel createNewStateVM = CreateNewState_ViewModel.CreateDialog(lastTypedStateName, stateInfos);
                        if (createNewStateVM != null)
                        {
                            if (createNewStateVM.ValidateInput() == CreateNewState_ViewModel.ValidationErrorEnum.NameAlreadyExists)
                            {
                                foreach (ThemeStateInfo_VM si in stateInfos)
                                {
                                    if (si.Name.Equals(createNewStateVM.Input))
                                    {
                                        ExtendedStateInfo state = createNewStateVM.GetState(si.Id);

                                        state.defaultNrShocksToEnterState = DefaultNrShocks;
                                        state.defaultShockThreshold = Int32.Parse(EnergyThreshold);
                                        try
                                        {
                                            state.transitionTime = (int)TransitionControl_ViewModel.GetStringAsTime(TransitionTime).Value.TotalSeconds;
                                        }
                                        catch
                                        {
                                        }
                                        state.transitionTypeEnum = stateInfos[selectedFrameIndex].TransitionType.ToString();
                                        _switchToLastState = false;
                                        NetClientManager.sGet().UpdateState(state, SessionResources.Get().GetSessionLanguage().ToString());
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                int id = NetClientManager.sGet().CreateState(createNewStateVM.Input, SessionResources.Get().GetSessionLanguage().ToString());
                                if (id == 0)
                                {
                                    ClientWarningManager.get().reportError("Unable to create state");
                                }
                                else
                                {
                                    ExtendedStateInfo state = createNewStateVM.GetState(id);

                                    // force to switch to new state when update state
                                    _switchToLastState = true;
                                    state.defaultNrShocksToEnterState = DefaultNrShocks;
                                    state.defaultShockThreshold = Int32.Parse(EnergyThreshold);
                                    state.transitionTime = 0;
                                    state.transitionTypeEnum = TrendCurveEnumToString(TrendCurveEnum.Linear);

                                    NetClientManager.sGet().UpdateState(state, SessionResources.Get().GetSessionLanguage().ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientWarningManager.get().reportException(ex);
                    }

                });
            }
        }

        public ICommand ActivateCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    Activate();
                });
            }
        }
        /// <summary>
        /// Opens the transition dialog with the selected entry's values. The callback stores the
        /// text on the entry, then takes a fresh copy of the state from the server. It overwrites
        /// the time only when the text parses, sets the curve type and sends the update. The
        /// callback uses whatever index is selected when it runs.
        /// </summary>
        public ICommand ShowTransitionSettingsCommand
        {
            get
            {
                return new RelayCommand(o =>
                {

                    try
                    {
                        ThemeStateInfo_VM currentFrame = stateInfos[selectedFrameIndex];
                        SetTransitionDialog_View.CreateDialog(System.Windows.Application.Current.MainWindow, currentFrame.TransitionTime, currentFrame.TransitionType, vm =>
                        {
                            stateInfos[SelectedFrameIndex].TransitionTime = vm.Transition.TransitionTime;
                            ExtendedStateInfo state = NetClientManager.sGet().GetResponsesInState(stateInfos[selectedFrameIndex].Id);
                            var time = TransitionControl_ViewModel.GetStringAsTime(vm.Transition.TransitionTime);
                            if (time.HasValue)
                            {
                                state.transitionTime = (int) (time.Value.TotalSeconds);
                            }
                            state.transitionTypeEnum = TrendCurveEnumToString(vm.Transition.TransitionType);
                            NetClientManager.sGet().UpdateState(state, SessionResources.Get().GetSessionLanguage().ToString());
                        });
                    }
                    catch (Exception ex)
                    {
                        ClientWarningManager.get().reportException(ex);
                    }
                });
            }
        }
        #endregion

        #region ViewEvents
        /// <summary>
        /// Raised by Close; nothing happens when no handler is attached.
        /// </summary>
        public event System.Action RequestClose;

        private void Close()
        {
            if (RequestClose != null)
            {
                RequestClose();
            }
        }
        #endregion

        #region Commands
        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    Close();
                });
            }
        }
        #endregion

        /// <summary>
        /// Resets GUI that depends upon translated resources.
        /// </summary>
        public void LanguageUpdated()
        {
            // Takes the refresh path that keeps the selection; the forced reload in UpdateFrames
            // rebuilds the items with the new translations.
            FrameNameChanged(null, null);
        }
        #region Internals
        /// <summary>
        /// One group definition. Its colour key is the first part's response name, so the part list
        /// must not be empty.
        /// </summary>
        private class CombinedResponse
        {
            public string Title;
            public string Formatting;
            public List<CombinedResponsePart> Parts;
            public string ItemColorKey;

            public CombinedResponse(string aTitle, string aFormatting, List<CombinedResponsePart> aParts)
            {
                Title = aTitle;
                Formatting = aFormatting;
                Parts = aParts;
                ItemColorKey = AllResponsesEnumToString(aParts[0].Response);
            }
        }
        private class CombinedResponsePart
        {
            public AllResponsesEnum Response;

            public CombinedResponsePart(AllResponsesEnum aResponse)
            {
                Response = aResponse;
            }
        }

        /// <summary>
        /// One theme list entry. Key is a file path, or empty for a folder header. Title is the
        /// shown text, including the indent. IsSelectable is true only when Key names an existing
        /// file rather than a folder.
        /// </summary>
        public class ThemeFile
        {
            public string Key { get; set; }
            public string Title { get; set; }
            public bool IsSelectable
            {
                get { return System.IO.File.Exists(Key) && !System.IO.File.GetAttributes(Key).HasFlag(FileAttributes.Directory); }
            }

            public ThemeFile() { }
            public ThemeFile(string k, string v)
            {
                this.Key = k;
                this.Title = v;
            }

        }
        private List<CombinedResponse> _combinedResponsesDefinitions;
        /// <summary>
        /// Compared with the data type name reported by the capabilities model.
        /// </summary>
        const string DATATYPE_INTEGER = "Integer";
        /// <summary>
        /// -1 means nothing selected; setting the backing field directly skips the load done by
        /// SelectedFrameIndex.
        /// </summary>
        private int selectedFrameIndex = -1;
        /// <summary>
        /// True only while SelectedFrameIndex loads a state; the shock setters check it to avoid
        /// sending values that are being loaded.
        /// </summary>
        private bool updatingSelectedFrame = false;
        #endregion
        /// <summary>
        /// Kinds of move handled by MoveStates.
        /// </summary>
        public enum StateMovement : int { eSetAsInitalState, eMoveOneUp, eMoveOneDown };
    }
}
