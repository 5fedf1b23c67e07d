/*
 * Backs a WPF window that shows, for each manikin, which responses and sensors a capabilities XML
 * file describes, and can export or rewrite that data. On construction it asks the user for a file
 * and parses it into a helper model; Initialize then fills the picker lists and default selections
 * and builds the first table. Each settable property stores its field, may switch ShowMode,
 * rebuilds the table through UpdateResponseList and raises change notifications.
 * UpdateResponseList picks the manikins for the current mode and hands them to LoadResponses or
 * LoadSensors, which apply the selection, search, text and support filters and emit one row per
 * item and manikin. Copy puts the current rows on the clipboard as tab-separated text, and
 * CleanSupported writes a compacted copy of the capabilities to disk.
 */
namespace ManikinCapabilitiesEditor
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xaml.Schema;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System;
    using System.Xml.Schema;
    using System.Xml;
    using System.Collections.Generic;

    /// <summary>
    /// Holds one loaded capabilities model plus the view state. The lists it exposes are rebuilt
    /// rather than edited, so bindings follow the change notifications raised after each rebuild.
    /// </summary>
    class CapabilitiesViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Full response and sensor ids start with these prefixes. The view shows ids with the
        /// prefix cut off by length, and selections add the prefix back before they are compared
        /// with model ids.
        /// </summary>
        const string RESPONSE_PREFIX = "Zalrevel.Response.";
        const string SENSOR_PREFIX = "Zalrevel.Sensor.";
        /// <summary>
        /// Read straight from the loaded capabilities, so manikinCapabilities must be set.
        /// Initialize raises this property's notification once a model is in place.
        /// </summary>
        public string DataVersion
        {
            get
            {
                return manikinCapabilities.Capabilities.DataVersion;
            }
        }

        public string Manikin
        {
            get
            {
                return manikin;
            }
            set
            {
                // The field is set before ShowMode, so the refresh that the ShowMode setter
                // triggers already reads the new manikin. The calls after it then rebuild both
                // lists again for the same state.
                manikin = value;
                ShowMode = ShowModeEnum.Manikin;

                UpdateMembersGroupsList();
                UpdateResponseList();
                OnPropertyChanged("Manikin");
            }
        }

        /// <summary>
        /// Initialize fills this with the manikin enum names except the two excluded ones, followed
        /// by the extra entry "All", which stands for every listed manikin.
        /// </summary>
        public ObservableCollection<string> ManikinList { get; set; }

        public string Group
        {
            get
            {
                return group;
            }
            set
            {
                // As with Manikin, the field must change before ShowMode so that the refresh run
                // by the ShowMode setter looks up the members of the new group.
                group = value;
                ShowMode = ShowModeEnum.Group;

                UpdateMembersGroupsList();
                UpdateResponseList();
                OnPropertyChanged("Group");
            }
        }

        public ObservableCollection<string> GroupList { get; set; }

        /// <summary>
        /// In Manikin mode this holds the groups that contain the chosen manikin. In Group mode it
        /// holds the members of the chosen group. In the other modes it stays empty.
        /// </summary>
        public ObservableCollection<string> MembersGroupsList { get; set; }

        /// <summary>
        /// Replaced by a new collection on each rebuild instead of being cleared, so the view picks
        /// up new rows through the "ResponseList" notification.
        /// </summary>
        public ObservableCollection<Response> ResponseList { get; set; }

        public ShowModeEnum ShowMode
        {
            get
            {
                return showMode;
            }
            set
            {
                showMode = value;

                // Response mode forces response rows and Sensor mode forces sensor rows by writing
                // the field directly, which skips the ShowSensors setter and its extra rebuild.
                // Manikin and Group modes keep whatever the user last chose.
                if (showMode == ShowModeEnum.Response)
                {
                    showSensors = false;
                }
                else if (showMode == ShowModeEnum.Sensor)
                {
                    showSensors = true;
                }

                // UpdateShowMode rebuilds the lists for the new mode. The derived flags are
                // announced afterwards because each of them reads ShowMode.
                UpdateShowMode();
                OnPropertyChanged("ShowMode");
                OnPropertyChanged("ShowManikin");
                OnPropertyChanged("ShowSensors");
                OnPropertyChanged("ShowSensorsValid");
            }
        }

        public bool ShowManikin 
        {
            get
            {
                // Because && binds tighter than ||, this is true in Group, Response and Sensor
                // modes. In Manikin mode it is true only when "All" is chosen, since one chosen
                // manikin would give the same value on every row.
                return ShowMode != CapabilitiesViewModel.ShowModeEnum.Manikin || Manikin != null && Manikin.Equals("All");
            }
        }

        public FilterEnum Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
                UpdateResponseList();
                OnPropertyChanged("Filter");
                // IsSupportedRelevant is computed from Filter, so it is announced with it.
                OnPropertyChanged("IsSupportedRelevant");
            }
        }

        public bool IsSupportedRelevant
        {            
            get
            {
                // Under Supported or Unsupported every row has the same support value, and under
                // Optional rows are picked by optionality instead. Only All mixes supported and
                // unsupported rows.
                return Filter == FilterEnum.All;
            }
        }

        public string FilterText
        {
            get
            {
                return filterText;
            }
            set
            {
                // FilterText is matched as a case-insensitive substring of the full id in every
                // mode, on top of the mode's own selection or search. A null or empty value keeps
                // all rows.
                filterText = value;
                UpdateResponseList();
                OnPropertyChanged("FilterText");
            }
        }

        /// <summary>
        /// Shared by the response and sensor modes: Selection keeps just the chosen item, and
        /// Search keeps ids that contain the matching search text. Setting it rebuilds nothing, so
        /// the setters that change it call UpdateResponseList themselves.
        /// </summary>
        public ResponseShowModeEnum ResponseShowMode { get; set; }

        public string SelectedResponse
        {
            get
            {
                // getShortId removes the prefix by length, so this getter relies on the stored
                // value holding a full id.
                return getShortId(selectedResponse);
            }
            set
            {
                // The stored value is the full id so LoadResponses can compare it with feature ids
                // directly; a value of "X" is stored as "Zalrevel.Response.X".
                selectedResponse = RESPONSE_PREFIX + value;
                // ShowMode is set before ResponseShowMode, so the rebuild triggered inside the
                // ShowMode setter still sees the old selection-or-search state. The explicit
                // UpdateResponseList below is the one that uses both new values.
                ShowMode = ShowModeEnum.Response;
                ResponseShowMode = ResponseShowModeEnum.Selection;

                UpdateResponseList();
                OnPropertyChanged("SelectedResponse");
            }
        }

        /// <summary>
        /// Short ids of every feature in the model's order. Initialize uses the first one as the
        /// default selection.
        /// </summary>
        public ObservableCollection<string> SelectableResponseList { get; set; }

        public string ResponseSearchText
        {
            get
            {
                return responseSearchText;
            }
            set
            {
                responseSearchText = value;
                // Typing search text switches to Response mode in the Search state. An empty
                // search then lists every response.
                ShowMode = ShowModeEnum.Response;
                ResponseShowMode = ResponseShowModeEnum.Search;

                UpdateResponseList();
                OnPropertyChanged("ResponseSearchText");
            }
        }

        public string SelectedSensor
        {
            get
            {
                return getShortSensorId(selectedSensor);
            }
            set
            {
                // Stored with the prefix so LoadSensors can compare it with sensor ids directly.
                // For example, "Y" is stored as SENSOR_PREFIX + "Y".
                selectedSensor = SENSOR_PREFIX + value;
                ShowMode = ShowModeEnum.Sensor;
                ResponseShowMode = ResponseShowModeEnum.Selection;

                UpdateResponseList();
                OnPropertyChanged("SelectedSensor");
            }
        }

        /// <summary>
        /// Short sensor ids in the model's order. The first one becomes the default selectedSensor.
        /// </summary>
        public ObservableCollection<string> SelectableSensorList { get; set; }

        public string SensorSearchText
        {
            get
            {
                return sensorSearchText;
            }
            set
            {
                sensorSearchText = value;
                // Same order of steps as ResponseSearchText, but in Sensor mode, so the search
                // filters sensor ids.
                ShowMode = ShowModeEnum.Sensor;
                ResponseShowMode = ResponseShowModeEnum.Search;

                UpdateResponseList();
                OnPropertyChanged("SensorSearchText");
            }
        }

        public bool ShowSensors
        {
            get
            {
                return showSensors;
            }
            set
            {
                // Chooses between sensor rows and response rows in Manikin and Group modes. In
                // Response and Sensor modes the ShowMode setter overrides this value.
                showSensors = value;
                UpdateResponseList();
                OnPropertyChanged("ShowSensors");
            }
        }

        public bool ShowSensorsValid
        {
            get
            {
                // The sensor/response toggle only has an effect in Manikin and Group modes,
                // because the other two modes set showSensors themselves.
                return ShowMode != ShowModeEnum.Response && ShowMode != ShowModeEnum.Sensor;
            }
        }

        public bool OneLine
        {
            get
            {
                return oneLine;
            }
            set
            {
                // The table is rebuilt because the supported-values text is joined with either ",
                // " or line breaks at the moment each row is built.
                oneLine = value;
                UpdateResponseList();
                OnPropertyChanged("OneLine");
            }
        }

        /// <summary>
        /// Manikin and Group choose which manikins appear as rows. Response and Sensor list every
        /// counted manikin and narrow the rows to one chosen or searched item instead.
        /// </summary>
        public enum ShowModeEnum
        {
            Manikin,
            Group,
            Response,
            Sensor
        }

        /// <summary>
        /// Supported and Unsupported keep rows by their support result. Optional keeps rows whose
        /// parameter or sensor is optional on that manikin, whether or not it is supported. All
        /// keeps every row.
        /// </summary>
        public enum FilterEnum
        {
            Supported,
            Optional,
            Unsupported,
            All,
        }

        /// <summary>
        /// Used by both the response and sensor modes; it is never reset when the mode changes.
        /// </summary>
        public enum ResponseShowModeEnum
        {
            Selection,
            Search
        }

        public CapabilitiesViewModel()
        {
            // Load already runs Initialize when it succeeds, so the fallback below only runs when
            // the dialog was cancelled or the file could not be read or parsed.
            bool loaded = Load();
            
            if (!loaded)
            {
                MessageBox.Show("No file was loaded, the viewer will show embedded capabilities instead.");
                // The helper model is built with its parameterless constructor, and Initialize
                // then builds all lists from it.
                manikinCapabilities = new Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel();
                Initialize();
            }
        }

        public bool Load()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            var result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true counts. A cancelled or
            // closed dialog returns false without touching the current model.
            if (result == true)
            {
                try
                {
                    string fileContent = File.ReadAllText(openFileDialog.FileName);

                    Zalrevel.ManikinCapabilitiesLib.ManikinCapabilities loadCapabilities = new Zalrevel.ManikinCapabilitiesLib.ManikinCapabilities();
                    try
                    {
                        // A strict parse is tried first. Any exception leads to a second attempt
                        // that skips unknown attributes and elements, and an exception from that
                        // attempt falls through to the outer handler.
                        loadCapabilities.FromXml(fileContent);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Loading failed, press OK to try unstrict loading");
                        var context = new LiquidTechnologies.Runtime.SerializationContext();
                        context.IgnoreUnknownAttributes = true;
                        context.IgnoreUnknownElements = true;
                        loadCapabilities.FromXml(fileContent, context);
                    }

                    // The model is replaced only after parsing succeeds, so a failed load keeps
                    // any earlier model.
                    manikinCapabilities = new Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel(loadCapabilities);

                    Initialize();
                    return true;
                }
                catch (Exception)
                {
                    // This handler also catches read errors from File.ReadAllText and any
                    // exception thrown by Initialize.
                    MessageBox.Show("Loading failed.");
                    return false;
                }
            }
            else
            {          
                return false;
            }
        }

        void Initialize()
        {
            // New collection instances are created on every call, so a second successful Load
            // starts from empty lists instead of appending to the old ones.
            ManikinList = new ObservableCollection<string>();
            GroupList = new ObservableCollection<string>();
            MembersGroupsList = new ObservableCollection<string>();
            SelectableResponseList = new ObservableCollection<string>();
            SelectableSensorList = new ObservableCollection<string>();

            foreach (var manikin in Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnumNames())
            {
                // Skip unwanted entries
                if (manikin.Equals("UnknownManikin") || manikin.Equals("SimMomGroup"))
                {
                    continue;
                }
                ManikinList.Add(manikin);
            }

            // Because "All" is appended here, the list always has at least one entry. The default
            // below is therefore the first enum name when any exist, and "All" otherwise.
            ManikinList.Add("All");

            // The backing fields are written directly rather than through the setters. Each setter
            // triggers a rebuild that needs every list and selection to be ready, so one rebuild
            // runs at the end instead.
            manikin = ManikinList.Count > 0 ? ManikinList[0] : null;

            foreach (var g in manikinCapabilities.Capabilities.ManikinGroupCol)
            {
                GroupList.Add(g.Name);
            }

            group = GroupList.Count > 0 ? GroupList[0] : null;

            foreach (var r in manikinCapabilities.GetAllFeatures())
            {
                SelectableResponseList.Add(getShortId(r.Id));
            }

            // Selections are stored as full ids, so the first short id gets its prefix back. With
            // no features the selection stays null.
            selectedResponse = SelectableResponseList.Count > 0 ? RESPONSE_PREFIX + SelectableResponseList[0] : null;

            foreach (var r in manikinCapabilities.GetAllSensors())
            {
                SelectableSensorList.Add(getShortSensorId(r.Id));
            }

            selectedSensor = SelectableSensorList.Count > 0 ? SENSOR_PREFIX + SelectableSensorList[0] : null;

            // On the first load showMode still holds its default value, Manikin, so this first
            // rebuild shows the default manikin.
            UpdateMembersGroupsList();
            UpdateResponseList();

            OnPropertyChanged("DataVersion");
        }

        public void UpdateShowMode()
        {
            // Manikin and Group modes also refresh the side list of groups or members. Response
            // and Sensor modes only rebuild the rows and leave that list as it was.
            switch (ShowMode)
            {
                case ShowModeEnum.Manikin:
                case ShowModeEnum.Group:
                    UpdateMembersGroupsList();
                    UpdateResponseList();
                    break;
                case ShowModeEnum.Response:
                case ShowModeEnum.Sensor:
                    UpdateResponseList();
                    break;
                default:
                    break;
            }
        }

        public void UpdateMembersGroupsList()
        {
            // Cleared first so each call rebuilds the list entirely from the current mode, manikin
            // and group.
            MembersGroupsList.Clear();

            switch (ShowMode)
            {
                case ShowModeEnum.Manikin:
                    // "All" has no single set of groups, so the list stays empty for it, just as
                    // for a missing name.
                    if (string.IsNullOrEmpty(Manikin) || Manikin.Equals("All"))
                    {
                        break;
                    }

                    var manikinType = Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnumFromString(Manikin);
                    foreach (var g in manikinCapabilities.Capabilities.ManikinGroupCol)
                    {
                        // Each group is tested with ManikinSameOrInGroup for the chosen manikin,
                        // and the groups are kept in the model's order.
                        if (manikinCapabilities.ManikinSameOrInGroup(manikinType, g.Name))
                        {
                            MembersGroupsList.Add(g.Name);
                        }
                    }

                    break;
                case ShowModeEnum.Group:
                    foreach (var m in manikinCapabilities.GetGroup(Group))
                    {
                        MembersGroupsList.Add(m.ToString());
                    }
                    break;
                default:
                    break;
            }

            OnPropertyChanged("MembersGroupsList");
            OnPropertyChanged("Group");
        }

        public void UpdateResponseList()
        {
            // A fresh collection is made on every call. In Manikin mode with no name chosen, the
            // method returns just below and leaves it empty.
            ResponseList = new ObservableCollection<Response>();
            List<Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum> manikinList = new List<Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum>();

            switch (ShowMode)
            {
                case ShowModeEnum.Manikin:
                    if (string.IsNullOrEmpty(Manikin))
                    {
                        return;
                    }

                    if (Manikin.Equals("All"))
                    {
                        // Enum.GetValues yields every member of the enum. The same two excluded
                        // members are skipped here as in Initialize.
                        foreach (var m in Enum.GetValues(typeof(Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum)))
                        {
                            if ((Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum)m == Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.UnknownManikin || (Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum)m == Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SimMomGroup)
                            {
                                continue;
                            }
                            manikinList.Add((Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum)m);
                        }
                    }
                    else
                    {
                        manikinList.Add(Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnumFromString(Manikin));
                    }
                    break;
                case ShowModeEnum.Group:
                    // The group's member list from the model is used directly as the list of
                    // manikins.
                    manikinList = manikinCapabilities.GetGroup(Group);
                    break;
                default:
                    // Response and Sensor modes show every manikin except the two excluded ones,
                    // because in those modes the rows are narrowed by item rather than by manikin.
                    foreach (var m in Enum.GetValues(typeof(Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum)))
                    {
                        if ((Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum)m == Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.UnknownManikin || (Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum)m == Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SimMomGroup)
                        {
                            continue;
                        }
                        manikinList.Add((Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum)m);
                    }
                    break;
            }

            OnPropertyChanged("ManikinList");
            OnPropertyChanged("Manikin");

            // In Response mode showSensors is false and in Sensor mode it is true, so those modes
            // always reach the matching loader.
            if (ShowSensors)
            {
                LoadSensors(manikinList);
            }
            else
            {
                LoadResponses(manikinList);
            }
        }

        /// <summary>
        /// Emits one row for each feature and manikin pair that survives filtering. For example, 3
        /// matching features and 2 manikins under Filter All give 6 rows, grouped feature by
        /// feature.
        /// </summary>
        void LoadResponses(List<Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum> manikinList)
        {
            foreach (var r in manikinCapabilities.GetAllFeatures())
            {
                if (ShowMode == ShowModeEnum.Response)
                {
                    // Model ids are full ids here, which is why selectedResponse keeps its prefix.
                    if (ResponseShowMode == ResponseShowModeEnum.Selection && r.Id != selectedResponse)
                    {
                        continue;
                    }
                    else if (ResponseShowMode == ResponseShowModeEnum.Search && !string.IsNullOrEmpty(ResponseSearchText) && !r.Id.ToLowerInvariant().Contains(ResponseSearchText.ToLowerInvariant()))
                    {
                        continue;
                    }
                }
                // The text filter runs on the full id, so text that matches any part of
                // RESPONSE_PREFIX matches every response.
                if (string.IsNullOrEmpty(FilterText) || r.Id.ToLowerInvariant().Contains(FilterText.ToLowerInvariant()))
                {
                    // The string id is converted once to the enum key that the capability queries
                    // below take.
                    Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum response = Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumFromString(r.Id);
                    foreach (var m in manikinList)
                    {
                        bool isSupported = manikinCapabilities.HasFeature(response, m);
                        // Optional keeps optional parameters whether or not they are supported,
                        // while Supported and Unsupported test isSupported. Under All nothing is
                        // skipped.
                        if (Filter == FilterEnum.Optional && !manikinCapabilities.IsParameterOptional(response, m))
                        {
                            continue;
                        }
                        if (Filter == FilterEnum.Supported && !isSupported)
                        {
                            continue;
                        }
                        if (Filter == FilterEnum.Unsupported && isSupported)
                        {
                            continue;
                        }

                        // The dependency depends only on the response, not on the manikin, and
                        // Unknown means there is none.
                        var dependency = manikinCapabilities.GetDependency(response);

                        // Flags not marked valid in the data fall back to false. Numeric fields
                        // not marked valid stay null and show as blank.
                        Response m_r = new Response()
                        {
                            Id = getShortId(r.Id),
                            Manikin = m.ToString(),
                            CanBeSetRelative = r.IsValidCanBeSetRelative ? r.CanBeSetRelative : false,
                            ReadOnly = r.IsValidReadOnly ? r.readonly_ : false,
                            Supported = isSupported,
                            DataType = r.DataType,
                            SignificantChange = r.IsValidSignificantChange ? r.SignificantChange.ToString() : null,
                            Decimals = r.IsValidDecimals ? r.Decimals.ToString() : null,
                            Optional = manikinCapabilities.IsParameterOptional(response, m)
                        };

                        string defaultVal;

                        // Unsupported rows carry no default or supported values, and Copy writes
                        // those as empty cells.
                        if (isSupported)
                        {
                            if (dependency != Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Unknown)
                            {
                                m_r.DependsOn = getShortId(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(dependency));
                                // Lists the values the controlling response can take on this
                                // manikin, and its default goes into DependentValue.
                                m_r.DependencyChoices = manikinCapabilities.GetChoices(dependency, false, out defaultVal, Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum.Unknown, m);

                                // Must be read before the loop, because each GetChoices call
                                // inside the loop overwrites defaultVal.
                                m_r.DependentValue = defaultVal;

                                m_r.DependencyDefaultValueMap = new Dictionary<string, string>();
                                m_r.DependencyChoiceMap = new Dictionary<string, string>();

                                foreach (var dip in m_r.DependencyChoices)
                                {
                                    // The lambda answers the dependency lookup with the current
                                    // dip, so the choices and default are worked out as if the
                                    // controlling response held that value.
                                    List<string> choices = manikinCapabilities.GetChoices(response, false, out defaultVal, Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum.Unknown, m, (dep) => { return dip; });
                                    if (choices.Count() > 0)
                                    {
                                        m_r.DependencyDefaultValueMap.Add(dip, defaultVal);
                                        m_r.DependencyChoiceMap.Add(dip, getSupportedValuesString(choices));
                                    }
                                    else
                                    {
                                        // When that dependency value gives no discrete choices, a
                                        // numeric range is tried under the same value and shown as
                                        // "min - max".
                                        var range = manikinCapabilities.GetRange(response, Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum.Unknown, m, (dep) => { return dip; });
                                        if (range != null)
                                        {
                                            m_r.DependencyDefaultValueMap.Add(dip, range.Default.ToString());
                                            m_r.DependencyChoiceMap.Add(dip, getSupportedValuesString(range));
                                        }
                                        else
                                        {

                                            // Empty strings are stored so that every dependency
                                            // choice has an entry in both maps, because Copy
                                            // indexes the maps with each choice.
                                            m_r.DependencyDefaultValueMap.Add(dip, "");
                                            m_r.DependencyChoiceMap.Add(dip, "");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                var choices = manikinCapabilities.GetChoices(response, false, out defaultVal, Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum.Unknown, m);
                                if (choices.Count() > 0)
                                {
                                    string def;
                                    // For discrete choices the default comes from GetEnumMap, not
                                    // from the defaultVal written by GetChoices.
                                    manikinCapabilities.GetEnumMap(response, out def, m);
                                    m_r.DefaultValue = def;
                                    m_r.SupportedValues = getSupportedValuesString(choices);
                                }
                                else
                                {
                                    string propValue;
                                    // Without choices, a numeric range is preferred. Otherwise
                                    // propValue, filled by the same call, is used as a plain
                                    // default.
                                    var range = manikinCapabilities.GetRange(response, Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum.Unknown, m, null, null, out propValue);
                                    if (range != null)
                                    {
                                        m_r.DefaultValue = range.Default.ToString();
                                        m_r.SupportedValues = getSupportedValuesString(range);
                                    }
                                    else if (!string.IsNullOrEmpty(propValue))
                                    {
                                        m_r.DefaultValue = propValue;

                                        // Bool responses come with no range or list, so their two
                                        // values are written out by hand.
                                        if (r.DataType == "Bool")
                                        {
                                            m_r.SupportedValues = "true, false";
                                        }
                                    }
                                    else
                                    {
                                        // Both fields end up as empty strings when the model gives
                                        // no choices, no range and no value.
                                        m_r.DefaultValue = m_r.SupportedValues = "";
                                    }
                                }
                            }
                        }
                        ResponseList.Add(m_r);
                    }
                }
            }
            OnPropertyChanged("ResponseList");
        }

        /// <summary>
        /// Mirrors LoadResponses for sensors, but keeps the full id in each row and reports the
        /// triggering event instead of value details.
        /// </summary>
        void LoadSensors(List<Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum> manikinList)
        {
            foreach (var r in manikinCapabilities.GetAllSensors())
            {
                if (ShowMode == ShowModeEnum.Sensor)
                {
                    // Selection compares full ids, matching how selectedSensor is stored.
                    if (ResponseShowMode == ResponseShowModeEnum.Selection && r.Id != selectedSensor)
                    {
                        continue;
                    }
                    else if (ResponseShowMode == ResponseShowModeEnum.Search && !string.IsNullOrEmpty(SensorSearchText) && !r.Id.ToLowerInvariant().Contains(SensorSearchText.ToLowerInvariant()))
                    {
                        continue;
                    }
                }
                if (string.IsNullOrEmpty(FilterText) || r.Id.ToLowerInvariant().Contains(FilterText.ToLowerInvariant()))
                {
                    foreach (var m in manikinList)
                    {
                        // Support is checked with PlatformNameEnum.Unknown, the same platform
                        // value CleanSupported passes, so both count support the same way.
                        bool isSupported = manikinCapabilities.IsSensorCompatible(r.Id, Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum.Unknown, m);
                        if (Filter == FilterEnum.Optional && !manikinCapabilities.IsSensorOptional(r.Id, m))
                        {
                            continue;
                        }
                        if (Filter == FilterEnum.Supported && !isSupported)
                        {
                            continue;
                        }
                        if (Filter == FilterEnum.Unsupported && isSupported)
                        {
                            continue;
                        }

                        Response m_r = new Response()
                        {
                            Id = r.Id,
                            Manikin = m.ToString(),                            
                            Supported = isSupported,                            
                            TriggeredEvent = FindEventTriggeredBySensor(r.Id),
                            Optional = manikinCapabilities.IsSensorOptional(r.Id, m)
                        };

                        ResponseList.Add(m_r);
                    }
                }
            }
            OnPropertyChanged("ResponseList");
        }

        /// <summary>
        /// Copies the rows currently in ResponseList, so the mode and filters shape the output.
        /// Each row becomes one tab-separated line below a header line.
        /// </summary>
        public void Copy()
        {
            string delimiter = "\t";

            StringBuilder sb = new StringBuilder();

            // UpdateResponseList uses the same flag to pick its loader, so the header matches the
            // rows.
            if (ShowSensors)
            {
                sb.AppendLine(string.Join(delimiter, new string[] {
                    "Id",
                    "Manikin",
                    "Supported",
                    "TriggeredEvent"
                }));

                foreach (var r in ResponseList)
                {
                    // string.Join calls ToString on each value, so booleans appear as True or
                    // False and a null TriggeredEvent becomes an empty cell.
                    sb.AppendLine(string.Join(delimiter, new Object[]{
                        r.Id,
                        r.Manikin,
                        r.Supported,
                        r.TriggeredEvent
                    }));
                }
            }
            else
            {
                sb.AppendLine(string.Join(delimiter, new string[] {
                    "Id",
                    "Manikin",
                    "Can be set relative",
                    "Read only",
                    "Supported",
                    "Data type",
                    "Significant change",
                    "Decimals",
                    "Depends on",
                    "Dependency value",
                    "Default value",
                    "Supported values"
                }));

                foreach (var r in ResponseList)
                {
                    // A row with a dependency expands into one line per dependency choice, each
                    // with that choice's default and supported values from the maps.
                    if (r.HasDependency)
                    {
                        foreach (var dip in r.DependencyChoices)
                        {
                            // Line breaks from the multi-line supported-values format are turned
                            // into ", " so each record stays on a single line.
                            sb.AppendLine(string.Join(delimiter, new Object[]{
                            r.Id,
                            r.Manikin,
                            r.CanBeSetRelative,
                            r.ReadOnly,
                            r.Supported,
                            r.DataType,
                            r.SignificantChange,
                            r.Decimals,
                            r.DependsOn,                            
                            dip,
                            r.DependencyDefaultValueMap[dip],
                            r.DependencyChoiceMap[dip].Replace(Environment.NewLine, ", ")
                        }));
                        }
                    }
                    else
                    {
                        // The dependency columns stay empty. Null defaults and values become empty
                        // strings before the line-break replacement, which would throw on null.
                        sb.AppendLine(string.Join(delimiter, new Object[]{
                        r.Id,
                        r.Manikin,
                        r.CanBeSetRelative,
                        r.ReadOnly,
                        r.Supported,
                        r.DataType,
                        r.SignificantChange,
                        r.Decimals,
                        "",
                        "",
                        r.DefaultValue == null ? "" : r.DefaultValue,
                        r.SupportedValues == null ? "" : r.SupportedValues.Replace(Environment.NewLine, ", ")
                    }));
                    }
                }
            }

            // The text goes on the clipboard in the plain-text format.
            Clipboard.SetData(DataFormats.Text, sb.ToString());
        }

        // Remove all Supported/NotSupported entries where all/none are supported on any manikin
        public void CleanSupported()
        {
            // Edits go to the object returned by Clone, while support is always queried from
            // manikinCapabilities.
            Zalrevel.ManikinCapabilitiesLib.ManikinCapabilities c = manikinCapabilities.Capabilities.Clone() as Zalrevel.ManikinCapabilitiesLib.ManikinCapabilities;
            List<string> sortedGroups = manikinCapabilities.GetSortedGroups();
            var manikinNameEnumNames = Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnumNames();
            // For each response, every counted manikin lands in exactly one of yes or no, keyed by
            // its enum name.
            foreach (var r in c.Responses.ResponseCol)
            {                
                Dictionary<string, bool> yes = new Dictionary<string, bool>();
                Dictionary<string, bool> no = new Dictionary<string, bool>();
                foreach (var m in manikinNameEnumNames)
                {
                    // Skip unwanted entries                    
                    if (m.Equals("UnknownManikin") || m.Equals("SimMomGroup"))
                    {
                        continue;
                    }
                    var manikin = Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnumFromString(m);
                    if (manikinCapabilities.HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumFromString(r.Id), manikin))
                    {
                        yes[m] = true;
                    }
                    else
                    {
                        no[m] = true;
                    }
                }

                // Remove any attributes and continue with next response
                if (yes.Count == manikinNameEnumNames.Count - 2 && no.Count == 0)
                {
                    r.SupportedOn = null;
                    r.NotSupportedOn = null;
                    continue;
                }

                // check if entire group is supported, and replace individual with group
                replaceManikinsWithGroups(sortedGroups, yes);
                replaceManikinsWithGroups(sortedGroups, no);

                // The shorter list is written, and a tie goes to NotSupportedOn. When no manikin
                // supports the response, yes is empty and an empty SupportedOn list is written.
                if (yes.Count < no.Count)
                {
                    r.SupportedOn = new Zalrevel.ManikinCapabilitiesLib.ManikinsType();
                    r.NotSupportedOn = null;
                    foreach (var m in yes.Keys)
                    {
                        Zalrevel.ManikinCapabilitiesLib.ManikinType mt = new Zalrevel.ManikinCapabilitiesLib.ManikinType();
                        mt.Name = m;
                        r.SupportedOn.ManikinCol.Add(mt);
                    }
                }
                else
                {
                    r.NotSupportedOn = new Zalrevel.ManikinCapabilitiesLib.ManikinsType();
                    r.SupportedOn = null;
                    foreach (var m in no.Keys)
                    {
                        Zalrevel.ManikinCapabilitiesLib.ManikinType mt = new Zalrevel.ManikinCapabilitiesLib.ManikinType();
                        mt.Name = m;
                        r.NotSupportedOn.ManikinCol.Add(mt);
                    }
                }
            }

            // Sensors follow the same steps as responses, with IsSensorCompatible deciding
            // support.
            foreach (var s in c.Sensors.SensorCol)
            {
                Dictionary<string, bool> yes = new Dictionary<string, bool>();
                Dictionary<string, bool> no = new Dictionary<string, bool>();
                foreach (var m in manikinNameEnumNames)
                {
                    // Skip unwanted entries                    
                    if (m.Equals("UnknownManikin") || m.Equals("SimMomGroup"))
                    {
                        continue;
                    }
                    var manikin = Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnumFromString(m);
                    if (manikinCapabilities.IsSensorCompatible(s.Id, Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum.Unknown, manikin))
                    {
                        yes[m] = true;
                    }
                    else
                    {
                        no[m] = true;
                    }
                }

                // Remove any attributes and continue with next response
                if (yes.Count == manikinNameEnumNames.Count - 2 && no.Count == 0)
                {
                    s.SupportedOn = null;
                    s.NotSupportedOn = null;
                    continue;
                }

                // check if entire group is supported, and replace individual with group
                replaceManikinsWithGroups(sortedGroups, yes);
                replaceManikinsWithGroups(sortedGroups, no);

                if (yes.Count < no.Count)
                {
                    s.SupportedOn = new Zalrevel.ManikinCapabilitiesLib.ManikinsType();
                    s.NotSupportedOn = null;
                    foreach (var m in yes.Keys)
                    {
                        Zalrevel.ManikinCapabilitiesLib.ManikinType mt = new Zalrevel.ManikinCapabilitiesLib.ManikinType();
                        mt.Name = m;
                        s.SupportedOn.ManikinCol.Add(mt);
                    }
                }
                else
                {
                    s.NotSupportedOn = new Zalrevel.ManikinCapabilitiesLib.ManikinsType();
                    s.SupportedOn = null;
                    foreach (var m in no.Keys)
                    {
                        Zalrevel.ManikinCapabilitiesLib.ManikinType mt = new Zalrevel.ManikinCapabilitiesLib.ManikinType();
                        mt.Name = m;
                        s.NotSupportedOn.ManikinCol.Add(mt);
                    }
                }
            }

            // Save cleaned capabilities file
            var context = new LiquidTechnologies.Runtime.SerializationContext();
            context.NoOptionalAttributeDefaultOutput = true;
            // The file name is relative, so the file lands in the process's current working
            // directory as indented UTF-8 text with Windows line endings.
            c.ToXmlFile("ResponseCapabilitiesCleaned.xml", true, System.Xml.Formatting.Indented, Encoding.UTF8, LiquidTechnologies.Runtime.EOLType.Windows, context);
            MessageBox.Show("Saved ResponseCapabilitiesCleaned.xml at current location.\nNote that any comments in original are lost in this file.");
        }

        /// <summary>
        /// Replaces members with their group name whenever the set holds every member of that
        /// group. Groups are tried in GetSortedGroups order, and members removed by an earlier
        /// group can no longer complete a later one that shares them. A group without members is
        /// never added.
        /// </summary>
        void replaceManikinsWithGroups(List<string> sortedGroups, Dictionary<string, bool> manikins)
        {
            foreach (string group in sortedGroups)
            {
                var groupMembers = manikinCapabilities.GetGroup(group);
                bool isIncluded = groupMembers.Count > 0;
                foreach (var m in groupMembers)
                {
                    // Members are looked up by enum name, the same keys CleanSupported uses. Group
                    // names added earlier are therefore never counted as members.
                    if (!manikins.ContainsKey(Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnumToString(m)))
                    {
                        isIncluded = false;
                        break;
                    }
                }

                if (isIncluded)
                {
                    // With group G = {A, B} and the set {A, B, C}, the set becomes {C, G}.
                    manikins[group] = true;
                    foreach (var m in groupMembers)
                    {
                        manikins.Remove(Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnumToString(m));
                    }
                }
            }
        }

        /// <summary>
        /// Joins choices with ", " when OneLine is on and with line breaks otherwise. For example,
        /// a, b, c gives "a, b, c" or three lines, and an empty list gives "".
        /// </summary>
        string getSupportedValuesString(List<string> choices)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (var c in choices)
            {
                if (first)
                {
                    first = false;
                }
                else if (oneLine)
                {
                    sb.Append(", ");
                }
                else
                {
                    sb.AppendLine();
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        string getShortId(string id)
        {
            // Cuts off as many leading characters as RESPONSE_PREFIX has without checking them. A
            // null id, or one shorter than the prefix, makes this throw.
            return id.Substring(RESPONSE_PREFIX.Length);
        }

        string getShortSensorId(string id)
        {
            // Unlike getShortId, a null id maps to "". This covers a null selectedSensor when the
            // model has no sensors.
            if (id == null)
            {
                return "";
            }
            return id.Substring(SENSOR_PREFIX.Length);
        }

        string getSupportedValuesString(ManikinCapabilitiesHelperCsNet.ResponseRange range)
        {
            // A range with Min 0 and Max 100 gives "0 - 100".
            return string.Format("{0} - {1}", range.Min, range.Max);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null when no handler is attached, so the check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        string manikin;
        string group;
        ShowModeEnum showMode;

        FilterEnum filter;
        string filterText;

        /// <summary>
        /// Both selections hold full ids with their prefix; the public properties add or strip it.
        /// </summary>
        string selectedResponse;
        string responseSearchText;

        string selectedSensor;
        string sensorSearchText;

        /// <summary>
        /// Also written by the ShowMode setter when entering Response or Sensor mode.
        /// </summary>
        bool showSensors;
        bool oneLine;

        /// <summary>
        /// Source of every list and row. It is set by Load on success or by the constructor's
        /// fallback.
        /// </summary>
        Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel manikinCapabilities;


        /// <summary>
        /// Loads an embedded event file on first use. It returns the id of the first event whose
        /// TriggeredAlsoBySensorId list holds the sensor id, or null when none does.
        /// </summary>
        string FindEventTriggeredBySensor(string sensorId)
        {
            if (manikinEventCapabilities == null)
            {
                manikinEventCapabilities = new Zalrevel.ManikinCapabilitiesLib.ManikinCapabilities();
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ManikinCapabilitiesEditor.Resources.EventCapabilities.xml");
                                
                // Only the validation exception type is caught. Because the object is already
                // assigned, a failed parse is not retried, and later lookups use whatever the
                // object holds.
                try
                {                    
                    manikinEventCapabilities.FromXmlStream(stream);
                }
                catch (LiquidTechnologies.Runtime.LtValidationException e)
                {
                    MessageBox.Show("Could not parse EventCapabilites.xml: " + e);
                }
            }

            // When Events is null, every lookup returns null.
            if (manikinEventCapabilities.Events != null)
            {
                foreach (Zalrevel.ManikinCapabilitiesLib.EventType ev in manikinEventCapabilities.Events.EventCol)
                {
                    foreach (string id in ev.TriggeredAlsoBySensorId)
                    {
                        // Equals compares ordinally and case-sensitively, and the search stops at
                        // the first match.
                        if (id.Equals(sensorId))
                        {
                            return ev.Id;
                        }
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Cache for FindEventTriggeredBySensor; it stays null until the first lookup.
        /// </summary>
        Zalrevel.ManikinCapabilitiesLib.ManikinCapabilities manikinEventCapabilities;
    }
}
