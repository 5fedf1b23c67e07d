/*
 * Builds the data shown by a WPF support-material view for one scenario file. It finds the
 * scenario through ScenarioCloudManager, parses the scenario's support-material JSON, and copies
 * its fields into bindable properties that raise PropertyChanged. LoadSimStoreSupportMaterial must
 * be called after construction. It sets the name, subtitle and co-developer logo, then runs the
 * overview, prepare, simulate and debrief loaders in that order, and each one reads the shared
 * _scenarioSupportMaterial and _scenarioSimplified fields. Text sections become full HTML pages
 * with a common style header. Named icons and attachments become item lists whose files are looked
 * up in the scenario folder, with SVG icons converted to PNG. Click handlers open an item's web
 * link or local file through the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using LLEAP.ScenarioCloud;
using LLEAP.ScenarioCloud.API_Dataformat;
using Svg;
using System.ComponentModel;
using FensaRel.Properties;
using SapsCommonResources;

namespace FensaRel.SimStore2020SupportMaterial
{
    /// <summary>
    /// Holds the text, lists and HTML pages bound by the support material view for one scenario
    /// file. Values persist across loads unless the data overwrites them.
    /// </summary>
    public class SimStore2020SupportMaterial_ViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The scenario file path given to the constructor. Both LoadSimStoreSupportMaterial and
        /// IsSupportMaterialAvailable look the scenario up by this path, and nothing in the class
        /// changes it afterwards.
        /// </summary>
        string _scenarioFilePath = String.Empty;
        /// <summary>
        /// The scenario found for _scenarioFilePath during the load. The loaders pass it to
        /// content-manager file lookups and to each block item's ToHTML, so that files resolve
        /// against this scenario's folder. It stays null until a load finds a scenario.
        /// </summary>
        ScenarioSimplified _scenarioSimplified;

        /// <summary>
        /// The full name of the support-material JSON file as reported by the content manager. It
        /// is assigned and read only inside LoadSimStoreSupportMaterial.
        /// </summary>
        string _scenarioSupportMaterialPath = String.Empty;
        /// <summary>
        /// The parsed support material that every loader shares. Each tab loader checks it for null
        /// before reading its scenario member, and it is assigned only when the JSON file exists on
        /// disk.
        /// </summary>
        ScenarioSupportMaterial _scenarioSupportMaterial;

        /// <summary>
        /// Backing fields for the bound text properties. Each starts as an empty string, so
        /// bindings show nothing before a load. A property whose data is missing keeps this value,
        /// or whatever an earlier load put there.
        /// </summary>
        string _titleText = String.Empty;
        string _subTitle = String.Empty;
        string _name = string.Empty;
        string _coDevOne = String.Empty;
        string _simulationType = String.Empty;
        string _simulationTime = String.Empty;
        string _level = String.Empty;
        string _patientType = String.Empty;
        string _debriefingTime = String.Empty;
        string _targetGroups = String.Empty;
        string _overviewData = String.Empty;
        string _location = String.Empty;
        string _prepareData = String.Empty;
        string _age = String.Empty;
        string _allergies = String.Empty;
        string _bp = String.Empty;
        string _gender = String.Empty;
        string _heartRate = String.Empty;
        string _heartRhythm = String.Empty;
        string _height = String.Empty;
        string _immunizations = String.Empty;
        string _majorSuport = String.Empty;
        string _patientName = String.Empty;
        string _patientPicture = String.Empty;
        string _race = String.Empty;
        string _religion = String.Empty;
        string _respirationRate = String.Empty;
        string _spo2 = String.Empty;
        string _temperture = String.Empty;
        string _weight = String.Empty;
        /// <summary>
        /// Like _overviewData and _prepareData, these three hold whole HTML documents that start
        /// with _htmlHeader. They are meant for a browser control, not a text block.
        /// </summary>
        string _patientOverviewData = String.Empty;
        string _simulateData = String.Empty;
        string _debriefData = String.Empty;
        /// <summary>
        /// These fields back ScenarioProgressionTitle and ScenarioProgressionImage. The image field
        /// holds a local file path, and that path is assigned only after File.Exists confirms the
        /// file.
        /// </summary>
        string _title = String.Empty;
        string _image = String.Empty;

        /// <summary>
        /// The UTF-8 meta keeps non-ASCII text intact. IE=edge makes the IE-based WPF WebBrowser
        /// render in its newest mode so the details/summary styling applies.
        /// </summary>
        const string _htmlHeader = "<head><meta http-equiv='Content-Type' content='text/html;charset=UTF-8'><meta http-equiv='X-UA-Compatible' content='IE=edge'> <style>\r\n       body { font-family:Lato, sans-serif; color:rgb(33,33,33); font-size:20px;}\r\n        h3 {font-size:20px; margin-bottom:12px; margin-top:38.4px;}\r\n        li { font-size:20px;margin-left:20px;}\r\n    \tli p {  display: inline; font-size:18px;margin-bottom:10px;line-height:25.2px; margin-left:-3px;}\r\n    \tli p p { display: block; }\r\n    summary{margin-left:20px;cursor:pointer; font-size:16px;line-height:1.4; padding:16px;}\r\n    \r\n    details[open] summary{\r\n        font-weight: bold;\r\n    color: rgb(43, 128, 157);\r\n    }\r\n    details {font-size:16px;}\r\n    </style></head>";

        /// <summary>
        /// Item lists for the prepare and debrief tabs. They are null until a load finds items. The
        /// loaders fill them through these fields without raising PropertyChanged and rely on the
        /// blanket notification at the end of the load.
        /// </summary>
        List<AdditionalSimulationEquipment> _additionalSimEq;
        List<SimulationDevices> _simulationDevices;
        List<SimulationModes> _simulationModes;
        List<GuidedAttachement> _guidedAttachementData;
        List<ScenarioProgressionAttachement> _scenarioProgressionAttachementData;
        #endregion

        #region Events
        /// <summary>
        /// Raised only through NotifyPropertyChanged. WPF bindings subscribe to it and refresh when
        /// a setter runs, or refresh everything when the load sends an empty property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Propterties

        /// <summary>
        /// Set from Resources.TitleText in the constructor. None of the loaders change it.
        /// </summary>
        public string TitleText
        {
            get { return _titleText; }
            set { _titleText = value; NotifyPropertyChanged("TitleText"); }
        }

        public string Subtitle
        {
            get { return _subTitle; }
            set { _subTitle = value; NotifyPropertyChanged("Subtitle"); }
        }

        /// <summary>
        /// Notifies under "ScenarioName" although its field is _name. The load fills it with the
        /// scenario name localized for the specific culture.
        /// </summary>
        public string ScenarioName
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("ScenarioName"); }
        }

        /// <summary>
        /// Despite the name, this holds a local file path to the co-developer logo, not a name. The
        /// load builds it from the file name in the logo URL.
        /// </summary>
        public string CoDevOne
        {
            get { return _coDevOne; }
            set { _coDevOne = value; NotifyPropertyChanged("CoDevOne"); }
        }

        /// <summary>
        /// These three lists back the item controls on the prepare tab. Each item carries a name,
        /// an image path and a link flag, and the click handlers below read the link back from the
        /// button's Tag.
        /// </summary>
        public List<AdditionalSimulationEquipment> AdditionalSimEq
        {
            get { return _additionalSimEq; }
            set { _additionalSimEq = value; NotifyPropertyChanged("AdditionalSimEq"); }
        }

        public List<SimulationDevices> SimulationDevices
        {
            get { return _simulationDevices; }
            set { _simulationDevices = value; NotifyPropertyChanged("SimulationDevices"); }
        }

        public List<SimulationModes> SimulationModes
        {
            get { return _simulationModes; }
            set { _simulationModes = value; NotifyPropertyChanged("SimulationModes"); }
        }

        public string SimulationType
        {
            get { return _simulationType; }
            set { _simulationType = value; NotifyPropertyChanged("SimulationType"); }
        }

        /// <summary>
        /// Formatted with Resources.MinutesValue_Format. It holds either one number or a "min-max"
        /// range, as built in LoadDataForOverviewTab.
        /// </summary>
        public string SimulationTime
        {
            get { return _simulationTime; }
            set { _simulationTime = value; NotifyPropertyChanged("SimulationTime"); }
        }

        public string Level
        {
            get { return _level; }
            set { _level = value; NotifyPropertyChanged("Level"); }
        }

         public string PatientType
        {
            get { return _patientType; }
            set { _patientType = value; NotifyPropertyChanged("PatientType"); }
        }

        /// <summary>
        /// Uses the same format as SimulationTime and is built from the debriefingTime min and max.
        /// </summary>
        public string DebriefingTime
        {
            get { return _debriefingTime; }
            set { _debriefingTime = value; NotifyPropertyChanged("DebriefingTime"); }
        }

        public string TargetGroups
        {
            get { return _targetGroups; }
            set { _targetGroups = value; NotifyPropertyChanged("TargetGroups"); }
        }

        /// <summary>
        /// A full HTML document with up to four sections: summary, learning objectives, educational
        /// information and further reading.
        /// </summary>
        public string OverviewData
        {
            get { return _overviewData; }
            set { _overviewData = value; NotifyPropertyChanged("OverviewData"); }
        }

        public string Location
        {
            get { return _location; }
            set { _location = value; NotifyPropertyChanged("Location"); }
        }

        /// <summary>
        /// A full HTML document with up to four sections: participants, equipment list, preparation
        /// and setup, and role information.
        /// </summary>
        public string PrepareData
        {
            get { return _prepareData; }
            set { _prepareData = value; NotifyPropertyChanged("PrepareData"); }
        }

        /// <summary>
        /// Age, Weight and Height each join a value and its unit with one space. For example, 45
        /// and "years" give "45 years".
        /// </summary>
        public string Age
        {
            get { return _age; }
            set { _age = value; NotifyPropertyChanged("Age"); }
        }

        public string Allergies
        {
            get { return _allergies; }
            set { _allergies = value; NotifyPropertyChanged("Allergies"); }
        }

        /// <summary>
        /// The loader appends " mmHg" to the stored text, so "120/80" shows as "120/80 mmHg".
        /// </summary>
        public string BloodPressure
        {
            get { return _bp; }
            set { _bp = value; NotifyPropertyChanged("BloodPressure"); }
        }

        public string Gender
        {
            get { return _gender; }
            set { _gender = value; NotifyPropertyChanged("Gender"); }
        }

        /// <summary>
        /// The loader always appends " bpm" to the stored value.
        /// </summary>
        public string HeartRate
        {
            get { return _heartRate; }
            set { _heartRate = value; NotifyPropertyChanged("HeartRate"); }
        }

        public string HeartRhythm
        {
            get { return _heartRhythm; }
            set { _heartRhythm = value; NotifyPropertyChanged("HeartRhythm"); }
        }

        public string Height
        {
            get { return _height; }
            set { _height = value; NotifyPropertyChanged("Height"); }
        }

        public string Immunizations
        {
            get { return _immunizations; }
            set { _immunizations = value; NotifyPropertyChanged("Immunizations"); }
        }

        public string MajorSupport
        {
            get { return _majorSuport; }
            set { _majorSuport = value; NotifyPropertyChanged("MajorSupport"); }
        }

        public string PatientName
        {
            get { return _patientName; }
            set { _patientName = value; NotifyPropertyChanged("PatientName"); }
        }

        /// <summary>
        /// A local path to the patient picture, or to a PNG made from it when the picture is an SVG
        /// file.
        /// </summary>
        public string PatientPicture
        {
            get { return _patientPicture; }
            set { _patientPicture = value; NotifyPropertyChanged("PatientPicture"); }
        }

        public string Race
        {
            get { return _race; }
            set { _race = value; NotifyPropertyChanged("Race"); }
        }

        
         public string Religion
        {
            get { return _religion; }
            set { _religion = value; NotifyPropertyChanged("Religion"); }
        }

        public string RespirationRate
        {
            get { return _respirationRate; }
            set { _respirationRate = value; NotifyPropertyChanged("RespirationRate"); }
        }

        /// <summary>
        /// After a load that has spO2 data, this ends with a percent sign, added by
        /// LoadPatientOverviewData when the data lacks one.
        /// </summary>
        public string Spo2
        {
            get { return _spo2; }
            set { _spo2 = value; NotifyPropertyChanged("Spo2"); }
        }

        /// <summary>
        /// Notifies as "Temperature" although its field is spelled _temperture. Bindings must use
        /// the property name.
        /// </summary>
        public string Temperature
        {
            get { return _temperture; }
            set { _temperture = value; NotifyPropertyChanged("Temperature"); }
        }

        public string Weight
        {
            get { return _weight; }
            set { _weight = value; NotifyPropertyChanged("Weight"); }
        }

        /// <summary>
        /// An HTML page for the patient history sections, built with the same header and section
        /// rules as the other tab pages.
        /// </summary>
        public string PatientOverviewData
        {
            get { return _patientOverviewData; }
            set { _patientOverviewData = value; NotifyPropertyChanged("PatientOverviewData"); }
        }

        public string SimulateData
        {
            get { return _simulateData; }
            set { _simulateData = value; NotifyPropertyChanged("SimulateData"); }
        }

        public string DebriefData
        {
            get { return _debriefData; }
            set { _debriefData = value; NotifyPropertyChanged("DebriefData"); }
        }

        /// <summary>
        /// Notifies as "GuidedAttachmentData", while the field and item type use the spelling
        /// "Attachement". Bindings must use the property's spelling.
        /// </summary>
        public List<GuidedAttachement> GuidedAttachmentData
        {
            get { return _guidedAttachementData; }
            set { _guidedAttachementData = value; NotifyPropertyChanged("GuidedAttachmentData"); }
        }

        /// <summary>
        /// LoadScenarioProgressionDetails replaces this list with a new one on each load, so after
        /// a load it is empty rather than null.
        /// </summary>
        public List<ScenarioProgressionAttachement> ScenarioProgressionAttachementData
        {
            get { return _scenarioProgressionAttachementData; }
            set { _scenarioProgressionAttachementData = value; NotifyPropertyChanged("ScenarioProgressionAttachementData"); }
        }

        /// <summary>
        /// Holds the English text of the progression image title, or null when the data has none.
        /// </summary>
        public string ScenarioProgressionTitle
        {
            get { return _title; }
            set { _title = value; NotifyPropertyChanged("ScenarioProgressionTitle"); }
        }

        public string ScenarioProgressionImage
        {
            get { return _image; }
            set { _image = value; NotifyPropertyChanged("ScenarioProgressionImage"); }
        }

        #endregion

        #region CTOR
        /// <summary>
        /// The constructor only stores the path. Nothing is read until LoadSimStoreSupportMaterial
        /// is called.
        /// </summary>
        public SimStore2020SupportMaterial_ViewModel(string scenarioFilePath)
        {
            // Set through the property. No handler can be attached yet during construction, so the
            // notification does nothing, and bindings pick up the value when they first read it.
            this.TitleText = Resources.TitleText;
            _scenarioFilePath = scenarioFilePath;
        }

        /// <summary>
        /// Calling this again on the same instance reuses the fields, so properties the new data
        /// lacks keep their old values. An exception outside the tab loaders is logged and leaves
        /// the properties as they were at that point.
        /// </summary>
        public void LoadSimStoreSupportMaterial( )
        {
            // Localized texts use the specific locale, for example a language and region pair,
            // rather than the neutral language.
            string specificCulture = Translator.SpecificLocale;
            try
            {
                // A null result means no scenario is known for this file. The method then ends
                // without touching any property or raising any notification.
                _scenarioSimplified = ScenarioCloudManager.Get().FindScenarioByPath( _scenarioFilePath );
                if ((_scenarioSimplified != null))
                {
                    // The support material JSON is parsed only when the file exists on disk.
                    _scenarioSupportMaterialPath = ScenarioCloudManager.Get()._ContentManager.GetSupportMaterialFilename( _scenarioSimplified );
                    if (File.Exists( _scenarioSupportMaterialPath ))
                    {
                        _scenarioSupportMaterial =
                            ScenarioSupportMaterial.CreateFromJSON( _scenarioSupportMaterialPath );
                    }
                    // The name and subtitle are localized with the specific culture. A null entry
                    // leaves the property as it was.
                    if(_scenarioSupportMaterial.scenario.name != null)
                    {
                        this.ScenarioName = _scenarioSupportMaterial.scenario.name.getLanguageString(specificCulture);
                    }
                    if(_scenarioSupportMaterial.scenario.subtitle != null)
                    {
                        this.Subtitle = _scenarioSupportMaterial.scenario.subtitle.getLanguageString(specificCulture);
                    }
                    // The logo path is built only when both coDevOne and its logo URL are present.
                    // Otherwise CoDevOne keeps its earlier value.
                    if (_scenarioSupportMaterial.scenario.coDevOne != null)
                    {
                        if(_scenarioSupportMaterial.scenario.coDevOne.logo != null)
                        {
                            // Only the file name of the logo URL is used. The file is expected
                            // locally with the "SupportMaterial_" prefix. A value that is not an
                            // absolute URI makes new Uri throw, which ends the load here and skips
                            // every tab.
                            this.CoDevOne = ScenarioCloudManager.Get()._ContentManager.GetScenarioFile( _scenarioSimplified, "SupportMaterial_" + System.IO.Path.GetFileName( new Uri( _scenarioSupportMaterial.scenario.coDevOne.logo ).LocalPath ) );
                        }
                    }                    
                        // Each loader has its own try/catch, so a failure in one tab is logged and
                        // the later tabs are still filled.
                        LoadDataForOverviewTab();
                        // The tab loaders read only the shared fields and write separate
                        // properties. Their order therefore changes only the order of
                        // PropertyChanged events, not the results.
                        LoadDataForPrepareTab();
                        LoadDataForSimulateTab();
                        // The debrief loader gets the scenario as a parameter, while the others
                        // read _scenarioSimplified. Here both refer to the same object.
                        LoadDataForDebriefTab(_scenarioSimplified);
                        // Announces every property, the item lists filled through their fields among them.
                        NotifyPropertyChanged(string.Empty);
                }
            }
            catch (Exception exc)
            {
                // The full exception text is logged and the exception is not rethrown, so a caller
                // cannot tell a failed load from one that found no data.
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadSimStoreSupportMaterial", exc.ToString());
            }
        }


        /// <summary>
        /// Fills the header facts on the overview tab: simulation time, level, patient type,
        /// debriefing time and target groups. It then builds OverviewData from four block sections
        /// rendered by ParseSupportMaterialBlockData.
        /// </summary>
        void LoadDataForOverviewTab()
        {
            // Each loader reads Translator.SpecificLocale itself instead of receiving it, so all
            // of them use the same locale unless the value changes during the load.
            string specificCulture = Translator.SpecificLocale;
            // Each section starts empty, so a section that is missing from the data is simply left
            // out of the page.
            string summaryTabData = string.Empty;
            string learningObjectivesTabData = string.Empty;
            string educationalInformationTabData = string.Empty;
            string furtherReadingsTabData = string.Empty;

            try
            {
                // This guard covers the case where the JSON file was missing and nothing was
                // parsed. The overview properties then keep their earlier values.
                if ((_scenarioSupportMaterial != null))
                {
                    if(_scenarioSupportMaterial.scenario.simulationTime != null)
                    {
                        // When min and max match, a single number is shown; for min = max = 15 the
                        // text is the MinutesValue_Format with "15".
                        if(_scenarioSupportMaterial.scenario.simulationTime.max ==  _scenarioSupportMaterial.scenario.simulationTime.min)
                        {
                            this.SimulationTime = string.Format(Resources.MinutesValue_Format, _scenarioSupportMaterial.scenario.simulationTime.max.ToString());
                        }
                        else if(_scenarioSupportMaterial.scenario.simulationTime.max < _scenarioSupportMaterial.scenario.simulationTime.min && _scenarioSupportMaterial.scenario.simulationTime.min > 0)
                        {
                            // This branch runs when max is below min and min is positive. For
                            // example, min = 20 and max = 5 show only "20" inside the format. When
                            // min is zero or negative and max is smaller still, the range branch
                            // below runs instead.
                            this.SimulationTime = string.Format(Resources.MinutesValue_Format, _scenarioSupportMaterial.scenario.simulationTime.min);
                        }
                        else
                        {
                            // Otherwise the smaller value comes first whatever order the data
                            // uses; min = 10, max = 20 gives "10-20" inside the format.
                            this.SimulationTime = 
                                string.Format(Resources.MinutesValue_Format, Math.Min(_scenarioSupportMaterial.scenario.simulationTime.min, _scenarioSupportMaterial.scenario.simulationTime.max).ToString() + "-" + Math.Max(_scenarioSupportMaterial.scenario.simulationTime.min, _scenarioSupportMaterial.scenario.simulationTime.max).ToString());
                        }
                    }
                    // Level and target groups are localized with the specific culture. The patient
                    // type below is used exactly as stored, with no language selection.
                    if(_scenarioSupportMaterial.scenario.level != null)
                    {
                        this.Level = _scenarioSupportMaterial.scenario.level.getLanguageString(specificCulture);
                    }
                    if(_scenarioSupportMaterial.scenario.patientType != null)
                    {
                        this.PatientType = _scenarioSupportMaterial.scenario.patientType;
                    }
                    // Unlike the simulation time, there is no special branch for max below min.
                    // Min = 25 and max = 10 still give "10-25" through Math.Min and Math.Max.
                    if(_scenarioSupportMaterial.scenario.debriefingTime != null)
                    {
                        // Matching min and max show a single number, as with the simulation time.
                        if (_scenarioSupportMaterial.scenario.debriefingTime.max == _scenarioSupportMaterial.scenario.debriefingTime.min)
                        {
                            this.DebriefingTime = string.Format(Resources.MinutesValue_Format, _scenarioSupportMaterial.scenario.debriefingTime.max.ToString());
                        }
                        else
                        {
                            // Differing values show the range; min = 10, max = 25 gives 10-25.
                            this.DebriefingTime =
                                string.Format(Resources.MinutesValue_Format, Math.Min(_scenarioSupportMaterial.scenario.debriefingTime.min, _scenarioSupportMaterial.scenario.debriefingTime.max).ToString() + "-" + Math.Max(_scenarioSupportMaterial.scenario.debriefingTime.min, _scenarioSupportMaterial.scenario.debriefingTime.max).ToString()); 
                        }
                    }
                    if(_scenarioSupportMaterial.scenario.targetGroups != null)
                    {
                        this.TargetGroups = _scenarioSupportMaterial.scenario.targetGroups.getLanguageString(specificCulture);
                    }
                    //Summary Tab
                    if (_scenarioSupportMaterial.scenario.summary != null)
                    {
                        // getLanguageItem picks the block list for the specific culture.
                        // ParseSupportMaterialBlockData turns that list into an HTML fragment,
                        // which is empty when the list is null or has no items.
                        summaryTabData = ParseSupportMaterialBlockData(_scenarioSimplified, _scenarioSupportMaterial.scenario.summary?.getLanguageItem(specificCulture));                        
                    }
                    if (_scenarioSupportMaterial.scenario.learningObjectives != null)
                    {
                        learningObjectivesTabData = ParseSupportMaterialBlockData(_scenarioSimplified, _scenarioSupportMaterial.scenario.learningObjectives?.getLanguageItem(specificCulture));
                    }
                    if (_scenarioSupportMaterial.scenario.educationalInformation != null)
                    {
                        educationalInformationTabData = ParseSupportMaterialBlockData(_scenarioSimplified, _scenarioSupportMaterial.scenario.educationalInformation?.getLanguageItem(specificCulture));
                    }
                    if (_scenarioSupportMaterial.scenario.furtherReading != null)
                    {
                        furtherReadingsTabData = ParseSupportMaterialBlockData(_scenarioSimplified, _scenarioSupportMaterial.scenario.furtherReading?.getLanguageItem(specificCulture));
                    }
                    // Each page is a full HTML document with the shared header. A section and its
                    // heading appear only when that section produced content.
                    string overviewTabData = "<html>" + _htmlHeader + "<body>";
                    // The section order on the page is fixed here: summary, learning objectives,
                    // educational information, then further reading. The order of these entries in
                    // the JSON does not matter.
                    if (!string.IsNullOrEmpty(summaryTabData))
                    {
                        overviewTabData = overviewTabData + "<h2>" + Resources.SimStoreHeader_Summary + "</h2>" + summaryTabData;
                    }
                    if (!string.IsNullOrEmpty(learningObjectivesTabData))
                    {
                        overviewTabData = overviewTabData + "<h2>" + Resources.SimStoreHeader_LearningObjectives + "</h2>" + learningObjectivesTabData;
                    }
                    if (!string.IsNullOrEmpty(educationalInformationTabData))
                    {
                        overviewTabData = overviewTabData + "<h2>" + Resources.SimStoreHeader_EducationalInformation + "</h2>" + educationalInformationTabData;
                    }
                    if (!string.IsNullOrEmpty(furtherReadingsTabData))
                    {
                        overviewTabData = overviewTabData + "<h2>" + Resources.SimStoreHeader_FurtherReadings + "</h2>" + furtherReadingsTabData;
                    }
                    // This closes the document. With no sections the page is still a complete HTML
                    // document with the style header and an empty body.
                    overviewTabData = overviewTabData + "</body></html>";
                    // Assigned through the property, so the browser binding receives its own
                    // PropertyChanged before the blanket notification at the end of the load.
                    OverviewData = overviewTabData;
                }                
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadDataForOverviewTab", exc.ToString());
            }
        }

        /// <summary>
        /// Follows the same pattern for the prepare tab. It sets the localized location, builds
        /// PrepareData from four block sections, and then fills the three icon lists.
        /// </summary>
        void LoadDataForPrepareTab()
        {
            string specificCulture = Translator.SpecificLocale;
            string participantsTabData = string.Empty;
            string equipmentListTabData = string.Empty;
            string preparationAndSetupTabData = string.Empty;
            string roleInformationTabData = string.Empty;
            try
            {
                if ((_scenarioSupportMaterial != null))
                {
                    if(_scenarioSupportMaterial.scenario.location != null)
                    {
                        // A null location entry leaves Location unchanged.
                        this.Location = _scenarioSupportMaterial.scenario.location.getLanguageString(specificCulture);
                    }
                    //Prepare tab
                    if (_scenarioSupportMaterial.scenario.participants != null)
                    {
                        // These four entries are rendered in the same way as the overview
                        // sections, each into a separate fragment.
                        participantsTabData = ParseSupportMaterialBlockData(_scenarioSimplified, _scenarioSupportMaterial.scenario.participants.getLanguageItem(specificCulture));
                    }
                    if (_scenarioSupportMaterial.scenario.equipmentList != null)
                    {
                        equipmentListTabData = ParseSupportMaterialBlockData(_scenarioSimplified, _scenarioSupportMaterial.scenario.equipmentList.getLanguageItem(specificCulture));
                    }
                    if (_scenarioSupportMaterial.scenario.preparationAndSetup != null)
                    {
                        preparationAndSetupTabData = ParseSupportMaterialBlockData(_scenarioSimplified, _scenarioSupportMaterial.scenario.preparationAndSetup.getLanguageItem(specificCulture));
                    }
                    if (_scenarioSupportMaterial.scenario.roleInformation != null)
                    {
                        roleInformationTabData = ParseSupportMaterialBlockData(_scenarioSimplified, _scenarioSupportMaterial.scenario.roleInformation.getLanguageItem(specificCulture));
                    }
                    string prepareTabData = "<html>" + _htmlHeader + "<body>";
                    // Section order on the prepare page: participants, equipment list, preparation
                    // and setup, then role information.
                    if (!string.IsNullOrEmpty(participantsTabData))
                    {
                        prepareTabData = prepareTabData + "<h2>" + Resources.SimStoreHeader_Participants + "</h2>" + participantsTabData;
                    }
                    if (!string.IsNullOrEmpty(equipmentListTabData))
                    {
                        prepareTabData = prepareTabData + "<h2>" + Resources.SimStoreHeader_EquipmentList + "</h2>" + equipmentListTabData;
                    }
                    if (!string.IsNullOrEmpty(preparationAndSetupTabData))
                    {
                        prepareTabData = prepareTabData + "<h2>" + Resources.SimStoreHeader_PreparationAndSetup + "</h2>" + preparationAndSetupTabData;
                    }
                    if (!string.IsNullOrEmpty(roleInformationTabData))
                    {
                        prepareTabData = prepareTabData + "<h2>" + Resources.SimStoreHeader_RoleInformation + "</h2>" + roleInformationTabData;
                    }
                    prepareTabData = prepareTabData + "</body></html>";
                    PrepareData = prepareTabData;
                    //Additional simulation devices and Modes
                    LoadAdditionalSimulationEquipments(_scenarioSupportMaterial.scenario.additionalSimulationEquipment);
                    LoadSimulationDevicesList(_scenarioSupportMaterial.scenario.simulationDevices);
                    LoadSimulationModesList(_scenarioSupportMaterial.scenario.simulationModes);
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadDataForPrepareTab", exc.ToString());
            }
        }
        /// <summary>
        /// Builds the additional-equipment list from named icons. Each non-null item becomes an
        /// AdditionalSimulationEquipment with its English name, a local image path (an SVG icon is
        /// converted to PNG) and its link when it has no icon.
        /// </summary>
        private void LoadAdditionalSimulationEquipments(List<SupportMaterialNamedIcon> items)
        {
            try
            {
                // Null entries in the list are skipped, so the new list can hold fewer items than
                // the data.
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        // The field is replaced only when the data has items. For a null or empty
                        // list it keeps its earlier value, which is null before any load.
                        _additionalSimEq = new List<AdditionalSimulationEquipment>(items.Count);
                        foreach (var eq in items)
                        {
                            if (eq != null)
                            {
                                var eqImagePath = string.Empty;
                                var simLink = string.Empty;
                                // Item names always use the English text, not the current locale
                                // used for the HTML pages.
                                string addEqName = eq.name.getLanguageString("en");

                                // The link is kept only when there is no icon. An item with both
                                // gets IsLinkAvailable false.
                                if (!string.IsNullOrEmpty(eq.iconURL))
                                {
                                    // The icon is looked up locally by the URL's file name with
                                    // the "SupportMaterial_" prefix. A non-absolute iconURL
                                    // throws, and the catch below drops the whole list being
                                    // built.
                                    eqImagePath = ScenarioCloudManager.Get()._ContentManager.GetScenarioFile(_scenarioSimplified, "SupportMaterial_" + Path.GetFileName(new Uri(eq.iconURL).LocalPath));
                                }
                                else if (!string.IsNullOrEmpty(eq.link))
                                {
                                    simLink = eq.link;
                                }
                                // These lists are filled through the backing fields; the load
                                // announces them once all tabs are filled.
                                _additionalSimEq.Add(new AdditionalSimulationEquipment()
                                {
                                    Name = addEqName,
                                    Image = ConvertSvgImage(eqImagePath),
                                    AddSimLink = simLink,
                                    IsLinkAvailable = !string.IsNullOrEmpty(simLink)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and not rethrown, so LoadDataForPrepareTab continues
                // with the devices list.
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadAdditionalSimulationEquipments", exc.ToString());
            }
        }

        /// <summary>
        /// Builds the simulation-devices list in the same way as the equipment list. The difference
        /// is that each item keeps eq.link in Link whether or not it has an icon.
        /// </summary>
        private void LoadSimulationDevicesList(List<SupportMaterialNamedIcon> items)
        {
            try {
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        // As with the equipment list, the field is replaced only when the data has
                        // at least one item.
                        _simulationDevices = new List<SimulationDevices>(items.Count);
                        foreach (var eq in items)
                        {
                            if (eq != null)
                            {
                                var eqImagepath = string.Empty;
                                var simLink = string.Empty;

                                if (!string.IsNullOrEmpty(eq.iconURL))
                                {
                                    // The icon is looked up the same way as for equipment. An icon
                                    // URL ending in /monitor.svg maps to the scenario file
                                    // "SupportMaterial_monitor.svg", which ConvertSvgImage then
                                    // turns into "SupportMaterial_monitor.png".
                                    eqImagepath = ScenarioCloudManager.Get()._ContentManager.GetScenarioFile(_scenarioSimplified, "SupportMaterial_" + Path.GetFileName(new Uri(eq.iconURL).LocalPath));
                                }
                                else if (!string.IsNullOrEmpty(eq.link))
                                {
                                    simLink = eq.link;
                                }
                                // Link always takes eq.link, but IsLinkAvailable is true only when
                                // there was no icon. A device with an icon therefore has a link
                                // that the view is told is unavailable.
                                _simulationDevices.Add(new SimulationDevices()
                                {
                                    Name = eq.name.getLanguageString("en"),
                                    Image = ConvertSvgImage(eqImagepath),
                                    Link = eq.link,
                                    IsLinkAvailable = !string.IsNullOrEmpty(simLink)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and not rethrown, so the modes list is still built
                // afterwards.
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadSimulationDevicesList", exc.ToString());
            }
        }

        /// <summary>
        /// Builds the simulation-modes list with the same rules as the devices list: an English
        /// name, a local or converted image, and Link set from eq.link.
        /// </summary>
        private void LoadSimulationModesList(List<SupportMaterialNamedIcon> items)
        {
            try
            {
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        _simulationModes = new List<SimulationModes>(items.Count);
                        foreach (var eq in items)
                        {
                            if (eq != null)
                            {
                                var simImagepath = string.Empty;
                                var simLink = string.Empty;
                                // Like the other lists, the name is always taken in English.
                                string simName = eq.name.getLanguageString("en");

                                if (!string.IsNullOrEmpty(eq.iconURL))
                                {
                                    simImagepath = ScenarioCloudManager.Get()._ContentManager.GetScenarioFile(_scenarioSimplified, "SupportMaterial_" + Path.GetFileName(new Uri(eq.iconURL).LocalPath));
                                }
                                else if (!string.IsNullOrEmpty(eq.link))
                                {
                                    simLink = eq.link;
                                }
                                // As with devices, Link is always set but IsLinkAvailable depends
                                // on the item having no icon.
                                _simulationModes.Add(new SimulationModes()
                                {
                                    Name = simName,
                                    Image = ConvertSvgImage(simImagepath),
                                    Link = eq.link,
                                    IsLinkAvailable = !string.IsNullOrEmpty(simLink)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadSimulationModesList", exc.ToString());
            }
        }

        /// <summary>
        /// Turns an SVG image file into a PNG on disk, so the bound image can show it as a bitmap.
        /// It returns the path that the view should bind.
        /// </summary>
        private string ConvertSvgImage(string imagePath)
        {
            // imagePath must not be null, because Contains is called on it directly. Callers pass
            // string.Empty when there is no image.
            System.Drawing.Bitmap g_SvgBitmap = null;
            string g_imageFilepath = string.Empty;

            // Any path containing ".svg" anywhere is converted. Other paths, including an empty
            // one, are returned unchanged.
            if (imagePath.Contains(".svg"))
            {
                // The ".svg" check is case-sensitive, so a file ending in ".SVG" is returned
                // unchanged and is not converted.
                try
                {
                    // Create SvgDocument by opening an SVG file...
                    var document = SvgDocument.Open(imagePath);
                    if (document != null)
                    {
                        // The rendering hint is set before Draw so that it applies to the bitmap
                        // produced below.
                        document.ShapeRendering = SvgShapeRendering.Auto;
                        // ... then we can get the image from the document.
                        g_SvgBitmap = document.Draw();
                        if (g_SvgBitmap != null)
                        {
                            // The PNG goes beside the source with the last extension replaced,
                            // overwriting any existing file. "C:\s\icon.svg" becomes
                            // "C:\s\icon.png".
                            g_imageFilepath = imagePath.Substring(0, imagePath.LastIndexOf(".")) + ".png";
                            // The PNG is written on every call, so each load rewrites the same
                            // file next to its SVG source.
                            g_SvgBitmap.Save(g_imageFilepath, ImageFormat.Png);
                        }
                        else
                        {
                            // An empty return means the conversion failed or produced no bitmap.
                            // Callers then bind an empty image path.
                            g_imageFilepath = string.Empty;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Conversion errors are only logged, and the caller continues with the path
                    // this method returns.
                    LLEAP.ScenarioCloud.Log.Error("Exception in ConvertSvgImage", exc.ToString());
                }
                // On an exception the empty path is returned, so the caller never receives a
                // half-written PNG path.
                return g_imageFilepath;
            }
            else
                return imagePath;
        }

        /// <summary>
        /// Builds the simulate tab. It fills the patient overview first, then assembles
        /// SimulateData from four section strings.
        /// </summary>
        void LoadDataForSimulateTab()
        {
            string assessmentInstrumentsTabData = string.Empty;
            string expectedInterventionsTabData = string.Empty;
            string learnerBrieflTabData = string.Empty;
            string operationInformationTabData = string.Empty;

            try
            {
                if ((_scenarioSupportMaterial != null))
                {
                    //Patient Overview section
                    LoadPatientOverviewData(_scenarioSupportMaterial.scenario.patientOverview);

                    //HTML Generator for text
                    //Learners brief

                    string simulateTabData = "<html>" + _htmlHeader + "<body>";
                    // Section order on the simulate page: learner brief, expected interventions,
                    // assessment instruments, then operation information. Each section appears
                    // only when its string is non-empty.
                    if (!string.IsNullOrEmpty(learnerBrieflTabData))
                    {
                        simulateTabData = simulateTabData + "<h2>" + Resources.SimStoreHeader_LearnerBrief + "</h2>" + learnerBrieflTabData;
                    }
                    if (!string.IsNullOrEmpty(expectedInterventionsTabData))
                    {
                        simulateTabData = simulateTabData + "<h2>" + Resources.SimStoreHeader_ExpectedInterventions + "</h2>" + expectedInterventionsTabData;
                    }
                    if (!string.IsNullOrEmpty(assessmentInstrumentsTabData))
                    {
                        simulateTabData = simulateTabData + "<h2>" + Resources.SimStoreHeader_AssessmentInstruments + "</h2>" + assessmentInstrumentsTabData;
                    }
                    if (!string.IsNullOrEmpty(operationInformationTabData))
                    {
                        simulateTabData = simulateTabData + "<h2>" + Resources.SimStoreHeader_OperationInformation + "</h2>" + operationInformationTabData;
                    }
                    simulateTabData = simulateTabData + "</body></html>";
                    // Assigned through the property, which raises its own notification for the
                    // simulate page.
                    SimulateData = simulateTabData;
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadDataForSimulateTab", exc.ToString());
            }

        }

        /// <summary>
        /// Fills the patient detail and vital-sign properties. A field missing from the data leaves
        /// its property unchanged.
        /// </summary>
        private void LoadPatientOverviewData(PatientOverview patientOverview)
        {
            // These four strings feed the patient HTML page that is built at the end of this
            // method.
            string medicalHistoryData = string.Empty;
            string clinicalFindingsData = string.Empty;
            string diagnosticsData = string.Empty;
            string providerOrdersData = string.Empty;

            try
            {
                // A null patientOverview leaves every patient property and PatientOverviewData
                // unchanged.
                if (patientOverview != null)
                {
                    //Patient Overview Section
                    //Image
                    if (!string.IsNullOrEmpty(patientOverview.name))
                    {
                        // The patient name is used as stored, with no language selection.
                        this.PatientName = patientOverview.name;
                    }

                    // A picture needs a patientPicture, an asset and a non-empty asset reference
                    // before any path is built.
                    if (patientOverview.patientPicture != null)
                    {
                        if (patientOverview.patientPicture.asset != null)
                        {
                            var picture = patientOverview.patientPicture.asset._ref;
                            if (!string.IsNullOrEmpty(picture))
                            {
                                // The asset reference is split at its last '-'. The part after it
                                // becomes the extension, and the part before it becomes the file
                                // name. A reference "abc-png" maps to "SupportMaterial_abc.png" in
                                // the scenario folder. With no '-' the Substring(0, -1) below
                                // throws. The catch then logs it, and the patient fields after the
                                // picture stay unset.
                                var ext = picture.Substring(picture.LastIndexOf("-") + 1);
                                // The folder is joined with a backslash, so this path is
                                // Windows-only.
                                var finalPath = ScenarioCloudManager.Get()._ContentManager.GetScenarioFolder(_scenarioSimplified) + "\\SupportMaterial_" + picture.Substring(0, picture.LastIndexOf("-")) + "." + ext;

                                // Only an existing file is used. An SVG picture is converted to a
                                // PNG next to it, and other files are bound as they are.
                                if (File.Exists(finalPath))
                                {
                                    PatientPicture = ConvertSvgImage(finalPath);
                                }
                            }
                        }
                    }

                    //Items
                    //Age
                    if (patientOverview.age != null)
                    {
                        // The value and unit are joined by string concatenation with one space.
                        // For example, 45 and "years" give "45 years".
                        this.Age = patientOverview.age.age + " " + patientOverview.age.unit;
                    }

                    //Weight
                    if (patientOverview.weight != null)
                    {
                        // Weight and height below use the same value-space-unit form as age.
                        this.Weight = patientOverview.weight.weight + " " + patientOverview.weight.unit;
                    }
                    //Race
                    if (!string.IsNullOrEmpty(patientOverview.race))
                    {
                        // Race, gender, religion, major support, allergies and immunizations are
                        // copied only when non-empty, and are used exactly as stored.
                        this.Race = patientOverview.race;
                    }
                    //Gender
                    if (!string.IsNullOrEmpty(patientOverview.gender))
                    {
                        this.Gender = patientOverview.gender;
                    }
                    //Height
                    if (patientOverview.height != null)
                    {
                        this.Height = patientOverview.height.height + " " + patientOverview.height.unit;
                    }
                    //Religion
                    if (!string.IsNullOrEmpty(patientOverview.religion))
                    {
                        this.Religion = patientOverview.religion;
                    }
                    //Major Supports
                    if (!string.IsNullOrEmpty(patientOverview.majorSupport))
                    {
                        this.MajorSupport = patientOverview.majorSupport;
                    }
                    //Allergies
                    if (!string.IsNullOrEmpty(patientOverview.allergies))
                    {
                        this.Allergies = patientOverview.allergies;
                    }
                    //Immunizations
                    if (!string.IsNullOrEmpty(patientOverview.immunizations))
                    {
                        this.Immunizations = patientOverview.immunizations;
                    }

                    //Vitals
                    //Temperature
                    if (patientOverview.temperature != null)
                    {
                        // A temperature of 0 is treated as missing, and Temperature keeps its
                        // previous value.
                        if (patientOverview.temperature.temperature != 0)
                            this.Temperature = patientOverview.temperature.temperature.ToString() + " " + patientOverview.temperature.unit;
                    }
                    //Heart Rate
                    this.HeartRate = patientOverview.heartRate.ToString() + " " + "bpm";
                    //BP
                    if (!string.IsNullOrEmpty(patientOverview.bloodPressure))
                    {
                        // The unit is appended unconditionally, so the data should hold only the
                        // numbers, for example "120/80".
                        this.BloodPressure = patientOverview.bloodPressure + " " + "mmHg";
                    }
                    //SPo2
                    if (!string.IsNullOrEmpty(patientOverview.spO2))
                    {
                        // The stored text is copied first and then adjusted through the property,
                        // so the Spo2 setter can raise PropertyChanged twice.
                        this.Spo2 = patientOverview.spO2;
                        if (!string.IsNullOrEmpty(Spo2))
                        {
                            // We need to add the percentage character if it's missing, as it isn't included in the data
                            if (!Spo2.Contains("%"))
                            {
                                // "98" becomes "98 %". A value that already holds '%' is left
                                // alone.
                                Spo2 += " %";
                            }
                        }
                    }
                    //Heart Rhythm
                    if (!string.IsNullOrEmpty(patientOverview.heartRhythm))
                    {
                        // The heart rhythm is used as stored and is copied only when non-empty.
                        this.HeartRhythm = patientOverview.heartRhythm;
                    }
                    //Respiration Rate
                    this.RespirationRate = patientOverview.respirationRate.ToString();

                    //HTML Generator
                    string patientInfoTabData = "<html>" + _htmlHeader + "<body>";
                    if (!string.IsNullOrEmpty(medicalHistoryData))
                    {
                        // Section order on the patient page: medical history, clinical findings,
                        // diagnostics, then provider orders.
                        patientInfoTabData = patientInfoTabData + "<h2>" + Resources.SimStoreHeader_MedicalHistory + "</h2>" + medicalHistoryData;
                    }
                    if (!string.IsNullOrEmpty(clinicalFindingsData))
                    {
                        patientInfoTabData = patientInfoTabData + "<h2>" + Resources.SimStoreHeader_ClinicalFindings + "</h2>" + clinicalFindingsData;
                    }
                    if (!string.IsNullOrEmpty(diagnosticsData))
                    {
                        patientInfoTabData = patientInfoTabData + "<h2>" + Resources.SimStoreHeader_Diagnostics + "</h2>" + diagnosticsData;
                    }
                    if (!string.IsNullOrEmpty(providerOrdersData))
                    {
                        patientInfoTabData = patientInfoTabData + "<h2>" + Resources.SimStoreHeader_ProviderOrders + "</h2>" + providerOrdersData;
                    }
                    patientInfoTabData = patientInfoTabData + "</body></html>";
                    // Assigned last. An exception earlier in this method leaves
                    // PatientOverviewData at its previous value.
                    PatientOverviewData = patientInfoTabData;
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadDataForSimulateTab", exc.ToString());
            }
        }



        /// <summary>
        /// Builds DebriefData from four section strings, then loads the guided-reflection
        /// attachments and the scenario progression details. The scenario parameter is passed on to
        /// LoadScenarioProgressionDetails.
        /// </summary>
        void LoadDataForDebriefTab(ScenarioSimplified scenario)
        {
            string creditsTabData = string.Empty;
            string caseConsiderationData = string.Empty;
            string guidedReflectionQData = string.Empty;
            string releaseNoteData = string.Empty;

            try
            {
                if ((_scenarioSupportMaterial != null))
                {
                    string debriefTabData = "<html>" + _htmlHeader + "<body>";
                    // Section order on the debrief page: guided reflection questions, case
                    // considerations, credits, then release notes.
                    if (!string.IsNullOrEmpty(guidedReflectionQData))
                    {
                        debriefTabData = debriefTabData + "<h2>" + Resources.SimStoreHeader_GuidedReflectionQuestions + "</h2>" + guidedReflectionQData;
                    }
                    if (!string.IsNullOrEmpty(caseConsiderationData))
                    {
                        debriefTabData = debriefTabData + "<h2>" + Resources.SimStoreHeader_CaseConsiderations + "</h2>" + caseConsiderationData;
                    }
                    if (!string.IsNullOrEmpty(creditsTabData))
                    {
                        debriefTabData = debriefTabData + "<h2>" + Resources.SimStoreHeader_Credits + "</h2>" + creditsTabData;
                    }
                    if (!string.IsNullOrEmpty(releaseNoteData))
                    {
                        debriefTabData = debriefTabData + "<h2>" + Resources.SimStoreHeader_ReleaseNotes + "</h2>" + releaseNoteData;
                    }

                    debriefTabData = debriefTabData + "</body></html>";
                    DebriefData = debriefTabData;
                    // The attachments are loaded after the page is set. Each of the two loaders
                    // has its own try/catch, so a failure in one does not undo DebriefData.
                    LoadGuidedAttachments(_scenarioSupportMaterial.scenario.guidedReflectionAttachments);
                    // Passes the whole scenario section of the support material, which holds the
                    // progression title, image and attachments.
                    LoadScenarioProgressionDetails(scenario, _scenarioSupportMaterial.scenario);
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed. This is the last step of the load before
                // the blanket notification.
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadDataForDebriefTab", exc.ToString());
            }
        }

        /// <summary>
        /// Only attachments whose mapped local file exists are listed. Their names come from the
        /// data unchanged.
        /// </summary>
        private void LoadGuidedAttachments(List<FileWithChecksum> items)
        {
            try
            {
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        // Replaced only when the data has items. If no item's file exists, the
                        // field still becomes an empty list instead of keeping the old entries.
                        _guidedAttachementData = new List<GuidedAttachement>(items.Count);
                        foreach (var eq in items)
                        {
                            if (eq != null)
                            {
                                // The attachment name is used exactly as stored, with no language
                                // selection.
                                string title = eq.name;
                                if (eq.checksumFile != null)
                                {
                                    if (eq.checksumFile.asset != null)
                                    {

                                        var image = eq.checksumFile.asset._ref;
                                        // The same "name-ext" split as for the patient picture. A
                                        // reference ending in '-' leaves an empty extension, and
                                        // that attachment is skipped.
                                        var ext = image.Substring(image.LastIndexOf("-") + 1);
                                        if (!string.IsNullOrEmpty(ext))
                                        {
                                            // For example, the reference "guide-pdf" maps to
                                            // "SupportMaterial_guide.pdf" in the scenario folder.
                                            // With no '-' at all, LastIndexOf returns -1, so
                                            // Substring(0, -1) throws, and the catch logs it and
                                            // stops adding attachments.
                                            var finalPath = ScenarioCloudManager.Get()._ContentManager.GetScenarioFolder(_scenarioSimplified) + "\\SupportMaterial_" + image.Substring(0, image.LastIndexOf("-")) + "." + ext;

                                            if (File.Exists(finalPath))
                                            {
                                                _guidedAttachementData.Add(new GuidedAttachement()
                                                {
                                                    GuidedAttachmentName = title,
                                                    GuidedAttachmentImagePath = finalPath
                                                });
                                            }
                                        }

                                    }
                                }                                
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and not rethrown, so LoadDataForDebriefTab goes on to
                // the progression details.
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadGuidedAttachments", exc.ToString());
            }
        }

        /// <summary>
        /// The title uses English text. The image is shown only if its local file exists.
        /// </summary>
        private void LoadScenarioProgressionDetails(ScenarioSimplified simpScenario, ScenarioSupportMaterialInformation scenario)
        {
            // Fills the progression title, image and attachment list. The image and attachments
            // come from _scenarioSupportMaterial, and the passed-in section supplies the title.
            try {
                if (scenario != null)
                {
                    // Title is cleared to null when the data has none, so a previous title does
                    // not linger.
                    ScenarioProgressionTitle = scenario.scenarioProgressionImageTitle == null ? null : scenario.scenarioProgressionImageTitle.getLanguageString("en");
                    // The image URL is read from the shared field, not from the scenario
                    // parameter. Here both point to the same data.
                    if (_scenarioSupportMaterial.scenario.scenarioProgressionImage != null)
                    {
                        // The URL's file name is looked up with the "SupportMaterial_" prefix. A
                        // URL that is not absolute throws here, so the attachment list below is
                        // not rebuilt on that load.
                        var image = ScenarioCloudManager.Get()._ContentManager.GetScenarioFile(_scenarioSimplified, "SupportMaterial_" + Path.GetFileName(new Uri(_scenarioSupportMaterial.scenario.scenarioProgressionImage).LocalPath));
                        // When the file is missing, ScenarioProgressionImage keeps its previous
                        // value.
                        if (File.Exists(image))
                        {
                            ScenarioProgressionImage = image;
                        }
                    }

                    // The list is replaced on every load, so it is empty rather than null when the
                    // scenario has no progression attachments.
                    _scenarioProgressionAttachementData = new List<ScenarioProgressionAttachement>();
                    if (_scenarioSupportMaterial.scenario.scenarioProgressionAttachments != null)
                    {
                        foreach (var attachment in _scenarioSupportMaterial.scenario.scenarioProgressionAttachments)
                        {
                            if (attachment.file != null)
                            {
                                if (attachment.file.asset != null)
                                {
                                    if (attachment.file.asset._ref != null)
                                    {
                                        // Progression attachments use the asset reference as the
                                        // file name unchanged. Unlike patient pictures and guided
                                        // attachments, it is not split at '-'.
                                        var path = ScenarioCloudManager.Get()._ContentManager.GetScenarioFile(simpScenario, "SupportMaterial_" + attachment.file.asset._ref);
                                        // For example, the reference "abc-pdf" is looked up as
                                        // "SupportMaterial_abc-pdf" in the scenario's files. Only
                                        // an existing file is listed.
                                        if (File.Exists(path))
                                        {
                                            // The attachment title is used as stored. The link is
                                            // the local path that
                                            // ScenarioProgressionAttachement_Click later opens.
                                            _scenarioProgressionAttachementData.Add(new ScenarioProgressionAttachement()
                                            {
                                                ScenarioProgressionAttachmentName = attachment.title,
                                                ScenarioProgressionAttachmentLink = path
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and not rethrown. The list keeps any attachments added
                // before the failure.
                LLEAP.ScenarioCloud.Log.Error("Exception in LoadScenarioProgressionDetails", exc.ToString());
            }
        }

        /// <summary>
        /// This checks the same two conditions the load relies on: the scenario is found by path
        /// and its support material file exists.
        /// </summary>
        public bool IsSupportMaterialAvailable()
        {
            // Looks the scenario up again on each call and caches nothing. It does not depend on
            // LoadSimStoreSupportMaterial having run.
            var apiscenario = ScenarioCloudManager.Get().FindScenarioByPath(_scenarioFilePath);
            if (apiscenario != null)
            {
                if (File.Exists(ScenarioCloudManager.Get()._ContentManager.GetSupportMaterialFilename(apiscenario)))
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Renders each block item into one HTML fragment through the item's own ToHTML.
        /// </summary>
        string ParseSupportMaterialBlockData(ScenarioSimplified scenario, List<LocalBlockItemList> itemList)
        {
            // A builder shared by all items in the list. Each item appends its own HTML to it.
            StringBuilder sbPageRows = null;
            try
            {
                sbPageRows = new StringBuilder();
                // Null or empty lists and null items add nothing, so the result is an empty
                // string. Callers take an empty string to mean the section header is omitted.
                if (itemList != null)
                {
                    if (itemList.Count > 0)
                    {
                        foreach (var item in itemList)
                        {
                            if (item != null)
                            {
                                // ToHTML appends to the shared builder, so the fragments appear in
                                // the same order as the list. The scenario is passed so that items
                                // can resolve their files.
                                item.ToHTML(scenario, sbPageRows);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in ParseSupportMaterialBlockData", exc.ToString());
            }
            // After an exception, the HTML already written by earlier items is still returned.
            return sbPageRows.ToString();
        }

        private static bool IsWebLink(string link)
        {
            // A null or relative string fails TryCreate, so the method returns false for it.
            Uri uri;
            // Only absolute http or https URIs pass. The click handlers below then hand just those
            // to the shell browser, never local files or other schemes.
            return Uri.TryCreate(link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Handles clicks on equipment buttons and expects a Button whose Tag is the item.
        /// AddSimLink is filled only for items without an icon, so only those items can open
        /// anything.
        /// </summary>
        public void AddSimEquipment_Click(object sender, RoutedEventArgs e)
        {
            AdditionalSimulationEquipment addSim = null;
            try
            {
                if (sender != null)
                {
                    // A sender that is not a Button makes the cast null, and the dereference
                    // throws. The catch logs it and nothing opens.
                    addSim = (sender as Button).Tag as AdditionalSimulationEquipment;
                    if (addSim != null)
                    {
                        // The link must be non-empty and an absolute http or https address. Any
                        // other value is ignored without a log entry.
                        if (!string.IsNullOrEmpty(addSim.AddSimLink) && IsWebLink(addSim.AddSimLink))
                        {
                            Process.Start(addSim.AddSimLink);
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in AddSimEquipment_Click", exc.ToString());
            }
        }

        /// <summary>
        /// Handles device buttons. Link is set for every device, so a device with an icon still
        /// opens its link when it is an http or https address, whatever IsLinkAvailable says.
        /// </summary>
        public void SimDevices_Click(object sender, RoutedEventArgs e)
        {
            SimulationDevices simDevices = null;
            try
            {
                if (sender != null)
                {
                    simDevices = (sender as Button).Tag as SimulationDevices;
                    if (simDevices != null)
                    {
                        if (!string.IsNullOrEmpty(simDevices.Link) && IsWebLink(simDevices.Link))
                        {
                            Process.Start(simDevices.Link);
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in SimDevices_Click", exc.ToString());
            }
        }

        /// <summary>
        /// Handles mode buttons with the same rules as the device handler: the Tag must be a
        /// SimulationModes item, and only http or https links are opened.
        /// </summary>
        public void SimModes_Click(object sender, RoutedEventArgs e)
        {
            SimulationModes simMode = null;
            try
            {
                if (sender != null)
                {
                    simMode = (sender as Button).Tag as SimulationModes;
                    if (simMode != null)
                    {
                        if (!string.IsNullOrEmpty(simMode.Link) && IsWebLink(simMode.Link))
                        {
                            Process.Start(simMode.Link);
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in SimModes_Click", exc.ToString());
            }
        }

        /// <summary>
        /// Handles progression attachment buttons. The Tag must be a
        /// ScenarioProgressionAttachement, and its link is a local file path built during the load.
        /// </summary>
        public void ScenarioProgressionAttachement_Click(object sender, RoutedEventArgs e)
        {
            ScenarioProgressionAttachement scenarioProgressAttach = null;
            try
            {
                if (sender != null)
                {
                    scenarioProgressAttach = (sender as Button).Tag as ScenarioProgressionAttachement;
                    if (scenarioProgressAttach != null)
                    {
                        if (!string.IsNullOrEmpty(scenarioProgressAttach.ScenarioProgressionAttachmentLink))
                        {
                            // A local attachment file path is handed to the shell, so it opens
                            // with the default program for its extension. These paths come from
                            // the scenario folder rather than web links, so there is no IsWebLink
                            // check.
                            Process.Start(scenarioProgressAttach.ScenarioProgressionAttachmentLink);
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in SimDevices_Click", exc.ToString());
            }
        }

        /// <summary>
        /// Handles guided-attachment buttons. The Tag must be a GuidedAttachement, and its image
        /// path is the local file found when the list was built.
        /// </summary>
        public void GuidedAttachement_Click(object sender, RoutedEventArgs e)
        {
            GuidedAttachement scenarioProgressAttach = null;
            try
            {
                if (sender != null)
                {
                    scenarioProgressAttach = (sender as Button).Tag as GuidedAttachement;
                    if (scenarioProgressAttach != null)
                    {
                        if (!string.IsNullOrEmpty(scenarioProgressAttach.GuidedAttachmentImagePath))
                        {
                            // The path was checked with File.Exists when the list was built, and
                            // is opened with its default program.
                            Process.Start(scenarioProgressAttach.GuidedAttachmentImagePath);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LLEAP.ScenarioCloud.Log.Error("Exception in SimDevices_Click", exc.ToString());
            }
        }      

        #endregion

        #region PropertyChange

        /// <summary>
        /// The name passed must match the bound property name exactly, or the binding will not
        /// refresh.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event field is null, so this check avoids a
            // NullReferenceException. An empty name tells WPF that every property changed, and the
            // load relies on that.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
