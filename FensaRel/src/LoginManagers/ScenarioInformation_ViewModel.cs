/*
 * View model behind a scenario-selection UI that loads a scenario or theme file and exposes its
 * patient, picture, info, compatibility, expiry, language and warning state as bindable
 * properties. SetScenarioInformationFromFile is the entry point: it stores the owner window, owner
 * form and response callback, rejects locked or missing entries early, then parses the patient,
 * scenario file and scenario info XML and derives every status property from them.
 * OnEditInSimdesigner later uses the stored path, owners and callback to launch SimDesigner and
 * relay its reply. Every setter raises PropertyChanged through NotifyPropertyChanged so WPF
 * bindings refresh.
 */
using IWshRuntimeLibrary;

using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using System.ComponentModel;

using Zalrevel.ScenarioFile;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

using ElteNoPublic.Tools;
using Log = ElteNoPublic.Tools.Log;
using FensaRel.Framework;
using FensaRel.ManikinUtils;

using ObsaVex;
using SapsCommonResources;

using UnifiedTools;
using UnifiedTools_CS;

using Lleap.Ui.Base.Tools;

using LLEAP.ScenarioCloud;
using LLEAP.ScenarioCloud.API_Dataformat;

namespace FensaRel.LoginManagers {
    /// <summary>
    /// A "ScenarioInformation_ViewModel" class to sit between any UI and SimDesignerLib for scenario selection
    /// </summary>
    public class ScenarioInformation_ViewModel : INotifyPropertyChanged {
        /// <summary>
        /// WSH shell object, used here only to open .lnk shortcut files and read their target path.
        /// </summary>
        IWshShell wsh = new IWshRuntimeLibrary.WshShell();

        /// <summary>
        /// The Resources
        /// </summary>
        public SapsCommonResources.SessionResources Resources = SapsCommonResources.SessionResources.Get();

        #region Constructor
        /// <summary>
        /// initializes a new instance
        /// </summary>
        public ScenarioInformation_ViewModel() {
            // Points AllInformation at this instance, so a view can bind to the whole model
            // through one property.
            AllInformation = this;
        }
        #endregion

        #region Scenario letiables

        /// <summary>
        /// The scenario path used to locate scenario files
        /// </summary>
        private string scenarioPath;

        /// <summary>
        /// Edit scenario in SimDesigner command
        /// </summary>
        public ICommand EditInSimDesignerCommand {
            get {
                // Each read raises a change for CanEditInSimDesigner and returns a new
                // RelayCommand. It can execute only when a path is set and Scenario Cloud knows no
                // scenario at that path.
                NotifyPropertyChanged("CanEditInSimDesigner");
                return new RelayCommand(OnEditInSimdesigner,
                    o => ScenarioPath != null && ScenarioCloudManager.Get().FindScenarioByPath(ScenarioPath) == null);
            }
        }

        public bool CanEditInSimDesigner
        {
            // True when Scenario Cloud has no scenario at the current path; it uses the same cloud
            // lookup as the command's can-execute test.
            get
            {
                // When the scenario is a Scenario Cloud scenario, checking if we can edit in SimDesigner does not really make sense,
                // so we return te beginning value, which is used for scenarios:
                return ScenarioCloudManager.Get().FindScenarioByPath(ScenarioPath) == null;
            }
        }

        /// <summary>
        /// Edit scenario in SimDesigner text
        /// </summary>
        public string EditInSimDesignerText {
            // Depends on IsTheme, so the IsTheme setter also raises a change for this property.
            get {
                if (IsTheme) {
                    return Properties.Resources.EditThemeInSimDesignerText;
                } else {
                  return Properties.Resources.EditScenarioInSimDesignerText;
                }
            }
        }

        /// <summary>
        /// the simdesigner process if we start it
        /// </summary>
        private Process simdesignerProcess;

        /// <summary>
        /// The window used as owner for either ownerWnd or ownerForm
        /// </summary>
        private Window ownerWnd;

        /// <summary>
        /// The form used as owner for the blocking window (if present). Will be set by SEP, since SEP is a WinForms app, we can not set a WPF Window as parent
        /// </summary>
        private Form ownerForm;

        /// <summary>
        /// Set by SetScenarioInformationFromFile and called with the text of SimDesigner's response
        /// file once the launched process exits.
        /// </summary>
        private Action<string> scenarioSelectionCallback;
        /// <summary>
        /// Called when language is changed
        /// </summary>
        public ICommand LanguageSelectionChanged {
            get {
                return new RelayCommand(OnLanguageSelectionChanged);
            }
        }
        /// <summary>
        /// The patientimage
        /// </summary>
        BitmapImage _PatientImage = null;

        /// <summary>
        /// The patient image
        /// </summary>
        public BitmapImage PatientImage {
            // Like the other setters here, it returns early on an equal value, so assigning the
            // same reference raises no notification.
            get { return _PatientImage; }
            set {
                if (_PatientImage == value)
                    return;
                _PatientImage = value;
                NotifyPropertyChanged("PatientImage");
            }
        }


        /// <summary>
        /// Starts as an empty patient, so bindings have an object before any file is loaded;
        /// loading may replace it with null.
        /// </summary>
        ScenarioPatient _patient = new ScenarioPatient();

        /// <summary>
        /// The Patient in Scenario
        /// </summary>
        public ScenarioPatient Patient {
            get { return _patient; }
            set {
                if (_patient == value)
                    return;
                _patient = value;
                NotifyPropertyChanged("Patient");
            }
        }

        /// <summary>
        /// All scenario information
        /// </summary>
        ScenarioInfo _scenarioInfo = new ScenarioInfo();

        /// <summary>
        /// the scenario info
        /// </summary>
        public ScenarioInfo ScenarioInfo {
            get { return _scenarioInfo; }
            set {
                if (_scenarioInfo == value)
                    return;
                _scenarioInfo = value;
                NotifyPropertyChanged("ScenarioInfo");
            }
        }

        /// <summary>
        /// The scenario the manikins will execute
        /// </summary>
        ScenarioFile _scenarioFile = new ScenarioFile();

        /// <summary>
        /// the scenariofile
        /// </summary>
        public ScenarioFile ScenarioFile {
            get { return _scenarioFile; }
            set {
                if (_scenarioFile == value)
                    return;
                _scenarioFile = value;
                NotifyPropertyChanged("ScenarioFile");
            }
        }

        /// <summary>
        /// Left at the enum default, which is Visible, until a scenario with info is loaded.
        /// </summary>
        Visibility languageVisibility;

        /// <summary>
        /// the visibility of the list of available languages (which is hidden if there are no alternatives)
        /// </summary>
        public Visibility LanguageVisibility {
            get {
                return languageVisibility;
            }
            set {
                if (languageVisibility == value) {
                    return;
                }
                languageVisibility = value;
                NotifyPropertyChanged("LanguageVisibility");
            }
        }

        /// <summary>
        /// Placeholder shown until SetScenarioInformationFromFile assigns the real name.
        /// </summary>
        string scenarioName = "<ScenarioName>";
        /// <summary>
        /// The scenario name
        /// </summary>
        public string ScenarioName {
            get {
                return scenarioName;
            }
            set {
                if (scenarioName == value) {
                    return;
                }
                scenarioName = value;
                NotifyPropertyChanged("ScenarioName");
            }
        }

        object allInformation;
        /// <summary>
        /// The object holding all information (this view model)
        /// </summary>
        public object AllInformation {
            get {
                return allInformation;
            }
            set {
                if (allInformation == value) {
                    return;
                }
                allInformation = value;
                NotifyPropertyChanged("AllInformation");
            }
        }

        /// <summary>
        /// Is it a legacy or otherwise unusable scenario
        /// </summary>
        public bool IsLegacyScenario {
            get {
                return isLegacyScenario;
            }
            set {
                if (isLegacyScenario == value) {
                    return;
                }
                isLegacyScenario = value;
                NotifyPropertyChanged("IsLegacyScenario");
            }
        }

      private bool isTheme = false;
      /// <summary>
      /// Is the current file a SimDesigner theme?
      /// </summary>
      public bool IsTheme
      {
        // Unlike the other properties, the setter has no equality check, so every assignment
        // raises both IsTheme and EditInSimDesignerText.
        get => isTheme;
        set
        {
          isTheme = value;
          NotifyPropertyChanged("IsTheme");
          NotifyPropertyChanged("EditInSimDesignerText");
        }
      }

      /// <summary>
      /// Filled only for .thm files from the extracted comment, and reset to empty for all other
      /// files that pass the lock checks.
      /// </summary>
      protected string legacyComment = "";
        /// <summary>
        /// Legacy Scenario Comment
        /// </summary>
        public string LegacyComment {
            get {
                return legacyComment;
            }
            set {
                if (legacyComment == value) {
                    return;
                }
                legacyComment = value;
                NotifyPropertyChanged("LegacyComment");
            }
        }

        /// <summary>
        /// the Legacy Scenario Warning message
        /// </summary>
        public TranslatedValidatedString LegacyWarning {
            get {
                return legacyWarning;
            }
            set {
                if (legacyWarning == value) {
                    return;
                }
                legacyWarning = value;
                NotifyPropertyChanged("LegacyWarning");
            }
        }
        #endregion
        #region Management
        /// <summary>
        /// the scenario path used to locate scenario files
        /// </summary>
        public string ScenarioPath {
            // No change notification here; SetScenarioInformationFromFile writes the field and
            // raises EditInSimDesignerCommand itself so the command's can-execute test sees the
            // new path.
            set { scenarioPath = value; }
            get { return scenarioPath; }
        }

        /// <summary>
        /// Open SimDesigner
        /// </summary>
        /// <param name="openDialog">the dialog SimDesigner should start with, if any</param>
        protected void OnEditInSimdesigner(object openDialog)
        {
          // Any failure inside this block, including the missing-installation case, ends in the
          // outer catch, which logs and shows an error box.
          try
          {
            // While an earlier SimDesigner launch is still running, a second call does nothing.
            if (simdesignerProcess != null)  // if we already started SimDesigner process, then check if its not running anymore cancel the blocking wait window and restart scenario selection
            {
              try
              {
                // GetProcessById throws ArgumentException when no process has that id. The exited
                // process is then forgotten and a new launch follows.
                Process.GetProcessById(simdesignerProcess.Id); // exception if it is not running any more
                return;
              } catch (ArgumentException)
              {
                simdesignerProcess = null;
              }
            }

            // SimDesigner is looked up through the installation registry; when it is absent or not
            // installed, the else branch throws into the outer catch.
            InstallationProductInfo Installationinfo = InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.Simdesigner);
            if (Installationinfo != null && Installationinfo.Installed)
            {
              string exe = Path.Combine(Installationinfo.InstallPath, "SimDesigner", "SimDesigner.exe" );
              // Quotes wrap the whole file= pair, so a path with spaces stays one argument. With
              // path C:\a b.scx and dialog X the result is "file=C:\a b.scx" guimode=Tweak
              // startdialog=X. It uses the field, the path as given, never a temp copy.
              string args = "\"file=" + scenarioPath + "\" guimode=Tweak ";
              if (openDialog != null)
              {
                args += "startdialog=" + openDialog;
              }
              BlockingOverlayWindow blockingWaitWindow = new BlockingOverlayWindow();
              simdesignerProcess = Process.Start(exe, args);
              // The id is copied so the callback can still query the process and build the
              // response file name after the field is cleared.
              int processID = simdesignerProcess.Id;
              // The overlay is owned by whichever owner window or form was stored. The callback
              // returns true when the overlay may close and false to keep waiting.
              blockingWaitWindow.ShowBlocking(ownerWnd, ownerForm, Properties.Resources.BlockingWindow_OpeningSimDesigner, () =>   // show window and set a callback which can check when SimDesigner is launched (it may hang for a long time even if process has started)
              {
                // Reached when the process has exited or the field was cleared; only then is a
                // response file read.
                if (simdesignerProcess == null || simdesignerProcess.HasExited) // check if the process has started (or stopped)
                {
                  try // we now handle the response from launching SimDesigner
                  {
                    // The response file name carries the process id: for id 4120 it is
                    // SimDesignerTweak-4120.txt in the user's temp folder.
                    string savedResponseFile = Path.Combine(Path.GetTempPath(), "SimDesignerTweak-" + processID + ".txt");
                    simdesignerProcess = null;
                    // The callback runs only if one was supplied and SimDesigner wrote a file. The
                    // file is deleted before the callback, so the same reply is never delivered
                    // twice.
                    if (scenarioSelectionCallback != null && System.IO.File.Exists(savedResponseFile)) // mimic the behaviour of the SimDesigner COM interface
                    {
                      string response = System.IO.File.ReadAllText(savedResponseFile);
                      System.IO.File.Delete(savedResponseFile);
                      scenarioSelectionCallback(response);
                    }
                  }
                  catch (Exception x1)
                  {
                        Log.Error(x1, "Error handling SimDesigner response");
                  }
                  // Returns true even when handling the response failed, so the overlay always
                  // closes once the process is gone.
                  return true;
                }
                else  // check if the process have started a dialog
                {
                  try
                  {
                    // A titled main window means SimDesigner's UI is up, so the overlay text
                    // switches to the waiting message. Lookup errors, such as the process exiting
                    // between checks, are logged and waiting continues.
                    if (!string.IsNullOrEmpty(Process.GetProcessById(processID).MainWindowTitle))  // if there is a main window with a title, then display some extra text
                    {
                      blockingWaitWindow.SetText(Properties.Resources.BlockingWindow_WaitingForSimDesigner);
                    }
                  }
                  catch (Exception x1)
                  {
                    Log.Error(x1, "Error checking for main window title");
                  }
                }
                return false;
              });     // When window is no longer needed because the process have been launched we close the progress window. (the scenarioSelectionCallback will be called after that)
            } else
            {
              // Thrown only to reach the outer catch, which reports the failed open to the user.
              throw new System.IO.FileNotFoundException();
            }
          }
          catch (Exception x)
          {
              Log.Error(x, "Error opening SimDesigner");
              System.Windows.MessageBox.Show(Properties.Resources.Error_SimDesignerOpenFailed, Properties.Resources.Error_SimDesignerOpenFailedTitle, System.Windows.MessageBoxButton.OK);
          }
        }

        /// <summary>
        /// Reset UI to the selected language
        /// </summary>
        /// <param name="lang">The selected language</param>
        protected void OnLanguageSelectionChanged(object lang) {
            // The argument must be a KeyValuePair<string, string> whose Key is a culture name such
            // as "sv"; null is ignored.
            if (lang == null) {
                return;
            }
            KeyValuePair<string, string> lan = (KeyValuePair<string, string>)lang;

            // Both the session resources and the folder manager are switched to the same culture
            // key.
            SapsCommonResources.SessionResources.Get().SetSessionLanguage(new System.Globalization.CultureInfo(lan.Key));
            FolderManager.Get().SetSessionLanguage(lan.Key);

            // crappy not nice way to force a clean ui, but this should not happen so often, so it is OK:
            ScenarioInfo tempInfo = ScenarioInfo;
            Zalrevel.ScenarioFileLib.ScenarioPatient tempPatient = Patient;
            // The setters skip equal values, so reassigning the same object would not notify.
            // Going through null first raises two changes per property, forcing bindings to
            // re-read with the new language.
            ScenarioInfo = null;
            ScenarioInfo = tempInfo;
            Patient = null;
            Patient = tempPatient;
        }

        /// <summary>
        /// Matches enum member names case-insensitively, so any casing of a member's name returns
        /// that member and no match gives UNKNOWN. A null name throws from ToLowerInvariant.
        /// </summary>
        public static ManikinNameEnum GetManikinTypeFromName(string manikinName)
        {
            foreach (ManikinNameEnum mne in Enum.GetValues(typeof(ManikinNameEnum)))
            {
                if (mne.ToString().ToLowerInvariant() == manikinName.ToLowerInvariant())
                {
                    return mne;
                }
            }
            return ManikinNameEnum.UNKNOWN;
        }

        /// <summary>
        /// Load scenario information from file and updates the UI accordingly
        /// </summary>
        /// <param name="name">The name of the scenario</param>
        /// <param name="path">The full path to the file</param>
        /// <param name="connectedManikinType">The connected manikin type</param>
        /// <param name="executerVersion">The executer version</param>
        /// <param name="aOwnerWnd">the window that acts as parent for dialogs and child windows</param>
        /// <param name="aOwnerForm">the form that acts as parent for dialogs and child windows</param>
        /// <param name="lockedState">The lock State</param>
        /// <param name="aScenarioSelectionCallback">called when simdesigner reponds to open the dialog</param>
        /// <returns>Is Correct and Scenario can be selected.</returns>
        public bool SetScenarioInformationFromFile(string name, string path, string connectedManikinType, int executerVersion, DirectoryEntryLockEnum lockedState, Window aOwnerWnd, Form aOwnerForm, Action<string> aScenarioSelectionCallback) {
            // These three values are kept for a later OnEditInSimdesigner call, which uses them as
            // dialog owners and response handler.
            this.scenarioSelectionCallback = aScenarioSelectionCallback;
            this.ownerWnd = aOwnerWnd;
            this.ownerForm = aOwnerForm;

            // One context shared by the three FromXml calls below; unknown attributes and elements
            // are skipped instead of failing the parse.
            LiquidTechnologies.Runtime.SerializationContext serializationContext = new LiquidTechnologies.Runtime.SerializationContext();
            serializationContext.IgnoreUnknownAttributes = true;
            serializationContext.IgnoreUnknownElements = true;

            // The path goes into the field directly; a local with the same name, declared below,
            // may later point at a temp copy or shortcut target while this field keeps the path as
            // given.
            this.scenarioPath = path;
            this.ScenarioName = name;
            NotifyPropertyChanged("EditInSimDesignerCommand");
            
            // first check if its a legacy scenario (for unsubsribed users):
            if (lockedState == DirectoryEntryLockEnum.TooOldScenario) {
                IsLegacyScenario = true;
                LegacyWarning = new TranslatedValidatedString(true, Properties.Resources.DirectoryEntryLockEnum_NoSubscription);
                return false;
            }

            // A null, empty or nonexistent path is reported the same way as a scenario that was
            // not downloaded.
            if (String.IsNullOrEmpty(path) || !WindowsLongFilenames.Exists(path) || lockedState == DirectoryEntryLockEnum.NotDownloaded) {
                IsLegacyScenario = true;
                LegacyWarning = new TranslatedValidatedString(true, Properties.Resources.DirectoryEntryLockEnum_ScenarioNotDownloaded);
                return false;
            }

            if (lockedState == DirectoryEntryLockEnum.NoScenarioFile) {
                IsLegacyScenario = true;
                LegacyWarning = new TranslatedValidatedString(true, Properties.Resources.DirectoryEntryLockEnum_NoScenarioFileFound);
                return false;
            }

            // This branch sets only the warning and leaves IsLegacyScenario as it was.
            if (lockedState == DirectoryEntryLockEnum.NotForThen) {
                LegacyWarning = new TranslatedValidatedString(true, Properties.Resources.DirectoryEntryLockEnum_OnlyFor3G);
                return false;
            }

            // Past the lock checks, the legacy flags and texts are cleared before the file is
            // parsed.
            IsLegacyScenario = false;
            LegacyWarning = new TranslatedValidatedString(false, "");
            LegacyComment = "";

            // Stays true unless the scenario has expired or needs a newer executer; those two
            // cases make the method return false below.
            bool returnValue = true;
            bool doRemoveTemp = false;
            string extension = Path.GetExtension(path).ToLowerInvariant();
            string patientContent;
            string scenarioFileContent;
            string scenarioInfoContent;
            string scenarioPath = path;
            // Paths over 250 characters, or file names over 150, are copied to a temp file with
            // the original extension appended, so the readers below get a short path of the same
            // type. doRemoveTemp marks the copy for deletion at the end.
            if (scenarioPath.Length > 250 || Path.GetFileName(scenarioPath).Length > 150) {    // The file is too long to be accessed directly so we create a workaround
                string tempFileName = Path.GetTempFileName() + extension;
                WindowsLongFilenames.Copy(scenarioPath, tempFileName);
                scenarioPath = tempFileName;
                doRemoveTemp = true;
            }

            // For a shortcut, the link is read from the path as given, any temp copy is deleted at
            // once, and both the extension and the working path switch to the shortcut's target,
            // so the checks below apply to the target.
            if (extension == ".lnk") {   // the scenario is a shortcut (maybe before scenario added to database, or if a scenario is created using an old version of simdesigner
                IWshShortcut shortCut = (IWshShortcut)wsh.CreateShortcut(path);

                if (doRemoveTemp) {
                    System.IO.File.Delete(scenarioPath);
                    doRemoveTemp = false;
                }
                extension = Path.GetExtension(shortCut.TargetPath).ToLowerInvariant();
                scenarioPath = shortCut.TargetPath;
            }

            // A .thm file is flagged legacy with a convert warning but still returns true, so it
            // stays selectable. No patient, info or compatibility data is loaded for it.
            if (extension == ".thm") { // the scenario is a legacy .thm theme
                IsLegacyScenario = true;
                LegacyWarning = new TranslatedValidatedString(true, string.Format(UnifiedTranslation.Translator.Translate("ThemeIsInOldFormatOkToConvertWarning")));
              try
              {
                // Failure to read the comment is not an error; the comment just stays empty.
                string comment = ScenarioExtractor.getComment(scenarioPath); // new theme (and scenario) files does not use extract :-)
                LegacyComment = Translator.gettextTranslate(comment, false);
              }
              catch (Exception )
              {
                LegacyComment = "";
              }
              return true;
            }
            
            // Only .thx counts as a theme; this drives IsTheme and the theme wording of the edit
            // text and compatibility header.
            IsTheme = extension.Equals(".thx", StringComparison.OrdinalIgnoreCase);

            // The patient XML is pulled out of the scenario. No content or a parse failure leaves
            // Patient null, which also suppresses the picture below.
            patientContent = SapsCommonResources.SessionResources.GetPatientFileAsString(scenarioPath); //patient in scenario
            try {
              if (patientContent != null)
              {
                Patient = (ScenarioPatient)Zalrevel.ScenarioFile.ClassFactory.FromXml(patientContent,serializationContext);
              } else
              {
                Patient = null;
              }
            }
            catch (Exception x) {
                Log.Error(x, "Parsing patientInformation");
                Patient = null;
            }

            try { // Try to get the patient image
            // The picture file named by the patient is read from the scenario. Its bytes are
            // decoded into a BitmapImage through a MemoryStream, and any failure or missing data
            // leaves PatientImage null.
            if (Patient != null) //valid scenario
            {
              string imagePath = Patient.PictureFile;
              byte[] imgData = SapsCommonResources.SessionResources.GetScenarioImage(scenarioPath, imagePath);
              if (imgData != null)
              {
                    MemoryStream ms = new MemoryStream(imgData);
                    BitmapImage imageObject = new BitmapImage();
                    imageObject.BeginInit();
                    imageObject.StreamSource = ms;
                    imageObject.EndInit();
                    this.PatientImage = imageObject;
                } else {
                    this.PatientImage = null;
                }
            }
            else
            {
                this.PatientImage = null;
            }
          }
            catch (Exception x) { // Default image
            Log.Error(x, "Error getting patient image");
            this.PatientImage = null;
            }

            // try to extract the scenario file to get the scenario info:
            scenarioFileContent = SapsCommonResources.SessionResources.GetScenarioFileAsString(scenarioPath); //scenarioFile in scenario
            try {
              if (scenarioFileContent != null)
              {
                ScenarioFile = (ScenarioFile)Zalrevel.ScenarioFile.ClassFactory.FromXml(scenarioFileContent, serializationContext);
              }
              else
              {
                ScenarioFile = null;
              }
            }
            catch (Exception x) {
              Log.Error(x,"Parsing scenarioFile");
              ScenarioFile = null;
            }


            //scenarioInfo in scenario
            scenarioInfoContent = SapsCommonResources.SessionResources.GetScenarioInfo(scenarioPath);
            try {
              if (scenarioInfoContent != null)
              {
                ScenarioInfo = (ScenarioInfo)Zalrevel.ScenarioFile.ClassFactory.FromXml(scenarioInfoContent, serializationContext);
              }
              else
              {
                ScenarioInfo = null;
              }
            }
            catch (Exception x) {
              ScenarioInfo = null;
              Log.Error(x, "Parsing scenarioInfo");
            }

            // The manikin compatibility check needs both the scenario file and its info; both
            // messages are cleared first, so they stay empty when nothing is incompatible.
            if (ScenarioFile != null && ScenarioInfo != null) {
                ManikinManager manikinManager = new ManikinManager(ScenarioFile);
                CompatibilityWarning = new TranslatedValidatedString(false, "");
                CompatibilityInformation = new TranslatedValidatedString(false, "");

                // the check if the scenario is for the connected manikin type (which it is) or for one of the allowed manikins:
                bool designedForCurrentManikin = false;
                // The connected type is normalized through the enum before comparing, so a casing
                // difference still matches; an unrecognized name compares as "UNKNOWN".
                if (ScenarioInfo.TargetedManikin == GetManikinTypeFromName(connectedManikinType).ToString())
                {
                    designedForCurrentManikin = true;
                }
              // Collects translated display names, looked up as "ManikinNameEnum_" plus the name,
              // for the target and every allowed manikin the manager supports. They are joined
              // with ", " into the header text.
              List<string> supportedManikinTypes = new List<string>();
              if (ManikinManager.IsSupportedManikin(ScenarioInfo.TargetedManikin))
              {
                supportedManikinTypes.Add(Translator.gettextTranslate("ManikinNameEnum_" + ScenarioInfo.TargetedManikin, false));
              }

              if (ScenarioInfo.AllowedManikins != null)
              {
                    foreach (string allowedManikinName in ScenarioInfo.AllowedManikins.NameCol)
                    {
                        string manikinType = allowedManikinName;
                        if (manikinType == GetManikinTypeFromName(connectedManikinType).ToString())
                        {
                            designedForCurrentManikin = true;
                        }
                      if (ManikinManager.IsSupportedManikin(allowedManikinName))
                      {
                        supportedManikinTypes.Add(Translator.gettextTranslate("ManikinNameEnum_" + allowedManikinName,false));
                      }
                    }
                }
               string supportedManikins = string.Join(", ",supportedManikinTypes); 
                // The manager built from the scenario file lists the features the connected
                // manikin cannot run; an empty list shows no compatibility text.
                List<string> incompatibleFeatures = manikinManager.CheckCurrentCompatibility(GetManikinTypeFromName(connectedManikinType));
                if (incompatibleFeatures.Count() > 0) {
                        // If the scenario was designed for this manikin, the issues appear as
                        // information under a scenario or theme header. Otherwise they become a
                        // warning. Features A and B give "A" and "B" on separate lines.
                        if (designedForCurrentManikin)
                        {
                            if (IsTheme)
                            {
                                CompatibilityInformationHeader = string.Format(Properties.Resources.ThemeIsDesignerForManikinsFormat, supportedManikins);
                            } else
                            {
                                CompatibilityInformationHeader = string.Format(Properties.Resources.ScenarioIsDesignerForManikinsFormat, supportedManikins);
                            }
                            CompatibilityInformation = new TranslatedValidatedString(true, string.Join(Environment.NewLine, incompatibleFeatures));
                        CompatibilityInformationIssuesHeader = string.Format(Properties.Resources.ShowUnsupportedFeaturesForManikin, Translator.gettextTranslate("ManikinNameEnum_" + connectedManikinType, false));
                    } else
                        {
                            CompatibilityWarning = new TranslatedValidatedString(true, string.Join(Environment.NewLine, incompatibleFeatures));
                        }
                }
            } else {
                CompatibilityWarning = new TranslatedValidatedString(false, "");
                CompatibilityInformation = new TranslatedValidatedString(false, "");
            }

            // Expiry is only evaluated when scenario info exists; both notices are hidden first.
            if (ScenarioInfo != null) {
                ScenarioExpireWarningVisiblity = Visibility.Collapsed;
                ScenarioAlreadyExpiredVisiblity = Visibility.Collapsed;
                // The cloud lookup uses the path as given, not a temp copy or shortcut target.
                ScenarioSimplified scenario = ScenarioCloudManager.Get().FindScenarioByPath(path);
                // Paths ending in these two names force the expiry branches without a cloud
                // record. The about-to-expire name always reaches the warning; the expired name
                // reaches the expired notice when no cloud record puts it in the warning branch.
                bool debugFlag1 = path.EndsWith("DebugExpired.scx");
                bool debugFlag2 = path.EndsWith("DebugAboutToExpire.scx");
                if (scenario != null || debugFlag1 || debugFlag2) {
                    // Only scenarios with an end date and at most 30 days left are considered; a
                    // null day count compares false. For example, 45 days shows nothing, 12 days
                    // shows a warning, and -3 days shows the expired notice.
                    if (debugFlag2 || debugFlag1 || (scenario.scenarioEndDate != null && 30 >= scenario?.noOfDays)) {
                        if (debugFlag2 || 0 <= scenario?.noOfDays) {
                            int? noOfDays = scenario?.noOfDays;
                            // A newer version on the cloud selects the needs-update wording;
                            // otherwise the text says the scenario will be removed. Both include
                            // the day count.
                            ScenarioExpireWarning = scenario?.latestVersion != null ?
                                string.Format(Properties.Resources.Scenario_Needs_Update_Warning_Case1, noOfDays) :
                                string.Format(Properties.Resources.Scenario_Will_Be_Removed_Case2, noOfDays);
                            ScenarioExpireWarningVisiblity = Visibility.Visible;
                        } else if (debugFlag1 || 0 > scenario?.noOfDays) {
                            ScenarioExpired = scenario?.latestVersion != null ?
                                Properties.Resources.Scenario_Unavailable_Update_Case3 :
                                Properties.Resources.Scenario_Removed_NoUpdate_Case4;
                            ScenarioAlreadyExpiredVisiblity = Visibility.Visible;
                            // An expired scenario is reported and made unselectable, but loading
                            // continues so the rest of the display is filled in.
                            returnValue = false;
                        }
                    }
                }
            }

            if (ScenarioInfo != null) {
                //get the available languages
                int PreferedLanguageIndex = SapsCommonResources.SessionResources.Get().GetLanguageMenuItems(ScenarioInfo.DefaultLanguage, ScenarioInfo.AlternativeLanguageCol, scenarioPath, ref _AvailableLanguages);
                NotifyPropertyChanged("AvailableLanguages");
                // For a theme the session manager reports as healthy, the list is cut to the
                // single specific locale with its native name, and index 0 is preferred.
                if (SessionManager.get().IsAHealthyTheme(name)) //If its a healty theme, automatically press the first language (since only one is allowed in UAM environment).
                {
                    this.PreferedLanguageIndex = 0;
                    AvailableLanguages.Clear();
                    AvailableLanguages.Add(new KeyValuePair<string, string>(Translator.SpecificLocale, new System.Globalization.CultureInfo(Translator.SpecificLocale).NativeName));
                } else {
                    this.PreferedLanguageIndex = PreferedLanguageIndex;
                }

                // The bounds check guards against an index outside the list, such as -1; the
                // session language then stays unchanged.
                if (this.PreferedLanguageIndex >= 0 && this.PreferedLanguageIndex < AvailableLanguages.Count) {
                    SapsCommonResources.SessionResources.Get().SetSessionLanguage(new System.Globalization.CultureInfo(AvailableLanguages[this.PreferedLanguageIndex].Key));
                    FolderManager.Get().SetSessionLanguage(AvailableLanguages[this.PreferedLanguageIndex].Key);
                }
                // With zero or one language there is nothing to choose, so the selector is
                // collapsed.
                if (AvailableLanguages.Count <= 1) {    // dont show if we can not select a language
                    LanguageVisibility = Visibility.Collapsed;
                } else {
                    LanguageVisibility = Visibility.Visible;
                }
            }
            // Author
            if (ScenarioInfo != null && ScenarioInfo.IsValidAuthor && ScenarioInfo.Author != null) {
                Author = new TranslatedValidatedString(true, ScenarioInfo.Author);
            } else {
                Author = new TranslatedValidatedString(false);
            }

            // VersionString
            if (ScenarioInfo != null && ScenarioInfo.IsValidVersion) {
                VersionString = new TranslatedValidatedString(true, ScenarioInfo.Version.ToString());
            } else {
                VersionString = new TranslatedValidatedString(false);
            }

            // EstimatedTimeToRun
            if (ScenarioInfo != null && ScenarioInfo.IsValidEstimatedMinutesToRun && ScenarioInfo.EstimatedMinutesToRun != null) {
                // Appending "" turns the minute count into text, so 20 becomes "20".
                EstimatedTimeToRun = new TranslatedValidatedString(true, ScenarioInfo.EstimatedMinutesToRun + "");
            } else {
                EstimatedTimeToRun = new TranslatedValidatedString(false);
            }

            // Minor warning
            MinorWarning = new TranslatedValidatedString(false, "");

            // Verify that Manikin is in AllowedManikins
            List<string> warnings = new List<string>();
            // This allowed-manikin check compares the raw connected type against the target and
            // allowed names with exact, case-sensitive matching, unlike the enum-normalized
            // comparison above.
            if (ScenarioInfo != null) {
                List<string> allowedManikins = new List<string>();
                if (ScenarioInfo.AllowedManikins != null) {
                    foreach (string allowedManikinName in ScenarioInfo.AllowedManikins.NameCol) {
                        allowedManikins.Add(allowedManikinName);
                    }
                }
                if (ScenarioInfo.TargetedManikin != "") {
                    allowedManikins.Add(ScenarioInfo.TargetedManikin);
                }
                if (!allowedManikins.Contains(connectedManikinType)) { 
                    // Sets Text on the existing header object instead of replacing
                    // CompatibilityWarningHeader.
                    CompatibilityWarningHeader.Text = string.Format(UnifiedTranslation.Translator.Translate("LogFormat_Warning_ManikinNotSupportedByScenario"), UnifiedTranslation.Translator.Translate("ManikinNameEnum_" + connectedManikinType));
                } else {
                    CompatibilityWarningHeader.Text = "";
                }

                // Verify Executerversion in scenario
                if (ScenarioInfo.MinimumExecuterVersion > executerVersion) {
                    warnings.Add(string.Format(UnifiedTranslation.Translator.Translate("LogFormat_Warning_ExecuterVersionMismatch"), ScenarioInfo.MinimumExecuterVersion));
                    returnValue = false;
                } else {
                    // Defaults of 1.0 for the scenario and 0.0 for SimDesigner mean that a
                    // scenario without an editor version, combined with an absent or unreadable
                    // installation, still raises the minor warning.
                    Version editorVersion = new Version(1, 0);
                    Version simdesignerVersion = new Version(0, 0);
                    try {
                        InstallationProductInfo Installationinfo = InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.Simdesigner);
                        if (Installationinfo?.Installed == true) {
                            simdesignerVersion = new Version(Installationinfo.Version);
                        }
                    } catch (Exception x) {
                        Log.Info($"Failed reading version of installed SimDesigner: {x}");
                    }

                    if (ScenarioInfo != null && ScenarioInfo.EditorVersion != null) {
                        editorVersion = new Version(ScenarioInfo.EditorVersion);
                    }

                    // Only major and minor are compared. Editor 2.3 against installed 2.1 warns,
                    // 2.3 against 3.0 does not, and 2.3.9 against 2.3.1 does not.
                    if (editorVersion.Major > simdesignerVersion.Major ||
                         (editorVersion.Major == simdesignerVersion.Major && editorVersion.Minor > simdesignerVersion.Minor)
                        ) {
                        Log.Info($"Scenario is created using a newer version of SimDesigner ({editorVersion}), than what is installed ({simdesignerVersion})");
                        MinorWarning = new TranslatedValidatedString(true, string.Format(Properties.Resources.ScenarioWasCreatedUsingNewerSimDesignerFormat, editorVersion, simdesignerVersion));
                    }
                }
            } else {
                // Missing scenario info is reported as a warning but does not by itself make the
                // method return false.
                warnings.Add(UnifiedTranslation.Translator.Translate("LogFormat_Warning_ScenarioInfoDoesNotExist"));
            }

            // Write warnings to UI
            if (warnings.Count > 0) {
                // Warnings are joined one per line into a single visible warning; with none, the
                // warning is hidden.
                Warning = new TranslatedValidatedString(true, string.Join(Environment.NewLine, warnings));
            } else {
                Warning = new TranslatedValidatedString(false, "");
            }
            // Removes the short-path copy made above. For shortcuts it was already deleted and the
            // flag cleared.
            if (doRemoveTemp) {
                System.IO.File.Delete(scenarioPath);
            }
            return returnValue;
        }
        #endregion
        #region Validated properties for binding

        /// <summary>
        /// Text and visibility of the expiry notices are set together in
        /// SetScenarioInformationFromFile; the visibility values hide the text while it is stale.
        /// </summary>
        string scenarioExpireWarning = "";
        /// <summary>
        /// The Scenario Expire Warning
        /// </summary>
        public string ScenarioExpireWarning {
            get {
                return scenarioExpireWarning;
            }
            set {
                if (scenarioExpireWarning == value) {
                    return;
                }
                scenarioExpireWarning = value;
                NotifyPropertyChanged("ScenarioExpireWarning");
            }
        }

        string scenarioExpired = "";
        public string ScenarioExpired {
            get {
                return scenarioExpired;
            }
            set {
                if (scenarioExpired == value) {
                    return;
                }
                scenarioExpired = value;
                NotifyPropertyChanged("ScenarioExpired");
            }
        }

        /// <summary>
        /// Shown only when the scenario has run past its end date, which also makes it
        /// unselectable.
        /// </summary>
        Visibility scenarioAlreadyExpiredVisiblity = Visibility.Collapsed;
        
        /// <summary>
        /// The Scenario Expired visibility
        /// </summary>
        public Visibility ScenarioAlreadyExpiredVisiblity {
            get {
                return scenarioAlreadyExpiredVisiblity;
            }
            set {
                if (scenarioAlreadyExpiredVisiblity == value) {
                    return;
                }
                scenarioAlreadyExpiredVisiblity = value;
                NotifyPropertyChanged("ScenarioAlreadyExpiredVisiblity");
            }
        }

        Visibility scenarioExpireWarningVisiblity = Visibility.Collapsed;
        /// <summary>
        /// The Scenario Expire Warning visibility
        /// </summary>
        public Visibility ScenarioExpireWarningVisiblity {
            get {
                return scenarioExpireWarningVisiblity;
            }
            set {
                if (scenarioExpireWarningVisiblity == value) {
                    return;
                }
                scenarioExpireWarningVisiblity = value;
                NotifyPropertyChanged("ScenarioExpireWarningVisiblity");
            }
        }

        /// <summary>
        /// Design-time placeholder; the DONT_TRANSLATE prefix marks the text as not meant for
        /// translation. Every load replaces it.
        /// </summary>
        TranslatedValidatedString _Author = new TranslatedValidatedString(true, "DONT_TRANSLATE:<Author>");
        /// <summary>
        /// The Author in info
        /// </summary>
        public TranslatedValidatedString Author {
            get { return _Author; }
            set {
                if (_Author == value)
                    return;
                _Author = value;
                NotifyPropertyChanged("Author");
            }
        }

        TranslatedValidatedString _VersionString = new TranslatedValidatedString(true, "DONT_TRANSLATE:<1.0>");
        /// <summary>
        /// version in info
        /// </summary>
        public TranslatedValidatedString VersionString {
            get { return _VersionString; }
            set {
                if (_VersionString == value)
                    return;
                _VersionString = value;
                NotifyPropertyChanged("VersionString");
            }
        }

        TranslatedValidatedString _EstimatedTimeToRun = new TranslatedValidatedString(true, "DONT_TRANSLATE:<20min>");
        /// <summary>
        /// Estimated time to run
        /// </summary>
        public TranslatedValidatedString EstimatedTimeToRun {
            get { return _EstimatedTimeToRun; }
            set {
                if (_EstimatedTimeToRun == value)
                    return;
                _EstimatedTimeToRun = value;
                NotifyPropertyChanged("EstimatedTimeToRun");
            }
        }

        /// <summary>
        /// One entry so the language list has content at design time; loading a scenario with info
        /// replaces the list.
        /// </summary>
        List<KeyValuePair<string, string>> _AvailableLanguages = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("sv", "Swedish") // an arbitrary version just to make it look better at design time
        };
        /// <summary>
        /// the collection of available languages for this scenario
        /// </summary>
        public List<KeyValuePair<string, string>> AvailableLanguages {
            get { return _AvailableLanguages; }
            set {
                if (_AvailableLanguages == value)
                    return;
                _AvailableLanguages = value;
                NotifyPropertyChanged("AvailableLanguages");
            }
        }

        /// <summary>
        /// Index into AvailableLanguages; loading uses it only after a range check.
        /// </summary>
        int _PreferedLanguageIndex = 0;
        /// <summary>
        /// the index of Prefered language when loading this scenario
        /// </summary>
        public int PreferedLanguageIndex {
            get { return _PreferedLanguageIndex; }
            set {
                if (_PreferedLanguageIndex == value)
                    return;
                _PreferedLanguageIndex = value;
                NotifyPropertyChanged("PreferedLanguageIndex");
            }
        }

        /// <summary>
        /// Starts hidden (false), like the other warning placeholders, until a load sets real
        /// content.
        /// </summary>
        TranslatedValidatedString _Warning = new TranslatedValidatedString(false, "DONT_TRANSLATE:<Warning>");
        /// <summary>
        /// Any Warning (debug purpose)
        /// </summary>
        public TranslatedValidatedString Warning {
            get { return _Warning; }
            set {
                if (_Warning == value)
                    return;
                _Warning = value;
                NotifyPropertyChanged("Warning");
            }
        }

        TranslatedValidatedString _MinorWarning = new TranslatedValidatedString(false, "DONT_TRANSLATE:<Warning>");
        /// <summary>
        /// A minor warning (debug purpose)
        /// </summary>
        public TranslatedValidatedString MinorWarning {
            get { return _MinorWarning; }
            set {
                if (_MinorWarning == value)
                    return;
                _MinorWarning = value;
                NotifyPropertyChanged("MinorWarning");
            }
        }

        /// <summary>
        /// Holds the incompatible features when the scenario was not designed for the connected
        /// manikin.
        /// </summary>
        TranslatedValidatedString compatibilityWarning = new TranslatedValidatedString(false, "DONT_TRANSLATE:<CompatibilityWarning>");
        /// <summary>
        /// CompatibilityWarning information
        /// </summary>
        public TranslatedValidatedString CompatibilityWarning {
            get {
                return compatibilityWarning;
            }
            set {
                if (compatibilityWarning == value) {
                    return;
                }
                compatibilityWarning = value;
                NotifyPropertyChanged("CompatibilityWarning");
            }
        }

        /// <summary>
        /// Header shown when the connected manikin is not among the scenario's target or allowed
        /// manikins. Loading changes its Text rather than the object itself.
        /// </summary>
        TranslatedValidatedString compatibilityWarningHeader = new TranslatedValidatedString(false, "DONT_TRANSLATE:<CompatibilityWarningHeader>");
        public TranslatedValidatedString CompatibilityWarningHeader {
            get {
                return compatibilityWarningHeader;
            }
            set {
                if (compatibilityWarningHeader == value) {
                    return;
                }
                compatibilityWarningHeader = value;
                NotifyPropertyChanged("CompatibilityWarningHeader");
            }
        }

        /// <summary>
        /// Holds the incompatible features when the scenario was designed for the connected
        /// manikin; its two headers below name the supported manikins and the connected one.
        /// </summary>
        TranslatedValidatedString compatibilityInformation = new TranslatedValidatedString(false, "DONT_TRANSLATE:<CompatibilityInformation>");
        /// <summary>
        /// CompatibilityWarning information
        /// </summary>
        public TranslatedValidatedString CompatibilityInformation {
            get {
                return compatibilityInformation;
            }
            set {
                if (compatibilityInformation == value) {
                    return;
                }
                compatibilityInformation = value;
                NotifyPropertyChanged("CompatibilityInformation");
            }
        }

        protected string _CompatibilityInformationHeader = "<CompatibilityInformationHeader>";
        /// <summary>
        /// CompatibilityWarning information
        /// </summary>
        public string CompatibilityInformationHeader {
            get {
                return _CompatibilityInformationHeader;
            }
            set {
                if (_CompatibilityInformationHeader == value) {
                    return;
                }
                _CompatibilityInformationHeader = value;
                NotifyPropertyChanged("CompatibilityInformationHeader");
            }
        }

        protected string _CompatibilityInformationIssuesHeader = "<CompatibilityInformationIssuesHeader>";
        /// <summary>
        /// CompatibilityWarning information
        /// </summary>
        public string CompatibilityInformationIssuesHeader {
            get {
                return _CompatibilityInformationIssuesHeader;
            }
            set {
                if (_CompatibilityInformationIssuesHeader == value) {
                    return;
                }
                _CompatibilityInformationIssuesHeader = value;
                NotifyPropertyChanged("CompatibilityInformationIssuesHeader");
            }
        }

        /// <summary>
        /// Backing field for IsLegacyScenario. It is protected, so derived classes can change it
        /// without raising a notification.
        /// </summary>
        protected bool isLegacyScenario;

        /// <summary>
        /// Backing field for LegacyWarning, starting hidden (false).
        /// </summary>
        TranslatedValidatedString legacyWarning = new TranslatedValidatedString(false, "DONT_TRANSLATE:<LegacyWarning>");

        #endregion
        #region INotifyPropertyChanged
        /// <summary>
        /// Interface implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers; the name given must match the
        /// property's name for bindings to refresh.
        /// </summary>
        protected void NotifyPropertyChanged(String info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
