/*
 * Holds the display state for a scenario summary, each part raising PropertyChanged when set: a
 * short description, a learner brief, formatted vital signs, a list of patient detail rows and the
 * patient image's visibility. Assigning ScenarioInfo or ScenarioPatient runs UpdateValues.
 * UpdateValues reads vital signs and configuration responses from the scenario and show flags from
 * the patient, then pushes the results back through the notifying setters. Each assignment of
 * either input recomputes from both current values. Fields start with placeholder text that stays
 * until a refresh replaces it.
 */
namespace FensaRel.LoginManagers.ScenarioInformationControls
{
    using Zalrevel.ScenarioFileLib;
    using ObsaVex;
    using SapsCommonResources;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    public class ScenarioOutline_ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty ScenarioInfo rather than null. The setter accepts null, and
        /// UpdateValues then returns without changing anything already shown.
        /// </summary>
        protected ScenarioInfo _scenarioInfo = new ScenarioInfo();

        public ScenarioInfo ScenarioInfo
        {
            get { return _scenarioInfo; }
            // Raises no PropertyChanged for ScenarioInfo itself; only the derived properties set
            // inside UpdateValues notify.
            set
            {
                _scenarioInfo = value;
                UpdateValues();
            }
        }

        /// <summary>
        /// A null patient is allowed and makes UpdateValues clear the patient rows, the learner
        /// brief and every single row property.
        /// </summary>
        protected ScenarioPatient _ScenarioPatient = new ScenarioPatient();

        public ScenarioPatient ScenarioPatient
        {
            get { return _ScenarioPatient; }
            set
            {
                _ScenarioPatient = value;
                UpdateValues();
            }
        }


        private ICommand _EditInSimDesignerCommand;
        public ICommand EditInSimDesignerCommand
        {
            get
            {
                return this._EditInSimDesignerCommand;
            }

            set
            {
                this._EditInSimDesignerCommand = value;
                // CanEditInSimDesigner is computed, so its notification is raised here whenever
                // the command is replaced.
                this.NotifyPropertyChanged("EditInSimDesignerCommand");
                this.NotifyPropertyChanged("CanEditInSimDesigner");
            }
        }

        /// <summary>
        /// False when no command is set; otherwise calls CanExecute with a null parameter each time
        /// it is read.
        /// </summary>
        public bool CanEditInSimDesigner { get { return EditInSimDesignerCommand != null && EditInSimDesignerCommand.CanExecute(null); } }

        private TranslatedValidatedString _shortDescription = new TranslatedValidatedString(true, "DONT_TRANSLATE:<ShortDescription>");

        public TranslatedValidatedString ShortDescription
        {
            get { return _shortDescription; }
            set
            {
                _shortDescription = value; NotifyPropertyChanged("ShortDescription");
            }
        }

        private bool _isTheme = false;
        public bool IsTheme
        {
            get { return _isTheme; }
            set
            {
                _isTheme = value; NotifyPropertyChanged("IsTheme");
                NotifyPropertyChanged("IsNotTheme");
            }
        }

        /// <summary>
        /// Derived from _isTheme, so the IsTheme setter raises its notification as well.
        /// </summary>
        public bool IsNotTheme { get { return !_isTheme; } }

        private string _VitalRhythm = "<Sinus>";
        public string VitalRhythm
        {
            get { return _VitalRhythm; }
            set
            {
                _VitalRhythm = value;
                NotifyPropertyChanged("VitalRhythm");
            }
        }
        private string _VitalHR = "55";
        public string VitalHR
        {
            get { return _VitalHR; }
            set
            {
                _VitalHR = value;
                NotifyPropertyChanged("VitalHR");
            }
        }
        private string _VitalRR = "35";
        public string VitalRR
        {
            get { return _VitalRR; }
            set
            {
                _VitalRR = value;
                NotifyPropertyChanged("VitalRR");
            }
        }
        private string _VitalSpO2 = "98";
        public string VitalSpO2
        {
            get { return _VitalSpO2; }
            set
            {
                _VitalSpO2 = value;
                NotifyPropertyChanged("VitalSpO2");
            }
        }
        private string _VitalSys = "98";
        public string VitalSys
        {
            get { return _VitalSys; }
            set
            {
                _VitalSys = value;
                NotifyPropertyChanged("VitalSys");
                NotifyPropertyChanged("VitalBPSeparator");
            }
        }
        /// <summary>
        /// Returns the slash only when both parts are non-empty. For example, systolic "120" with
        /// diastolic "" gives "", so the display reads "120" rather than "120 / ". Both pressure
        /// setters notify it.
        /// </summary>
        public string VitalBPSeparator { get { return (VitalSys.Length == 0 || VitalDia.Length == 0) ? "" : " / "; } }
        private string _VitalDia = "95";
        public string VitalDia
        {
            get { return _VitalDia; }
            set
            {
                _VitalDia = value;
                NotifyPropertyChanged("VitalDia");
                NotifyPropertyChanged("VitalBPSeparator");
            }
        }
        private string _VitalTemp = "38";
        public string VitalTemp
        {
            get { return _VitalTemp; }
            set
            {
                _VitalTemp = value;
                NotifyPropertyChanged("VitalTemp");
            }
        }

        /// <summary>
        /// Placeholder rows shown until UpdateValues replaces the whole list. The list is swapped
        /// rather than edited, so bindings see a new reference and receive one notification.
        /// </summary>
        private List<TranslatedValidatedPatientInfo> _PatientInformationList = new List<TranslatedValidatedPatientInfo>()
        {
            new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Name", "DONT_TRANSLATE:John", null),
            new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Gender", "DONT_TRANSLATE:Male", null),
            new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Age", "DONT_TRANSLATE:23", "DONT_TRANSLATE:<years>"),
            new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Height", "DONT_TRANSLATE:157", "DONT_TRANSLATE:<cm>"),
            new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Weight", "DONT_TRANSLATE:73", "DONT_TRANSLATE:<kg>")
        };

        public List<TranslatedValidatedPatientInfo> PatientInformationList
        {
            get { return _PatientInformationList; }
            set
            {
                _PatientInformationList = value;
                NotifyPropertyChanged("PatientInformationList");
            }
        }

        protected BitmapImage _PatientImage;
        public BitmapImage PatientImage
        {
            get { return _PatientImage; }
            set
            {
                try
                {
                    _PatientImage = value;
                    // Visibility follows the image: a non-null image makes it Visible and null
                    // collapses it. UpdateValues may later collapse it again based on the
                    // patient's picture flags.
                    PatientImageVisibility = (value != null) ? Visibility.Visible : Visibility.Collapsed;
                    NotifyPropertyChanged("PatientImage");
                }
                catch
                {
                    // Reached if a change handler throws. The exception is swallowed and the image
                    // is hidden, though _PatientImage already holds the new value.
                    PatientImageVisibility = Visibility.Collapsed;
                }
            }
        }

        protected Visibility _PatientImageVisibility = Visibility.Collapsed;
        public Visibility PatientImageVisibility
        {
            get { return _PatientImageVisibility; }
            set
            {
                _PatientImageVisibility = value;
                NotifyPropertyChanged("PatientImageVisibility");
            }
        }

        private TranslatedValidatedString _LearnerBrief = new TranslatedValidatedString(true, "DONT_TRANSLATE:<LearnerBrief>");
        public TranslatedValidatedString LearnerBrief
        {
            get { return _LearnerBrief; }
            set
            {
                _LearnerBrief = value;
                NotifyPropertyChanged("LearnerBrief");
            }
        }

        /// <summary>
        /// One labelled patient detail row. A single isValid flag sets the validity of the name,
        /// value and unit and chooses Visible or Collapsed, so an invalid row stays in a list but
        /// takes no space.
        /// </summary>
        public class TranslatedValidatedPatientInfo
        {
            public TranslatedValidatedString Name { get; set; }
            public TranslatedValidatedString Value { get; set; }
            public TranslatedValidatedString Unit { get; set; }
            public Visibility Visibility { get; set; }
            public bool IsValid { get; set; }
            public TranslatedValidatedPatientInfo(bool isValid, string name, string value, string unit)
            {
                Name = new TranslatedValidatedString(isValid, name);
                Value = new TranslatedValidatedString(isValid, value);
                Unit = new TranslatedValidatedString(isValid, unit);
                IsValid = isValid;
                Visibility = isValid ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private TranslatedValidatedPatientInfo _age = new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Name", "DONT_TRANSLATE:23", "DONT_TRANSLATE:<years>");
        public TranslatedValidatedPatientInfo Age
        {
            get { return _age; }
            set
            {
                _age = value;
                NotifyPropertyChanged("Age");
            }
        }

        private TranslatedValidatedPatientInfo _Weight = new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Weight", "DONT_TRANSLATE:82", "DONT_TRANSLATE:<kg>");
        public TranslatedValidatedPatientInfo Weight
        {
            get { return _Weight; }
            set
            {
                _Weight = value;
                NotifyPropertyChanged("Weight");
            }
        }

        private TranslatedValidatedPatientInfo _Height = new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Height", "DONT_TRANSLATE:182", "DONT_TRANSLATE:<cm>");
        public TranslatedValidatedPatientInfo Height
        {
            get { return _Height; }
            set
            {
                _Height = value;
                NotifyPropertyChanged("Height");
            }
        }

        private TranslatedValidatedPatientInfo _Sex = new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Gender", "DONT_TRANSLATE:<male>", null);
        public TranslatedValidatedPatientInfo Sex
        {
            get { return _Sex; }
            set
            {
                _Sex = value;
                NotifyPropertyChanged("Sex");
            }
        }

        private TranslatedValidatedPatientInfo _Name = new TranslatedValidatedPatientInfo(true, "DONT_TRANSLATE:Name", "DONT_TRANSLATE:<name>", null);
        public TranslatedValidatedPatientInfo Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Rebuilds the derived display values from the current scenario and patient. Both of their
        /// setters call it, so when both are bound it runs twice and the later run reflects both
        /// values.
        /// </summary>
        protected void UpdateValues()
        {
            // With no scenario nothing is refreshed, not even the patient rows, so earlier values
            // remain.
            if (ScenarioInfo == null)
                return;

            // A scenario without a short description keeps the previous one.
            if (ScenarioInfo.ShortDescription != null)
            {
                ShortDescription = new TranslatedValidatedString(true, ScenarioInfo.ShortDescription.PrimitiveValue);
            }

            // These locals shadow the properties of the same names, which is why the assignments
            // below use this. Starting them empty means a vital missing from the scenario clears
            // its placeholder instead of keeping it.
            string VitalRhythm = "";
            string VitalHR = "";
            string VitalRR = "";
            string VitalSys = "";
            string VitalDia = "";
            string VitalSpO2 = "";
            string VitalTemp = "";
            if (ScenarioInfo.VitalSigns != null)
            {
                // Each response is matched by its full Id. Ids not listed are ignored, and if an
                // Id appears twice the later value wins.
                foreach (SingleValueResponseType s in ScenarioInfo.VitalSigns.SingleValueResponseCol)
                {
                    switch (s.Id)
                    {
                        case "Zalrevel.Response.Ecg.BasicRhythm": VitalRhythm = s.NewValue; break;
                        case "Zalrevel.Response.Ecg.HeartRate_bpm": VitalHR = s.NewValue; break;
                        case "Zalrevel.Response.Respiration.RR_BreathsPerMinute": VitalRR = s.NewValue; break;
                        case "Zalrevel.Response.BloodPressure.Systolic_mmHg": VitalSys = s.NewValue; break;
                        case "Zalrevel.Response.BloodPressure.Diastolic_mmHg": VitalDia = s.NewValue; break;
                        case "Zalrevel.Response.SpO2.Value_Percent": VitalSpO2 = s.NewValue; break;
                        case "Zalrevel.Response.Temp.TBlood_Celcius": VitalTemp = s.NewValue; break;
                    }
                }
            }

            // The locals start non-null, so these checks skip a property only when the matching
            // response carries a null NewValue.
            if (VitalRhythm != null)
            {
                // The local is passed by ref so the call can replace the raw rhythm value before
                // it is stored.
                SessionResources.Get().TranslateResponseValue("Zalrevel.Response.Ecg.BasicRhythm", VitalRhythm, true, ref VitalRhythm);
                this.VitalRhythm = VitalRhythm;
            }
            if (VitalHR != null)
            {
                this.VitalHR = VitalHR;
            }
            if (VitalRR != null)
            {
                this.VitalRR = VitalRR;
            }
            if (VitalSys != null)
            {
                this.VitalSys = VitalSys;
            }
            if (VitalDia != null)
            {
                this.VitalDia = VitalDia;
            }
            if (VitalSpO2 != null)
            {
                this.VitalSpO2 = VitalSpO2;
            }
            // Temperature takes its own path: a missing or empty value shows as empty, and
            // anything else is converted and labelled.
            if (VitalTemp != null && VitalTemp != "")
            {
                try
                {
                    // Parsed with the invariant culture, so "37.5" reads as 37.5 in any locale.
                    // The converted number is printed with ToString in the current culture,
                    // followed by a space and the unit name with its first character removed.
                    double d = Double.Parse(VitalTemp, CultureInfo.InvariantCulture);
                    double t = ProfileManager.get().ConvertTemperature(d);
                    this.VitalTemp = t.ToString() + " " + ProfileManager.get().GetTemperatureUnitName().Substring(1);
                }
                catch (FormatException f)
                {
                    // A value that does not parse as a number displays as "-"; other exception
                    // types are not caught here.
                    this.VitalTemp = "-";
                }
            }
            else
                this.VitalTemp = "";


            if (_ScenarioPatient != null)
            {
                if (ScenarioPatient.LearnerBrief != null)
                {
                    LearnerBrief = new TranslatedValidatedString(true, ScenarioPatient.LearnerBrief.PrimitiveValue);
                }
                // Each row is valid and visible only when both the patient's IsValidShow flag and
                // its Show flag are true. Otherwise the row is still built from the patient's
                // values but collapsed.
                Age = ScenarioPatient.IsValidShowAgeInLearnerBrief && ScenarioPatient.ShowAgeInLearnerBrief ?
                    new TranslatedValidatedPatientInfo(true, "PATIENTINFO_AGE", ScenarioPatient.Age.ToString(), ScenarioPatient.AgeUnit.ToString()) :
                    new TranslatedValidatedPatientInfo(false, "PATIENTINFO_AGE", ScenarioPatient.Age.ToString(), ScenarioPatient.AgeUnit.ToString());
                Weight = ScenarioPatient.IsValidShowWeightInLearnerBrief && ScenarioPatient.ShowWeightInLearnerBrief ?
                    new TranslatedValidatedPatientInfo(true, "PATIENTINFO_WEIGHT", ScenarioPatient.Weight.ToString(), ScenarioPatient.WeightUnit.ToString()) :
                    new TranslatedValidatedPatientInfo(false, "PATIENTINFO_WEIGHT", ScenarioPatient.Weight.ToString(), ScenarioPatient.WeightUnit.ToString());
                Height = ScenarioPatient.IsValidShowHeightInLearnerBrief && ScenarioPatient.ShowHeightInLearnerBrief ?
                    new TranslatedValidatedPatientInfo(true, "PATIENTINFO_HEIGHT", ScenarioPatient.Height.ToString(), ScenarioPatient.HeightUnit.ToString()) :
                    new TranslatedValidatedPatientInfo(false, "PATIENTINFO_HEIGHT", ScenarioPatient.Height.ToString(), ScenarioPatient.HeightUnit.ToString());
                Sex = ScenarioPatient.IsValidShowSexInLearnerBrief && ScenarioPatient.ShowSexInLearnerBrief ?
                    new TranslatedValidatedPatientInfo(true, "PATIENTINFO_SEX", ScenarioPatient.Sex.ToString(), null) :
                    new TranslatedValidatedPatientInfo(false, "PATIENTINFO_SEX", ScenarioPatient.Sex.ToString(), null);
                Name = ScenarioPatient.IsValidShowNameInLearnerBrief && ScenarioPatient.ShowNameInLearnerBrief ?
                    new TranslatedValidatedPatientInfo(true, "PATIENTINFO_NAME", ScenarioPatient.Name, null) :
                    new TranslatedValidatedPatientInfo(false, "PATIENTINFO_NAME", ScenarioPatient.Name, null);

                // The order is fixed as Name, Sex, Age, Height, Weight. Up to two birth-related
                // rows may follow, for at most seven rows.
                var list = new List<TranslatedValidatedPatientInfo>(5) { Name, Sex, Age, Height, Weight };
                // Looks for a fetal presentation response other than None in the scenario's
                // configurations. If Configurations is null the lookup yields null and the
                // birthing-position branch runs instead.
                SingleValueResponseType scenarioInfo = _scenarioInfo?.Configurations?.SingleValueResponseCol.FirstOrDefault(x => x.Id == Enumerations.AllResponsesEnumToString(Enumerations.AllResponsesEnum.FetalPresentation) && x.NewValue != Enumerations.FetalPresentationEnumToString(Enumerations.FetalPresentationEnum.None));
                if (scenarioInfo != null)
                {
                    // The value is a key built from the raw response value; for example, "X"
                    // becomes "FetalPresentationEnum_X".
                    list.Add(new TranslatedValidatedPatientInfo(true, "PATIENTINFO_FETALPRESENTATION", "FetalPresentationEnum_" + scenarioInfo.NewValue, null));

                    var p = _scenarioInfo?.Configurations?.SingleValueResponseCol.FirstOrDefault(x => x.Id == Enumerations.AllResponsesEnumToString(Enumerations.AllResponsesEnum.FetalPosition) && x.NewValue != Enumerations.FetalPositionEnumToString(Enumerations.FetalPositionEnum.None));
                    // Fetal position is added only alongside a presentation, and only when it is
                    // neither None nor Normal.
                    if (p != null && p.NewValue != Enumerations.FetalPositionEnumToString(Enumerations.FetalPositionEnum.Normal))
                        list.Add(new TranslatedValidatedPatientInfo(true, "PATIENTINFO_FETALPOSITION", "FetalPositionEnum_" + p.NewValue, null));
                }
                else
                {
                    // Birthing position is considered only when no fetal presentation row was
                    // added.
                    SingleValueResponseType scenarioInfoBirthingPosition = _scenarioInfo?.Configurations?.SingleValueResponseCol.FirstOrDefault(x => x.Id == Enumerations.AllResponsesEnumToString(Enumerations.AllResponsesEnum.BirthingPosition) && x.NewValue != Enumerations.BirthingPositionEnumToString(Enumerations.BirthingPositionEnum.None));
                    if (scenarioInfoBirthingPosition != null)
                        list.Add(new TranslatedValidatedPatientInfo(true, "PATIENTINFO_BIRTHINGPOSITION", "BirthingPositionEnum_" + scenarioInfoBirthingPosition.NewValue, null));
                }

                PatientInformationList = list;

                // This can collapse an image that is currently shown but can never reveal a
                // collapsed one. The PatientImage setter makes any non-null image Visible, so
                // setting the image after the patient shows it regardless of
                // ShowPictureInLearnerBrief.
                if (ScenarioPatient.IsValidShowPictureInLearnerBrief && PatientImageVisibility != Visibility.Collapsed)
                {
                    PatientImageVisibility = ScenarioPatient.ShowPictureInLearnerBrief ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else
            {
                // Without a patient, every row property and the brief are reset to invalid,
                // collapsed, empty values. The short description and vitals set above are kept.
                PatientInformationList = new List<TranslatedValidatedPatientInfo>();
                Age = new TranslatedValidatedPatientInfo(false, "", "", "");
                Weight = new TranslatedValidatedPatientInfo(false, "", "", "");
                Height = new TranslatedValidatedPatientInfo(false, "", "", "");
                Sex = new TranslatedValidatedPatientInfo(false, "", "", "");
                Name = new TranslatedValidatedPatientInfo(false, "", "", "");
                LearnerBrief = new TranslatedValidatedString(false, "");
            }
        }

        /// <summary>
        /// Occurs when property value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="info">The info.</param>
        protected void NotifyPropertyChanged(string info)
        {
            // With no subscribers the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
