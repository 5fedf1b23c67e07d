/*
 * Backs the dialog that names and fills a new theme state. The private constructor reads the live
 * value of every allowed response from server mirror parameters, turns it into text according to
 * its data type, and stores it with its default in ResponseStatusList. The user then edits Input,
 * which is checked against the names of existing states, and may open response selection dialogs
 * whose view models are kept for later. CreateDialog shows the view and returns the view model
 * only on OK, while CreateWithoutDialog skips the view; in both, the name is added once to the
 * session's unsaved edited states. GetState is called afterwards to turn the snapshot and the
 * chosen include options into an ExtendedStateInfo.
 */
using NetParamLibCS;
using Lleap.Ui.Base.Tools;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.ThemeView.Views;
using NetRpcLib;
using NetClientLib;
using SapsCommonResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FensaRel.Properties;
using ObsaVex;

namespace FensaRel.ThemeView.ViewModels
{
    /// <summary>
    /// Holds three things from construction until GetState: the response snapshot taken once by the
    /// constructor, the name typed by the user, and the include options set through the view and
    /// the selection commands.
    /// </summary>
    public class CreateNewState_ViewModel : Base_VM
    {
        /// <summary>
        /// One response's current value and its default, with a translated name for display.
        /// </summary>
        public class ResponseStatus : Base_VM
        {
            /// <summary>
            /// CreateState collects a response only when this is false, so this property decides
            /// which live values a new state records when no explicit selection is used.
            /// </summary>
            public bool IsNormal
            {
                get
                {
                    // The four auscultation preset responses count as normal when they read
                    // "Normal" in any case and have an empty default, because their stored default
                    // never equals that word.
                    if (Value.Equals("Normal", StringComparison.InvariantCultureIgnoreCase))
                        if (DefaultValue == "")
                            if (Response == AllResponsesEnum.Chest_Auscultation_Heart_PresetName ||
                                Response == AllResponsesEnum.Chest_Auscultation_LungLeft_TypePreset ||
                                Response == AllResponsesEnum.Chest_Auscultation_LungRight_TypePreset ||
                                Response == AllResponsesEnum.Chest_Auscultation_Bowel_PresetName)
                            {
                                return true;
                            }
                    // Otherwise normal means an exact, case-sensitive match with the default, so
                    // "1.0" and "1" differ; the double formatting in the constructor makes both
                    // sides match.
                    return (Value == DefaultValue);
                }
            }

            /// <summary>
            /// A preset only counts as chosen when it holds some other non-empty name; these checks
            /// are case-sensitive, unlike IsNormal.
            /// </summary>
            public bool IsValidPresetValue => Value.Length > 0 &&
                                              !Value.Equals("Normal") &&
                                              !Value.Equals("Custom") &&
                                              !Value.Equals("NotUsed");

            /// <summary>
            /// Built once by the three-argument constructor and not rebuilt if Value changes later;
            /// the parameterless constructor leaves it null.
            /// </summary>
            public string DisplayName { get; set; }
            public AllResponsesEnum Response { get; set; }
            /// <summary>
            /// Holds the live reading as text, formatted by the outer constructor, and
            /// CreateParameterSettingInfo copies it unchanged into the saved state.
            /// </summary>
            public string Value { get; set; }
            public string DefaultValue { get; set; }

            /// <summary>
            /// With this constructor every property starts null, so Value must be set before
            /// IsNormal or IsValidPresetValue is read, because both call methods on it.
            /// </summary>
            public ResponseStatus()
            { }

            /// <summary>
            /// aValue and aDefaultValue must already be in the same text form, because IsNormal
            /// compares them as plain strings.
            /// </summary>
            public ResponseStatus(AllResponsesEnum aResponse, string aValue, string aDefaultValue)
            {
                Response = aResponse;
                Value = aValue;
                DefaultValue = aDefaultValue;
                // Translation of response name
                string transName = "";
                // The translation calls take the response by its string name, the same form this
                // class uses as the parameter name when reading and saving values.
                SessionResources.Get().TranslateResponse(AllResponsesEnumToString(Response), ref transName);
                // Translation of response value name
                string transValueName = "";
                SessionResources.Get().TranslateResponseValue(AllResponsesEnumToString(Response), aValue, false, ref transValueName);

                // The same action-response test is used in CreateState, where action responses are
                // left out of the abnormal values.
                bool isActionResponse = Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get().IsActionResponse(Response);
                // Action responses show only their name; others add the translated value, for
                // example "Name (Value)".
                DisplayName = transName + (isActionResponse ? "" : " (" + transValueName + ")");
            }
        }

        /// <summary>
        /// Returns the list itself, not a copy, so names added through it are also rejected by
        /// ValidateInput.
        /// </summary>
        public List<string> ExistingStateNames { get { return existingStateNames; } }

        // This method is created on use-cases where wide resizes cannot be done on the FormConsoleApplicationBase
        public static CreateNewState_ViewModel CreateDialog(string selectedState, BindingList<ThemeStateInfo_VM> existingStates)
        {
            var v = new CreateNewState_View(Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService.Instance(null)); // Not using SessionManager since we get another instance on this use-cases
            var vm = new CreateNewState_ViewModel(existingStates);
            v.DataContext = vm;
            // Input is set after DataContext so the setter's validation and change notice reach
            // the bound view; a selectedState equal to an existing name, in any case, opens with
            // ValidInput false.
            vm.Input = selectedState;

            // OkAction and CancelAction reach the window only through this delegate, which sets
            // the dialog result that ShowDialog returns below.
            vm.RequestClose = new Action<bool>(a => { v.DialogResult = a; v.Close(); });
            v.Width = 650;
            v.Topmost = true;
            // ShowDialog blocks until the window closes, so the code below runs only after OK or
            // Cancel.
            var resp = v.ShowDialog();
            // resp is a nullable bool, so both false and null lead to null being returned.
            if (resp == true)
            {
                // On OK the state name is marked as an unsaved edit once; Contains keeps
                // duplicates out of the list.
                if (!SessionManager.get().UnsavedEditedStates.Contains(vm.Input))
                    SessionManager.get().UnsavedEditedStates.Add(vm.Input);

                // The caller is expected to call GetState on this view model to build the state
                // itself.
                return vm;
            }
            return null;
        }

        /// <summary>
        /// Same setup as CreateDialog without showing a view; the name is marked as edited straight
        /// away and is not validated.
        /// </summary>
        public static CreateNewState_ViewModel CreateWithoutDialog(string selectedState, BindingList<ThemeStateInfo_VM> existingStates)
        {
            // Without a dialog the include options keep their starting values, abnormal on and the
            // others off, and no selection view models exist, so GetState yields only the abnormal
            // values with setAllOtherParamsToDefault false.
            var vm = new CreateNewState_ViewModel(existingStates);
            vm.Input = selectedState;

            // The Input setter has already run ValidateInput, but its result is not checked here.
            if (!SessionManager.get().UnsavedEditedStates.Contains(selectedState))
                SessionManager.get().UnsavedEditedStates.Add(selectedState);
            
            return vm;
        }

        /// <summary>
        /// Filled once in the constructor from the states passed in; later changes to that binding
        /// list are not seen.
        /// </summary>
        private List<string> existingStateNames = new List<string>();
        /// <summary>
        /// Static, so the parameter list name is looked up once, when the class is first used, and
        /// all instances share it.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");
        
        /// <summary>
        /// Keyed by response and filled only in the constructor; it is read by CreateState and
        /// handed to the selection dialogs. A response whose read threw has no entry.
        /// </summary>
        private Dictionary<AllResponsesEnum, ResponseStatus> ResponseStatusList = new Dictionary<AllResponsesEnum, ResponseStatus>();

        /// <summary>
        /// Replaced with a fresh object on each CreateState call.
        /// </summary>
        private ExtendedStateInfo newStateInfo = new ExtendedStateInfo();
        
        /// <summary>
        /// Starts empty, so setting Input to "" later is skipped by the setter's equality check and
        /// runs no validation.
        /// </summary>
        private string input = "";

        /// <summary>
        /// Reads the live value of every allowed response for the current manikin profile and
        /// stores it with its default, keyed by response.
        /// </summary>
        private CreateNewState_ViewModel(BindingList<ThemeStateInfo_VM> existingStates)
        {
            foreach (var state in existingStates)
            {
                existingStateNames.Add(state.Name);
            }
            // The manikin profile decides the default, data type and range read for each response
            // below.
            var profile = SessionManager.get().ManikinType;
            var parameterMaker = ParameterMaker.sGet();
            List<AllResponsesEnum> allowedThemeResponses = ThemeView_VM.GetAllowedThemeResponses();
            foreach (var response in allowedThemeResponses)
            {
                // Each response has its own try block, so a failed read or cast skips only that
                // response, and the loop goes on with the next one.
                try
                {
                    var value = "";
                    var defValue = ManikinCapabilitiesModel.get().GetDefaultValue(response, profile);
                    bool isOpen, isClosed;
                    // The returned data type string selects how the mirror parameter is cast and
                    // written as text; a cast that does not match throws and lands in the catch
                    // below.
                    var type = ManikinCapabilitiesModel.get().GetDataType(response, profile, out isOpen, out isClosed);
                    switch (type)
                    {
                        case "Double":
                            var param = (ParameterDocValue<double>)parameterMaker.createServerMirrorParameter(ParameterListName, AllResponsesEnumToString(response), ParameterType.PT_REAL_PARAMETER);
                            var range = ManikinCapabilitiesModel.get().GetRange(response, Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum.Unknown, profile, null);
                            // Builds a format string from the range's decimals: 0 gives "0", and 2
                            // gives "0.##", so 3.10 prints "3.1" and 3 prints "3".
                            string decimals = "0.";
                            if (range.Decimals == 0)
                            {
                                decimals = "0";
                            }
                            for (int i = 0; i < range.Decimals; i++)
                                decimals += "#";
                            // The invariant culture always writes "." as the decimal separator,
                            // whatever the user's culture, so values and defaults share one form.
                            value = param.paramValue.ToString(decimals, CultureInfo.InvariantCulture);
                            // The default is re-formatted the same way so that IsNormal compares
                            // like with like.
                            defValue = double.Parse(defValue, NumberStyles.Any, CultureInfo.InvariantCulture).ToString(decimals, CultureInfo.InvariantCulture);
                            break;
                        case "Bool":
                            var bparam = (ParameterDocValue<bool>)parameterMaker.createServerMirrorParameter(ParameterListName, AllResponsesEnumToString(response), ParameterType.PT_REAL_PARAMETER);
                            // bool prints "True" or "False"; lowering gives "true" or "false", so
                            // IsNormal matches only a default written in that lower-case form.
                            value = bparam.paramValue.ToString(CultureInfo.InvariantCulture).ToLower();
                            break;
                        case "Integer":
                            var iparam = (ParameterDocValue<int>)parameterMaker.createServerMirrorParameter(ParameterListName, AllResponsesEnumToString(response), ParameterType.PT_REAL_PARAMETER);
                            // The invariant culture keeps integers free of group separators, for
                            // example 1200 rather than "1,200".
                            value = iparam.paramValue.ToString(CultureInfo.InvariantCulture);
                            break;
                        case "String":
                            var sparam = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, AllResponsesEnumToString(response), ParameterType.PT_REAL_PARAMETER);
                            value = sparam.paramValue.ToString(CultureInfo.InvariantCulture);
                            break;
                        default:
                            // A type that is none of the named ones and does not contain "Enum"
                            // leaves value as "", and the response is still stored with that empty
                            // value.
                            if (type.Contains("Enum"))
                            {

                                var eparam = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, AllResponsesEnumToString(response), ParameterType.PT_REAL_PARAMETER);
                                // Enum types take the parameter object's own ToString, not
                                // paramValue as the string case does.
                                value = eparam.ToString();
                            }
                            break;
                    }

                    // The indexer overwrites an earlier entry for the same response instead of
                    // throwing.
                    ResponseStatusList[response] = new ResponseStatus(response, value, defValue);
                }
                catch (Exception e)
                {
                    // The exception is reported and swallowed, so the dialog still opens with the
                    // other responses.
                    NetDataLib.ClientWarningManager.get().reportException(e);
                }
            }
        }

        
        #region Properties

        /// <summary>
        /// Summary text for the normal selection dialog, set only by SelectIncludedAction.
        /// </summary>
        private string selectedParametersText;
        public string SelectedParametersText
        {
            get { return selectedParametersText; }
            set { selectedParametersText = value; NotifyPropertyChanged(() => SelectedParametersText); }
        }

        /// <summary>
        /// Summary text for the exclusive selection dialog, set only by
        /// SelectIncludedExclusiveAction.
        /// </summary>
        private string exclusiveSelectedParametersText;
        public string ExclusiveSelectedParametersText
        {
            get { return exclusiveSelectedParametersText; }
            set { exclusiveSelectedParametersText = value; NotifyPropertyChanged(() => ExclusiveSelectedParametersText); }
        }

        /// <summary>
        /// Each change is validated before the change notice, so ValidInput is already current when
        /// the view reacts to the new name.
        /// </summary>
        public string Input
        {
            get { return input; }
            set
            {
                if (input == value)
                    return;
                input = value;
                ValidateInput();
                NotifyPropertyChanged(() => Input);
            }
        }

        /// <summary>
        /// Starts true while the name is still empty; if CreateDialog passes "" the setter returns
        /// early, and ValidInput stays true until the first real edit.
        /// </summary>
        private bool _validInput = true;
        public bool ValidInput
        {
            get { return _validInput; }
            set
            {
                // No equality check here, so every ValidateInput call raises a change notice even
                // when the result is unchanged.
                _validInput = value;
                NotifyPropertyChanged(() => ValidInput);
            }
        }

        /// <summary>
        /// Starts true; the other three include options start false.
        /// </summary>
        private bool includeAbnormalParameters = true;
        public bool IncludeAbnormalParameters
        {
            get { return includeAbnormalParameters; }
            set
            {
                if (includeAbnormalParameters == value)
                    return;
                includeAbnormalParameters = value;
                NotifyPropertyChanged(() => IncludeAbnormalParameters);
            }
        }

        /// <summary>
        /// Set to true by SelectIncludedAction after a confirmed choice; setting it does not clear
        /// the other options.
        /// </summary>
        private bool includeSelectedParameters;
        public bool IncludeSelectedParameters
        {
            get { return includeSelectedParameters; }
            set
            {
                if (includeSelectedParameters == value)
                    return;
                includeSelectedParameters = value;
                NotifyPropertyChanged(() => IncludeSelectedParameters);
            }
        }

        /// <summary>
        /// When true, CreateState ignores both selection lists and sets setAllOtherParamsToDefault
        /// instead.
        /// </summary>
        private bool includeAllParameters;
        public bool IncludeAllParameters
        {
            get { return includeAllParameters; }
            set
            {
                if (includeAllParameters == value)
                    return;
                includeAllParameters = value;
                NotifyPropertyChanged(() => IncludeAllParameters);
            }
        }

        /// <summary>
        /// When true, CreateState skips the abnormal values and, unless IncludeAllParameters or
        /// IncludeSelectedParameters with a stored selection wins, records only the responses
        /// checked in the exclusive dialog.
        /// </summary>
        private bool includeExclusiveSelectedParameters;
        public bool IncludeExclusiveSelectedParameters
        {
            get { return includeExclusiveSelectedParameters; }
            set
            {
                if (includeExclusiveSelectedParameters == value)
                    return;
                includeExclusiveSelectedParameters = value;
                NotifyPropertyChanged(() => IncludeExclusiveSelectedParameters);
            }
        }
        #endregion

        /// <summary>
        /// The id comes from the caller and is stored as is; each call rebuilds the state, so later
        /// option changes show up in the next result.
        /// </summary>
        public NetRpcLib.ExtendedStateInfo GetState( int id )
        {
            CreateState(id);
            return newStateInfo;
        }
        /// <summary>
        /// Holds the latest dialog result for both select actions; only a confirmed result is
        /// copied into the field for its own option.
        /// </summary>
        private SelectResponses_ViewModel vm;
        /// <summary>
        /// Kept so that a later selection dialog opens with the earlier ticks and CreateState can
        /// read the confirmed choices.
        /// </summary>
        private SelectResponses_ViewModel selectResponsesViewModel;
        private SelectResponses_ViewModel selectExclusiveResponsesViewModel;


        /// <summary>
        /// Builds the state from scratch on every call; options decide which values go in.
        /// </summary>
        void CreateState(int id)
        {
            // A new object is made, so a state returned by an earlier GetState call is not changed
            // by this one.
            newStateInfo = new ExtendedStateInfo();
            newStateInfo.id = id;

            List<ParameterSettingInfo> paramsWithValues = new List<ParameterSettingInfo>();

            var profile = SessionManager.get().ManikinType;

            // Unless the exclusive choice is on, every abnormal non-action value is collected
            // first.
            if (!IncludeExclusiveSelectedParameters)
            {
                foreach (ResponseStatus ps in ResponseStatusList.Values)
                {
                    // Only values that differ from their defaults, as IsNormal decides, go any
                    // further.
                    if (!ps.IsNormal )
                    {
                        var mcm = ManikinCapabilitiesModel.get();
                        // Action responses are never saved as values here.
                        if (!mcm.IsActionResponse(ps.Response))
                        {
                            string rspName = AllResponsesEnumToString(ps.Response);

                            // When an auscultation area has a valid preset chosen, its detail
                            // values are skipped because the preset already sets them.
                            if ( rspName.Contains( "Auscultation.Heart" ) && !rspName.Contains( "PresetName" ) && mcm.HasFeature( AllResponsesEnum.Chest_Auscultation_Heart_PresetName, profile ) && ResponseStatusList[AllResponsesEnum.Chest_Auscultation_Heart_PresetName].IsValidPresetValue )
                                continue;
                            // Each check tests HasFeature before the dictionary lookup, so a
                            // preset entry is read only for profiles that have that preset.
                            if ( rspName.Contains( "Auscultation.LungLeft" ) && !rspName.Contains( "PresetName" ) && mcm.HasFeature( AllResponsesEnum.Chest_Auscultation_LungLeft_TypePreset, profile ) && ResponseStatusList[AllResponsesEnum.Chest_Auscultation_LungLeft_TypePreset].IsValidPresetValue )
                                continue;
                            if ( rspName.Contains( "Auscultation.LungRight" ) && !rspName.Contains( "PresetName" ) && mcm.HasFeature( AllResponsesEnum.Chest_Auscultation_LungRight_TypePreset, profile ) && ResponseStatusList[AllResponsesEnum.Chest_Auscultation_LungRight_TypePreset].IsValidPresetValue )
                                continue;
                            if ( rspName.Contains( "Auscultation.Bowel" ) && !rspName.Contains( "PresetName" ) && mcm.HasFeature( AllResponsesEnum.Chest_Auscultation_Bowel_PresetName, profile ) && ResponseStatusList[AllResponsesEnum.Chest_Auscultation_Bowel_PresetName].IsValidPresetValue )
                                continue;
                            // Preset and pattern values named "Custom" or "NotUsed" carry no
                            // preset, so they are not saved as values.
                            if ( rspName.Contains( "PresetName" ) && ps.Value.Equals( "Custom" ) )
                                continue;

                            // Combined pattern values are skipped only when they read "Custom".
                            if ( rspName.Contains( "Combined.Pattern" ) && ps.Value.Equals( "Custom" ) )
                                continue;

                            // For example "…Pattern" reading "NotUsed" is skipped, while the same
                            // response with another non-normal value is saved.
                            if ( rspName.EndsWith( ".Pattern" ) && ( ps.Value.Equals( "NotUsed" ) || ps.Value.Equals( "Custom" ) ) )
                                continue;

                            // CTG gradual verification: don't save settings if there is a preset selected in manikin. Not used = no preset value
                            if ( rspName.Contains( "CTG.FHR" ) && !rspName.EndsWith( ".Pattern" ) )
                            {
                                // A chosen FHR preset skips every FHR value except the pattern.
                                if ( mcm.HasFeature( AllResponsesEnum.CTG_FHR_PresetName, profile ) && ResponseStatusList[AllResponsesEnum.CTG_FHR_PresetName].IsValidPresetValue )
                                    continue;
                                // With only the base id chosen, the baseline is still saved, for
                                // example "CTG.FHR.Baseline", while the other FHR values are
                                // skipped.
                                if ( !rspName.EndsWith( ".Baseline" ) && mcm.HasFeature( AllResponsesEnum.CTG_FHR_BaseId, profile ) && ResponseStatusList[AllResponsesEnum.CTG_FHR_BaseId].IsValidPresetValue )
                                    continue;
                            }
                            if ( rspName.Contains( "CTG.BV" ) && !rspName.EndsWith( ".Pattern" ) )
                            {
                                // Both preset features must exist, but either preset being chosen
                                // is enough to skip these values.
                                if ( ( mcm.HasFeature( AllResponsesEnum.CTG_BF_PresetName, profile ) && mcm.HasFeature( AllResponsesEnum.CTG_FHR_PresetName, profile ) ) && ( ResponseStatusList[AllResponsesEnum.CTG_BF_PresetName].IsValidPresetValue || ResponseStatusList[AllResponsesEnum.CTG_FHR_PresetName].IsValidPresetValue ) )
                                    continue;
                            }
                            // Same rule as FHR: a chosen FHR preset skips all UA values except the
                            // pattern, and a chosen UA id skips all but the baseline.
                            if ( rspName.Contains( "CTG.UA" ) && !rspName.EndsWith( ".Pattern" ) )
                            {
                                if ( mcm.HasFeature( AllResponsesEnum.CTG_FHR_PresetName, profile ) && ResponseStatusList[AllResponsesEnum.CTG_FHR_PresetName].IsValidPresetValue )
                                    continue;
                                if ( !rspName.EndsWith( ".Baseline" ) && mcm.HasFeature( AllResponsesEnum.CTG_UAId, profile ) && ResponseStatusList[AllResponsesEnum.CTG_UAId].IsValidPresetValue )
                                    continue;
                            }

                            // Whatever passes all the skip checks becomes a write-protected
                            // setting.
                            paramsWithValues.Add(CreateParameterSettingInfo(ps));
                        }
                    }
                }
            }

            // With all-parameters on, nothing chosen is added; the state resets every value it
            // does not list to default.
            if (IncludeAllParameters)
            {
                // Abnormal values already collected stay in the list alongside this flag.
                newStateInfo.setAllOtherParamsToDefault = true;
            }
            else
            {
                newStateInfo.setAllOtherParamsToDefault = false;

                // Each option reads the view model stored by its own dialog.
                if (IncludeSelectedParameters && selectResponsesViewModel != null)
                {
                    // Only checked entries are added; a response that is both abnormal and checked
                    // is added twice, because nothing removes duplicates.
                    foreach (SelectResponses_ViewModel.ResponseChoice r in selectResponsesViewModel.ParameterList)
                    {
                        if (r.IsChecked)
                        {
                            paramsWithValues.Add(CreateParameterSettingInfo(r));
                        }
                    }
                }
                else if ( IncludeExclusiveSelectedParameters && selectExclusiveResponsesViewModel != null )
                {
                    // Reached only when the normal selection option is off or has no stored
                    // selection.
                    foreach ( SelectResponses_ViewModel.ResponseChoice r in selectExclusiveResponsesViewModel.ParameterList )
                    {
                        if ( r.IsChecked )
                        {
                            paramsWithValues.Add( CreateParameterSettingInfo( r ) );
                        }
                    }
                }
            }
            // The list is copied into an array, so the state keeps the values gathered on this
            // call.
            newStateInfo.paramsWithValues = paramsWithValues.ToArray();
            
            newStateInfo.description = "";
            // An empty name falls back to the localised default state name.
            newStateInfo.displayName = String.IsNullOrEmpty(Input) ? Properties.Resources.NewState : Input;
            // Empty arrays are set here rather than left null.
            newStateInfo.handlersStarted = new string[0];
            newStateInfo.isActive = false;
            newStateInfo.mediaShown = new string[0];
            // New states start with no transition, no media, sounds, trends or handlers.
            newStateInfo.transitionTime = 0;
            newStateInfo.transitionTypeEnum = "";
            newStateInfo.trendsStarted = new string[0];
            // New states are marked for use in on-the-fly mode.
            newStateInfo.useInOnTheFly = true;
            newStateInfo.vocalSoundsPlayed = new string[0];
        }

        /// <summary>
        /// Each value is saved write-protected, with no delay and no trend.
        /// </summary>
        private ParameterSettingInfo CreateParameterSettingInfo(ResponseStatus status)
        {
            // The value is copied as text exactly as the constructor formatted it; for example, a
            // double read as 3.10 with two decimals is stored as "3.1".
            return new ParameterSettingInfo
            {
                parameterEnumName = AllResponsesEnumToString(status.Response),
                setDelaySeconds = 0,
                setTrendDurationSeconds = 0,
                setTrendTypeEnumName = TrendCurveEnumToString(TrendCurveEnum.THERMistor_DeltaT_Curve_0),
                setTypeEnumName = SetTypeEnumToString(SetTypeEnum.WriteProtect),
                value = status.Value,
            };
        }

        /// <summary>
        /// Set only by CreateDialog; with CreateWithoutDialog it stays null, so OK and Cancel do
        /// nothing there.
        /// </summary>
        public Action<bool> RequestClose { get; set; }

        /// <summary>
        /// The null check lets the command run even when no window is attached.
        /// </summary>
        private void CloseAction(bool result)
        {
            if (RequestClose != null)
            {
                RequestClose(result);
            }
        }

        /// <summary>
        /// Opens the normal selection dialog and, on confirm, updates the summary text and the
        /// option from the returned list.
        /// </summary>
        void SelectIncludedAction()
        {
            // Passing the stored view model back reuses the last confirmed ticks; cancelling
            // keeps the earlier choice.
            vm = SelectResponses_ViewModel.CreateDialog(ResponseStatusList, selectResponsesViewModel);
            // A null result means the dialog was cancelled, so the text, the option and the stored
            // view model stay as they were.
            if (vm != null)
            {
                // With an empty list both flags stay true, so the all-checked text is shown.
                bool allNotChecked = true;
                bool allChecked = true;
                foreach (SelectResponses_ViewModel.ResponseChoice r in vm.ParameterList)
                {
                    if (!r.IsChecked)
                    {
                        allChecked = false;
                    }
                    else
                    {
                        allNotChecked = false;
                    }
                }
                // All checked wins over none checked, so the ordering also decides the empty-list
                // case.
                if (allChecked)
                    SelectedParametersText = Properties.Resources.CreateState_AllParametersCheckedInfo;
                else if (allNotChecked)
                    SelectedParametersText = Properties.Resources.CreateState_NoParametersCheckedInfo;
                else
                {
                    // Checked names are joined in list order with ", ", so checking A and C gives
                    // "A, C".
                    string responses = "";
                    foreach (SelectResponses_ViewModel.ResponseChoice r in vm.ParameterList)
                    {
                        if (r.IsChecked)
                        {
                            if (responses != "")
                            {
                                responses += ", ";
                            }
                            responses += r.DisplayName;
                        }
                    }
                    SelectedParametersText = responses;
                }

                // Confirming, even with nothing checked, turns the option on; CreateState then
                // adds no selected values.
                IncludeSelectedParameters = true;
                selectResponsesViewModel = vm;
            }
        }
        /// <summary>
        /// Mirrors SelectIncludedAction but writes the exclusive text, flag and stored view model.
        /// </summary>
        void SelectIncludedExclusiveAction()
        {
            // The exclusive dialog lists every response, but a reused vm keeps the list it was
            // built with.
            vm = SelectResponses_ViewModel.CreateDialog(ResponseStatusList, selectExclusiveResponsesViewModel,true);
            // A null result means cancel, so earlier exclusive choices are kept.
            if ( vm != null )
            {
                bool allNotChecked = true;
                bool allChecked = true;
                foreach ( SelectResponses_ViewModel.ResponseChoice r in vm.ParameterList )
                {
                    if ( !r.IsChecked )
                    {
                        allChecked = false;
                    }
                    else
                    {
                        allNotChecked = false;
                    }
                }
                if ( allChecked )
                    ExclusiveSelectedParametersText = Properties.Resources.CreateState_AllParametersCheckedInfo;
                else if ( allNotChecked )
                    ExclusiveSelectedParametersText = Properties.Resources.CreateState_NoParametersCheckedInfo;
                else
                {
                    string responses = "";
                    foreach ( SelectResponses_ViewModel.ResponseChoice r in vm.ParameterList )
                    {
                        if ( r.IsChecked )
                        {
                            if ( responses != "" )
                            {
                                responses += ", ";
                            }
                            responses += r.DisplayName;
                        }
                    }
                    ExclusiveSelectedParametersText = responses;
                }

                // Turning this on makes CreateState skip the abnormal values on its next run.
                IncludeExclusiveSelectedParameters = true;
                selectExclusiveResponsesViewModel = vm;
            }
        }

        void OkAction()
        {
            // A duplicate name does not block OK; only an empty name does, though ValidInput turns
            // false for both.
            if (ValidateInput() == ValidationErrorEnum.NameEmpty)
                {
                    // Returning here keeps the dialog open so the user can type a name.
                    MessageBox.Show(Properties.Resources.Error_ThemeNameEmpty);
                    return;
                }
            // Closes with true, which makes CreateDialog return this view model.
            CloseAction(true);
        }

        /// <summary>
        /// Closes with false, so CreateDialog returns null and marks no name as edited.
        /// </summary>
        void CancelAction()
        {
            CloseAction(false);       
        }


        #region Command
        /// <summary>
        /// Each command is created once on first access, so every binding gets the same instance.
        /// </summary>
        private RelayCommand okCommand;
        private RelayCommand cancelCommand;
 
        private RelayCommand selectIncludedCommand;
        private RelayCommand selectIncludedExclusiveCommand;

        public ICommand OkCommand
        {
            get
            {
                if (okCommand == null)
                {
                    // The command parameter is ignored; OkAction reads the view model's own state.
                    okCommand = new RelayCommand(p => OkAction());
                }
                return okCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(p => CancelAction());
                }
                return cancelCommand;
            }
        }

        public ICommand SelectIncludedCommand
        {
            get
            {
                if (selectIncludedCommand == null)
                {
                    selectIncludedCommand = new RelayCommand(p => SelectIncludedAction());
                }
                return selectIncludedCommand;
            }
        }

        public ICommand SelectIncludedExclusiveCommand
        {
            get
            {
                if ( selectIncludedExclusiveCommand == null )
                {
                    selectIncludedExclusiveCommand = new RelayCommand( p => SelectIncludedExclusiveAction() );
                }
                return selectIncludedExclusiveCommand;
            }
        }

        #endregion

        /// <summary>
        /// Result of ValidateInput; NameAlreadyExists is tested before NameEmpty, so a name can
        /// report only one of them.
        /// </summary>
        public enum ValidationErrorEnum
        {
            None,
            NameEmpty,
            NameAlreadyExists
        }
        /// <summary>
        /// Public and also run by the Input setter; it both returns the result and sets ValidInput,
        /// which the view can bind to.
        /// </summary>
        public ValidationErrorEnum ValidateInput()
        {
            // The name check ignores case, so "State" matches "state"; a null name passes it and
            // fails the empty check.
            if (existingStateNames.Contains(Input, StringComparer.InvariantCultureIgnoreCase) )
            {
                ValidInput = false;
                return ValidationErrorEnum.NameAlreadyExists;
            }

            if (Input == null || Input.Length == 0)
            {
                ValidInput = false;
                return ValidationErrorEnum.NameEmpty;
            }
            
            // Reached only for a non-empty name not found among the existing names.
            ValidInput = true;
            return ValidationErrorEnum.None;
        }
    }
}
