/*
 * Resolves the folders and file paths the client uses. Per-user data locations are delegated to a
 * FileLocationManager that is told the manikin type, gender and age. Bundled resource folders are
 * found by probing a fixed series of candidate roots around the application startup path. Get()
 * builds one shared instance lazily; its constructor creates the per-manikin directory tree, may
 * ask the user whether to overwrite conflicting resources, and sets the session save path. Client
 * and temp folders are keyed by server name and by the client id stored by Init, so Init and a
 * server connection must come first. GetCases turns a folder into DirectoryEntry lists filtered by
 * extension, and static helpers detect roaming profiles and pick free temp file names.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lleap.Common.Configs;
using System.Configuration;
using Lleap.Common.Configs.SharedConfigurations;
using SapsCommonResources;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Simbox.Client;
using System.Windows.Forms;
using UnifiedTools;
using System.Globalization;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using System.Runtime.CompilerServices;

namespace ObsaVex
{
    public class FolderManager
    {
        /// <summary>
        /// Created once in the constructor. Every FileLocationEnum lookup and every manikin type,
        /// gender and age change in this class goes through this one object.
        /// </summary>
        UnifiedTools.FileLocationManager unifiedLocations;
        private IBaseFolders baseFolders;
        /// <summary>
        /// Unlike profilesExt, this is a search pattern that includes the wildcard, so it suits
        /// directory searches rather than extension comparisons.
        /// </summary>
        public static string savedSessionExt = "*.ssx";
        public static string[] allSessionExts = new string[] { savedSessionExt };
        public static string profilesExt = ".ricfg";

        public static string hiddenProfilesFileName = "hiddenprofiles.txt";

        /// <summary>
        /// Set only by Init. It is the last segment of the client and temp folder paths, and
        /// Path.Combine throws ArgumentNullException on a null part, so those folder methods fail
        /// until Init has run.
        /// </summary>
        private static string clientId;

        /// <summary>
        /// Used only by ReadNextCase to read the target path of .lnk shortcut files.
        /// </summary>
        private IWshRuntimeLibrary.IWshShell wsh = new IWshRuntimeLibrary.WshShell();

        private const string RESOURCE_DIRECTORY = "Resources";
        /// <summary>
        /// A relative path made of two names and never rooted here; it has to be combined with a
        /// base folder before use.
        /// </summary>
        private static string VOCAL_SOUNDS_DIRECTORY = Path.Combine(USERDATA_COMMON_DIRECTORY, "vocal_sounds");
        public const string CPR_FOLDER = "CPR";
        public const string CPR_EVENTS_FILE = "CPREvents.xml";
        public const string CPR_GUIDELINES_FILE = "CPRGuidelines.xml";
        private const string DEBRIEF_DIRECTORY = "tempDebriefData";
        private const string USERDATA_DIRECTORY = "userdata";
        public const string UNPACKED_SCENARIO_DIRECTORY = "UnpackedScenario";
        public const string SUPPORT_DOCUMENTS_FOLDER = "SupportDocuments";
        private const string PUBLIC_SIMSW_FOLDER_NAME = "Client";
        private const string SIMSW_FOLDER_NAME = "SimSW";
        private const string RESTARTED_FOLDER = "restarted";
        private const string MONITOR_APP_FOLDER = "PatientMonitorApplication";
        private const string TMPWORK_DIRECTORY = "Temp";
        /// <summary>
        /// These two values are used both as a child folder to look for under ancestor folders and
        /// as a substring to cut out of the executable directory.
        /// </summary>
        private const string CLIENT_BUILD_DIRECTORY = "lleap-simplay/SimPlayClientBuild";
        private const string SERVER_BUILD_DIRECTORY = "lleap-simplay/SimPlayServerBuild";

        // Resources that has been moved from local to folders in commondoc
        private const string USERDATA_COMMON_DIRECTORY = "userdata_common";
        private const string WINDOW_LAYOUTS_DIRECTORY = "Window layouts";

        private static string mSimManScenarios = "scenarios";
        private static string mSimManHandlers = "handlers";

        /// <summary>
        /// BASEPATH and PATH start out pointing at the Personal folder and are overwritten by the
        /// constructor with the public user path. Values read before the first Get() therefore
        /// differ from those read afterwards.
        /// </summary>
        public struct Comments
        {
            public const string FOLDER = "Client";
            public const string FILENAME = "logged_comments.xml";

            public static string BASEPATH = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            public static string PATH = BASEPATH + "/" + FOLDER + "/" + FILENAME;
        }

        /// <summary>
        /// Known-folder ids passed to SHGetKnownFolderPath through the SHGetFolderPath wrapper.
        /// </summary>
        private static readonly Guid FOLDERID_Documents = new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7");
        private static readonly Guid FOLDERID_LocalAppData = new Guid("F1B32785-6FBA-4FCF-9D55-7B8E7F157091");

        /// <summary>
        /// Bit flags that are combined with | and passed unchanged as the dwFlags argument of
        /// SHGetKnownFolderPath.
        /// </summary>
        [Flags]
        public enum KnownFolderFlag : uint
        {
            None = 0x00000000,
            CREATE = 0x00008000,
            DONT_VERFIY = 0x00004000,
            DONT_UNEXPAND = 0x00002000,
            NO_ALIAS = 0x00001000,
            INIT = 0x00000800,
            DEFAULT_PATH = 0x00000400,
            NOT_PARENT_RELATIVE = 0x00000200,
            SIMPLE_IDLIST = 0x00000100,
            ALIAS_ONLY = 0x80000000,
        }

        /// <summary>
        /// The returned HRESULT is ignored by the wrapper. The out pointer receives a COM-allocated
        /// wide string that the caller has to free.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath(
        [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
        uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        public string SessionFolder
        {
            // Returns a bare folder name, not a full path. GetCurrentSessionFolder joins it to the
            // client folder, and MakeRelativeServerPath joins it to file names.
            get { return SESSION_DIRECTORY; }
        }

        private const string SESSION_DIRECTORY = "CurrentSession";

        // Singleton
        private static FolderManager mInstance = null;
        /// <summary>
        /// Order matters here: the location manager must be configured before CreateDirectories
        /// runs, and the session save path is read only after the directories exist. Any exception
        /// thrown here reaches Get, which shows it and leaves the instance null.
        /// </summary>
        private FolderManager()
        {
            ConfigStore configStore = new ConfigStore();
            baseFolders = configStore.Build<IBaseFolders>();
            // The location manager is rooted under CommonApplicationData in a vendor and SimSW
            // subfolder, and it uses the translator's current locale.
            unifiedLocations = new UnifiedTools.FileLocationManager(true, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Zalrevel Medical\\SimSW\\", Translator.Locale);
            // Patch for now since this function is called far too many times in system. Values can not change while running
            // but still everything is reloaded.
            ManikinCapabilitiesModel model = ManikinCapabilitiesModel.get();
            // The capabilities model supplies the three age thresholds, passed in geriatric,
            // adult, child order.
            unifiedLocations.SetAgeThresholds(model.AgeThresholdGeriatric_Years, model.AgeThresholdAdult_Years, model.AgeThresholdChild_Years);
            // Replaces the static default in Comments with the public user path, so PATH becomes
            // BASEPATH/Client/logged_comments.xml.
            Comments.BASEPATH = unifiedLocations.GetPathWithoutCategory(FileLocationEnum.eUserPublic, false);
            Comments.PATH = Comments.BASEPATH + "/" + Comments.FOLDER + "/" + Comments.FILENAME;

            // Every name in ManikinNameEnum becomes one entry of the first folder list.
            // TaskTrainer and StandardizedPatient form the second list passed to
            // CreateDirectories.
            List<string> thanPathList = new List<string>();
            foreach (string thanPath in Enum.GetNames(typeof(ManikinNameEnum)))
            {
                thanPathList.Add(thanPath);
            }
            List<string> thanOnlyPathList = new List<string>();

            thanOnlyPathList.Add("TaskTrainer");
            thanOnlyPathList.Add("StandardizedPatient");

            List<FileLocationManager.CopyConflict> copyConflictList = unifiedLocations.CreateDirectories(thanPathList, thanOnlyPathList);
            // Each conflict's target path is listed in a Yes/No dialog. The conflicts are copied
            // over only on Yes; answering No keeps the existing files.
            if (copyConflictList.Count > 0)
            {
                List<string> fileNameList = new List<string>();
                foreach (FileLocationManager.CopyConflict entry in copyConflictList)
                {
                    fileNameList.Add(entry.target);
                }
                InformationDialog dlg = new InformationDialog(Properties.Resources.Warning_ShouldResourcesBeOverwrittenWithUpdatedVersionsTitle,
                  Properties.Resources.Warning_ShouldResourcesBeOverwrittenWithUpdatedVersions, fileNameList, MessageBoxButtons.YesNo);
                // Weird hack to make the Dialog appear even though it should be active when asking for dlg.show. But you are unable
                // to see it.
                dlg.Show();
                dlg.Hide();

                // TopMost keeps the modal question above other windows that are open during
                // startup.
                dlg.TopMost = true;
                if (dlg.ShowDialog() == DialogResult.Yes)
                {
                    unifiedLocations.CopyConflicts(copyConflictList);
                }
            }

            // The session save path for the AVS2 client comes from the eSession location once the
            // directory tree has been created.
            AVS2.Client.SessionSavePath = unifiedLocations.GetPath(FileLocationEnum.eSession);
        }

        /// <summary>
        /// Must be called before any method that builds the client or temp folders, because
        /// clientId is part of their path.
        /// </summary>
        public static void Init(string clientId_)
        {
            clientId = clientId_;
        }

        /// <summary>
        /// Lazy creation. If the constructor throws, the exception text is shown in a message box
        /// and null is returned; because mInstance stays null, the next call tries construction
        /// again.
        /// </summary>
        public static FolderManager Get()
        {
            try
            {

                if (mInstance == null)
                {
                    mInstance = new FolderManager();
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
            return mInstance;
        }

        /// <summary>
        /// These three methods pass one manikin property each to unifiedLocations, so lookups made
        /// afterwards resolve against the new values inside FileLocationManager.
        /// </summary>
        public void ManikinTypeChanged(String manikinType)
        {
            unifiedLocations.ManikinTypeChanged(manikinType);
        }
        public void GenderChanged(string genderTypeName)
        {
            unifiedLocations.ManikinGenderChanged(genderTypeName);
        }
        public void AgeChanged(double age)
        {
            unifiedLocations.ManikinAgeChanged(age);
        }

        /// <summary>
        /// Allows to override default folderManager locale to something else in some scenarios, such as SimStore ones where we want to make sure
        /// scenarios bundled with SimStore always have default language ones.
        /// </summary>
        /// <param name="locale"></param>
        public void SetSessionLanguage(string locale)
        {
            // new CultureInfo throws for an unknown locale name. The forced locale stays in place
            // until this method is called again.
            unifiedLocations.ForcedLocale = new CultureInfo(locale);
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetCanonicalPath(string path)
        {
            return path;
        }

        /// <summary>
        /// Uploads file to server. Doesnt throw exceptions.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>Shared relative path</returns>
        public string SendFileToServer(string path)
        {
            // GetCanonicalPath returns its input unchanged, so the local path is uploaded exactly
            // as given. A failed upload returns an empty string instead of throwing.
            string fullPath = GetCanonicalPath(path);
            string relativePath = MakeRelativeServerPath(fullPath);
            if (!NetClientLib.NetClientManager.sGet().uploadFileAndWait(fullPath, relativePath))
            {
                return "";
            }
            return relativePath;
        }

        public string GetServerRelativeRestartedFolder()
        {
            return RESTARTED_FOLDER;
        }

        /// <summary>
        /// Only the file name is kept. For example, C:\data\x\run.xml becomes
        /// CurrentSession\run.xml, and any local subfolders are dropped.
        /// </summary>
        public string MakeRelativeServerPath(string path)
        {
            return Path.Combine(SessionFolder, Path.GetFileName(path));
        }

        public String GetServerFolderName()
        {
            // Throws when not connected. The comparison with "localhost" is case-sensitive, so
            // only that exact spelling is replaced with the machine name. That way a local
            // connection and a connection by name to the same machine share one folder.
            string server = NetClientLib.NetClientManager.sGet().getServerAddress();
            if (server == null)
            {
                throw new Exception("Must be connected for serverAddress to be valid!");
            }
            if (server.Equals("localhost"))
            {
                server = NetDataLib.HostNameInfo.GetActualComputerName();
            }

            return server;
        }

        protected string GetLocalUserDirectory()
        {
            // Creates the Client folder under the public user path on first use, so callers can
            // rely on it existing.
            string folder = Path.Combine(unifiedLocations.GetPath(FileLocationEnum.eUserPublic), PUBLIC_SIMSW_FOLDER_NAME);


            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public string GetLocalUserHandlerDirectory()
        {
            string user_folder = GetLocalUserdataDirectory();
            string scen_directory = Path.Combine(user_folder, mSimManHandlers);
            // The returned path comes from the eHandler location alone.
            return unifiedLocations.GetPath(FileLocationEnum.eHandler);
        }


        protected string GetDefaultResourceDirectory()
        {
            // Probes for the Resources folder through FindDirectory. The Default* getters below
            // append a fixed subfolder name without checking that it exists.
            return FindDirectory(RESOURCE_DIRECTORY);
        }

        public string GetDefaultHandlerDirectory()
        {
            return Path.Combine(GetDefaultResourceDirectory(), "Handler files");
        }

        public string getLocalUserTrendDirectory()
        {

            return unifiedLocations.GetPath(FileLocationEnum.eTrend);
        }

        public string GetUserCtgDirectory()
        {
            return unifiedLocations.GetPath(FileLocationEnum.eCTG);
        }

        public string GetDefaultTrendDirectory()
        {
            return Path.Combine(GetDefaultResourceDirectory(), "Trend files");
        }

        public string GetLocalUserdataDirectory()
        {
            string folder = Path.Combine(GetLocalUserDirectory(), USERDATA_DIRECTORY);
            return folder;
        }

        protected string GetLocalOldUserdataDirectory()
        {
            // Unlike GetLocalUserdataDirectory, which sits under the public user folder, this
            // probes the install and build folders for userdata.
            return FindDirectory(USERDATA_DIRECTORY);
        }

        public string GetLocalScenarioDirectory(String manikinSubFolder = null)
        {

            // A null subfolder resolves the scenario path for the active manikin; otherwise the
            // given manikin type's path is used.
            if (manikinSubFolder != null)
            {
                return unifiedLocations.GetManikinTypePath(FileLocationEnum.eScenario, manikinSubFolder);
            }
            else
            {
                return unifiedLocations.GetPath(FileLocationEnum.eScenario);
            }
        }

        public string GetLocalThemesDirectory(string manikinSubFolder = null, bool allowStepUp = true)
        {
            if (manikinSubFolder != null)
            {
                // allowStepUp is passed on only for an explicit manikin type. The null branch
                // always passes true to the positional GetPath overload.
                return unifiedLocations.GetManikinTypePath(FileLocationEnum.eTheme, manikinSubFolder, allowStepUp);
            }
            else
            {
                return unifiedLocations.GetPath(FileLocationEnum.eTheme, (string)null, (string)null, -1d, true);
            }
        }

        public string GetLocalSavedSessionFolder()
        {
            return unifiedLocations.GetPath(FileLocationEnum.eSession);
        }

        public string GetProfileEditorDirectory()
        {
            return FindDirectory("ProfileEditor");
        }

        public string GetLicenseManagerDirectory()
        {
            try
            {
                // If the key is missing, or the Path value is missing so that GetValue returns
                // null and ToString throws, the exception is swallowed and the folder is probed
                // with FindDirectory instead.
                RegistryKey licenseManagerKey = Registry.LocalMachine.OpenSubKey("Software\\Zalrevel Medical\\Zalrevel License Manager", false);
                if (licenseManagerKey != null)
                {
                    return licenseManagerKey.GetValue("Path").ToString();
                }
            }
            catch (Exception)
            { }
            return FindDirectory("LicenseManager");
        }

        public string GetLocalScenarioDirectoryForUser(string sUser)
        {
            // sUser is not used; every user gets the same scenario folder.
            return GetLocalScenarioDirectory();
        }

        public string GetLocalOldProfileDirectory()
        {
            return FindDirectory("profiles");
        }

        public string GetLocalProfileDirectory()
        {
            // Creates the folder if needed and seeds it from Client\profiles when it has no files
            // at its top level. A folder that holds only subfolders therefore still gets seeded.
            string path = unifiedLocations.GetPath(FileLocationEnum.eProfile);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if (Directory.GetFiles(path).Length == 0)
            {
                // Standard profiles - copy to user
                DirectoryCopy.CopyFiles(Path.Combine(GetLocalUserDirectory(), "profiles"), path);
            }
            return path;
        }

        public string GetProfileFolderPath()
        {
            string path = string.Empty;
            try

            {
                // Unlike GetLocalProfileDirectory, this passes false to GetPath and never creates
                // the folder. It seeds only an existing empty folder, and any exception turns the
                // result into an empty string.
                path = unifiedLocations.GetPath(FileLocationEnum.eProfile, false);
                if (Directory.Exists(path) && !string.IsNullOrEmpty(path) && Directory.GetFiles(path).Length == 0)
                {
                    // Standard profiles - copy to user
                    DirectoryCopy.CopyFiles(Path.Combine(GetLocalUserDirectory(), "profiles"), path);
                }
            }
            catch (Exception)
            {
                path = string.Empty;
            }

            return path;
        }

        public string GetLocalMonitorFileDirectory()
        {
            // Uses the eSettingsRoot location without its category part, passing true as the
            // second argument.
            return unifiedLocations.GetPathWithoutCategory(FileLocationEnum.eSettingsRoot, true);
        }

        public string GetUserVocalSoundBaseDirectory()
        {
            return unifiedLocations.GetPathWithoutCategory(FileLocationEnum.eVocalSound, true);
        }

        public string GetUserVocalSoundDirectory()
        {
            return unifiedLocations.GetPath(FileLocationEnum.eVocalSound);
        }

        /// <summary>
        /// Allows to get vocal sound path for specific gender/age. Used when playing back sessions that may have different parameters than
        /// active manikin.
        /// </summary>
        /// <param name="gender"></param>
        /// <param name="age"></param>
        /// <returns></returns>
        public string GetUserVocalSoundDirectory(string gender, double age)
        {
            // Resolves the vocal sound folder for the given gender and age instead of the values
            // last passed to GenderChanged and AgeChanged.
            return unifiedLocations.GetPath(FileLocationEnum.eVocalSound, gender, age);
        }

        public string GetDefaultVocalSoundDirectory()
        {
            return Path.Combine(GetDefaultResourceDirectory(), "Vocal files");
        }

        public string GetSimStore2020Directory()
        {
            return unifiedLocations.GetPath(FileLocationEnum.eSimStore);
        }

        public string GetUserXRayDirectory()
        {
            return unifiedLocations.GetPath(FileLocationEnum.eMisc_XRay);
        }

        public string GetUserMediaDirectory()
        {
            return unifiedLocations.GetPath(FileLocationEnum.eMisc_MediaFiles);
        }

        public string GetUserLabsDirectory()
        {
            return unifiedLocations.GetPath(FileLocationEnum.eMisc_LabFiles);
        }

        public string GetDefaultXRayDirectory()
        {
            return Path.Combine(GetDefaultResourceDirectory(), "Radiology files");
        }

        public string GetDefaultMediaDirectory()
        {
            return Path.Combine(GetDefaultResourceDirectory(), "Media files");
        }

        public string GetDefaultLabsDirectory()
        {
            return Path.Combine(GetDefaultResourceDirectory(), "Lab files");
        }

        public string GetUserWindowLayoutsDirectory()
        {
            return unifiedLocations.GetPath(FileLocationEnum.eWindowLayout);
        }

        public string GetDefaultWindowLayoutsDirectory()
        {
            return FindDirectory(WINDOW_LAYOUTS_DIRECTORY);
        }

        public string GetActionEditDirectory()
        {
            return FindDirectory("CommonActionEditor");
        }

        public string GetAuxMiscPath()
        {
            return Path.Combine(FindDirectory("AuxiliaryTools"), "Misc");
        }

        public string GetDefaultPatientsDirectory()
        {
            // String.Replace acts on every occurrence of AuxiliaryTools in the probed path. For
            // example, D:\App\AuxiliaryTools becomes D:\App\ri\patients; if that folder does not
            // exist, D:\App\patients is returned unchecked.
            string patientsDirectory = FindDirectory("AuxiliaryTools").Replace("AuxiliaryTools", Path.Combine("ri", "patients"));
            if (Directory.Exists(patientsDirectory))
            {
                return patientsDirectory;
            }
            return FindDirectory("AuxiliaryTools").Replace("AuxiliaryTools", "patients");
        }

        public string GetUserPatientsDirectory()
        {
            return unifiedLocations.GetPath(FileLocationEnum.ePatients);
        }

        public string GetAbsolutePath(string path)
        {
            // A relative path is resolved against GetApplicationPath, which is the startup folder
            // with a trailing debug, release or profile segment removed.
            if (Path.IsPathRooted(path))
            {
                return path;
            }
            else
            {
                return Path.Combine(GetApplicationPath(), path);
            }
        }

        public String GetVoiceApplicationDirectory()
        {
            // Registry.GetValue returns null when the key is missing, giving null here. When only
            // the value is missing it returns the "" default, giving an empty string.
            Object vcaPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + FileLocationManager.ResourceIAKey, "VoiceConferenceApplication", "");
            if (vcaPath == null) { return null; }
            return vcaPath.ToString();
        }

        public String GetServerAppDirectory()
        {
            // Probes in this order: a ServerApplication\ri folder beside the executable's parent;
            // the server build path derived from a client build path; a debug or release layout
            // mapped to SimPlayLibraries\ri\debug or \release. The first that applies wins.
            String directoryPath = Path.GetDirectoryName(Application.ExecutablePath);
            if (directoryPath != "")
            {
                String possibleExecutableDirectory = Path.Combine(Path.GetDirectoryName(directoryPath), "ServerApplication");
                if (Directory.Exists(possibleExecutableDirectory))
                {
                    directoryPath = Path.Combine(possibleExecutableDirectory, "ri");
                }
                else if (directoryPath.Contains(CLIENT_BUILD_DIRECTORY))
                {
                    // Keeps everything before CLIENT_BUILD_DIRECTORY, appends
                    // SERVER_BUILD_DIRECTORY, then adds ri.
                    directoryPath = directoryPath.Substring(0, directoryPath.IndexOf(CLIENT_BUILD_DIRECTORY));
                    directoryPath += SERVER_BUILD_DIRECTORY;
                    directoryPath = Path.Combine(directoryPath, "ri");
                }
                else if (directoryPath.ToLower().Contains("debug") || directoryPath.ToLower().Contains("release"))
                {
                    {
                        // Cuts the path at the first known application folder marker, then moves
                        // into SimPlayLibraries\ri and the debug or release folder. The result is
                        // used only if that folder exists.
                        if (directoryPath.Contains("\\SapsClient"))
                        {
                            possibleExecutableDirectory = directoryPath.Substring(0, directoryPath.IndexOf(@"\SimPlay\SapsClient"));
                        }
                        else if (directoryPath.Contains("\\InstructorApplication"))
                        {
                            possibleExecutableDirectory = directoryPath.Substring(0, directoryPath.IndexOf(@"\SimPlay\InstructorApplication"));
                        }
                        else
                        {
                            possibleExecutableDirectory = directoryPath.Substring(0, directoryPath.IndexOf(@"\PatientMonitorApplication"));
                        }
                        possibleExecutableDirectory = Path.Combine(possibleExecutableDirectory, "SimPlayLibraries");
                        if (directoryPath.ToLower().Contains("debug"))
                        {
                            possibleExecutableDirectory = Path.Combine(possibleExecutableDirectory, "ri", "debug");
                        }
                        else
                        {
                            possibleExecutableDirectory = Path.Combine(possibleExecutableDirectory, "ri", "release");
                        }
                        if (Directory.Exists(possibleExecutableDirectory))
                        {
                            directoryPath = possibleExecutableDirectory;
                        }

                    }
                }
            }
            // If no candidate exists the result is an empty string, so callers have to handle ""
            // as well as a valid path.
            if (!Directory.Exists(directoryPath))
            {
                directoryPath = "";
            }
            return directoryPath;
        }

        /// <summary>
        /// Returns the first existing candidate from this sequence: the buildfolder app setting,
        /// the install path, install\AuxiliaryTools, install\ri, then ri, AuxiliaryTools and the
        /// bare name under the install path's parent, then the application path, then the
        /// development build root's AuxiliaryTools and the root itself. If none exists, it returns
        /// devroot\ri\dir unchecked, or just "" when no build root is found, so the result may not
        /// exist.
        /// </summary>
        private string FindDirectory(string dir)
        {
            string str;

            // Check build folder - not used by external users.

            str = ConfigurationManager.AppSettings["buildfolder"];
            if (str != null && str.Length > 0)
            {
                // Forward slashes in the setting are turned into the platform separator, and a
                // relative setting is resolved against the application path.
                str = GetAbsolutePath(str.Replace('/', Path.DirectorySeparatorChar));
                str = Path.Combine(str, dir);
                if (Directory.Exists(str))
                {
                    return str;
                }
            }

            // Installation folder
            string installpath = GetInstallPath();
            str = Path.Combine(installpath, dir);
            if (Directory.Exists(str))
            {
                return str;
            }

            // AUX folder structure
            str = Path.Combine(installpath, "AuxiliaryTools", dir);
            if (Directory.Exists(str))
            {
                return str;
            }

            // Actual ri folder structure typical in debug
            str = Path.Combine(installpath, "ri", dir);
            if (Directory.Exists(str))
            {
                return str;
            }

            // Check at the root of the ri path if maybe installation at drive root.
            try
            {
                // GetParent returns null at a drive root, and an empty install path makes it
                // throw. Either way the failure is reported and probing continues with the
                // application folder.
                string installpathparent = Directory.GetParent(installpath).ToString();
                str = Path.Combine(installpathparent, "ri", dir);
                if (Directory.Exists(str))
                {
                    return str;
                }

                // AUX folder structure directly at drive root
                str = Path.Combine(installpathparent, "AuxiliaryTools", dir);
                if (Directory.Exists(str))
                {
                    return str;
                }

                // Structure directly at drive root
                str = Path.Combine(installpathparent, dir);
                if (Directory.Exists(str))
                {
                    return str;
                }
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }

            // Application folder

            installpath = GetApplicationPath();
            str = Path.Combine(installpath, dir);
            if (Directory.Exists(str))
            {
                return str;
            }

            // Development folders below AuxiliaryTools
            str = Path.Combine(GetDevelopmentBuildPath(), "AuxiliaryTools", dir);
            if (Directory.Exists(str))
            {
                return str;
            }

            // Development folders
            str = Path.Combine(GetDevelopmentBuildPath(), dir);
            if (Directory.Exists(str))
            {
                return str;
            }

            str = GetDevelopmentBuildPath();
            if (str.Length > 0)
            {
                str = Path.Combine(str, "ri", dir);
            }
            return str;
        }

        private string GetInstallPath()
        {
            // Drops the last path segment of the startup folder; for example, C:\A\B\bin gives
            // C:\A\B. A path with no separator yields "".
            string retStr = System.Windows.Forms.Application.StartupPath;
            if (retStr.LastIndexOf(Path.DirectorySeparatorChar) != -1)
            {
                retStr = retStr.Substring(0, retStr.LastIndexOf(Path.DirectorySeparatorChar));
                return retStr;
            }
            return "";
        }
        private string GetApplicationPath()
        {
            string retStr = System.Windows.Forms.Application.StartupPath;
            // Removes at most one trailing \debug, \release or \profile, and the comparison is
            // case-sensitive. For example, C:\x\ri\debug becomes C:\x\ri, while C:\x\ri\Debug is
            // left unchanged.
            if (retStr.EndsWith(Path.DirectorySeparatorChar + "debug"))
                retStr = retStr.Substring(0, retStr.Length - (Path.DirectorySeparatorChar + "debug").Length);
            else if (retStr.EndsWith(Path.DirectorySeparatorChar + "release"))
                retStr = retStr.Substring(0, retStr.Length - (Path.DirectorySeparatorChar + "release").Length);
            else if (retStr.EndsWith(Path.DirectorySeparatorChar + "profile"))
                retStr = retStr.Substring(0, retStr.Length - (Path.DirectorySeparatorChar + "profile").Length);
            return retStr;
        }

        // Returns installation path within a build structure
        private string GetDevelopmentBuildPath()
        {
            // Walks up one ancestor at a time and returns CLIENT_BUILD_DIRECTORY under the nearest
            // ancestor that contains it. Reaching the root without a match gives "".
            string retStr = System.Windows.Forms.Application.StartupPath;
            while (retStr.LastIndexOf(Path.DirectorySeparatorChar) != -1)
            {
                retStr = retStr.Substring(0, retStr.LastIndexOf(Path.DirectorySeparatorChar));
                if (Directory.Exists(Path.Combine(retStr, CLIENT_BUILD_DIRECTORY)))
                {
                    return Path.Combine(retStr, CLIENT_BUILD_DIRECTORY);
                }
            }
            return "";
        }

        public List<DirectoryEntry> GetCases(string sPath, string extensions = null, Boolean allowTreeStructure = false)
        {
            List<DirectoryEntry> entry = new List<DirectoryEntry>();
            if (Directory.Exists(sPath))
            {
                // The first relative path is the root folder's own name; for example, C:\lib\Scen
                // gives "Scen".
                ReadNextCase(entry, sPath, sPath.Substring(Path.GetDirectoryName(sPath).Length + 1), extensions, allowTreeStructure);
            }
            return entry;
        }

        /// <summary>
        /// Lists subfolders and matching files first, then handles each subfolder before adding any
        /// file entries, so folder entries come before file entries. In tree mode every subfolder
        /// becomes a nested entry, even an empty one. Otherwise all matching files at any depth
        /// land in the one list, each carrying its relative path. An access failure while listing
        /// keeps whatever was collected before it.
        /// </summary>
        private void ReadNextCase(List<DirectoryEntry> entry, string sRoot, string accumulatedRelativePath, string extensions = null, Boolean allowTreeStructure = false)
        {
            ArrayList folders = new ArrayList();
            ArrayList vetFiles = new ArrayList();
            try
            {
                folders.AddRange(Directory.GetDirectories(sRoot));
                foreach (string file in Directory.GetFiles(sRoot))
                {
                    string fileName = file;
                    if (Path.GetExtension(file).Equals(".lnk", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The shortcut target is used only for the extension test; the entry still
                        // stores the .lnk path itself.
                        fileName = ((IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(file)).TargetPath;
                    }
                    // With no filter only .scx, .thx and shortcuts to them are kept. With a filter
                    // the check is a substring test on the file's or the target's extension; a
                    // file with no extension matches no filter.
                    if ((extensions == null && Path.GetExtension(file).Equals(".scx", StringComparison.InvariantCultureIgnoreCase))
                        || (extensions == null && Path.GetExtension(file).Equals(".thx", StringComparison.InvariantCultureIgnoreCase))
                        || (extensions == null && Path.GetExtension(file).Equals(".lnk", StringComparison.InvariantCultureIgnoreCase)
                            && (Path.GetExtension(fileName).Equals(".thx", StringComparison.InvariantCultureIgnoreCase) || Path.GetExtension(fileName).Equals(".scx", StringComparison.InvariantCultureIgnoreCase)))
                        || (extensions != null && ((Path.GetExtension(file).Length > 0 && extensions.ToLower().Contains(Path.GetExtension(file).ToLower()))
                        || (Path.GetExtension(fileName).Length > 0 && extensions.ToLower().Contains(Path.GetExtension(fileName).ToLower())))))
                    {
                        // For example, with the filter "*.ssx" a file x.SSX is kept, and so is a
                        // file whose extension is .ss, because only containment is tested.
                        vetFiles.Add(file);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Hide folders we don't have access to
            }
            foreach (string folder in (string[])folders.ToArray(typeof(string)))
            {
                // Existence is checked again so that a folder removed after listing is skipped
                // rather than thrown on.
                if (Directory.Exists(folder))
                {
                    if (allowTreeStructure)
                    {
                        DirectoryEntry e = new DirectoryEntry(folder, Path.GetFileNameWithoutExtension(folder), false);
                        e.next = new List<DirectoryEntry>();
                        // The relative path gains one folder name per level; for example, "Scen"
                        // becomes "Scen\Adult".
                        ReadNextCase(e.next, folder, Path.Combine(accumulatedRelativePath, folder.Substring(Path.GetDirectoryName(folder).Length + 1)), extensions, allowTreeStructure);
                        entry.Add(e);
                    }
                    else
                    {
                        ReadNextCase(entry, folder, Path.Combine(accumulatedRelativePath, folder.Substring(Path.GetDirectoryName(folder).Length + 1)), extensions, allowTreeStructure);
                    }
                }
            }
            foreach (string file in (string[])vetFiles.ToArray(typeof(string)))
            {
                DirectoryEntry e = new DirectoryEntry(file);
                e.relativePath = accumulatedRelativePath;

                // Check for embedded db manikins.
                if (Path.HasExtension(Path.GetFileNameWithoutExtension(file)))
                {
                    // Here we have a versioned file, with .version appended to the file like pad1000.ncs.1.scm
                    // We need to remove extra ext.
                    string tempext = Path.GetExtension(Path.GetFileNameWithoutExtension(file));

                    if (!String.IsNullOrEmpty(tempext))
                    {
                        if (tempext.StartsWith("."))
                        {
                            tempext = tempext.Substring(1);
                        }
                        String instanceGuid = "";
                        if (Regex.Match(tempext, @"\b[A-F0-9]{8}(?:-[A-F0-9]{4}){3}-[A-F0-9]{12}\b", RegexOptions.IgnoreCase).Success &&
                            Simbox.Client.SimboxManager.IsSimStoreScenario(file))
                        {
                            // Its a simbox file, just inside a guid instance folder.
                            instanceGuid = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(file));
                            e = new DirectoryEntry(file, instanceGuid, true);
                            e.relativePath = accumulatedRelativePath;
                        }
                    }
                }
                entry.Add(e);
            }
        }

        public string GetTempDebriefFolder()
        {
            // Lives under the client folder, so it needs Init and a connection, and the folder is
            // created when missing.
            string path = Path.Combine(GetClientFolder(), DEBRIEF_DIRECTORY);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        private string GetAppDataFolder()
        {
            // Resolves the roaming ApplicationData folder and creates it if it is absent.
            string myDocuementsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(myDocuementsFolderPath))
            {
                Directory.CreateDirectory(myDocuementsFolderPath);
            }
            return myDocuementsFolderPath;
        }

        /// <summary>
        /// To be used only for server-side data that doesnt persist outside current session
        /// Currently logging (And adverse events...)
        /// </summary>
        /// <returns></returns>
        private string GetTempFolder()
        {
            // The path has the form %TEMP%\SimSW\<server>\<clientId> and is created on demand. It
            // throws when no server is connected or clientId is null.
            string tempFolderPath = Path.Combine(Path.GetTempPath(), SIMSW_FOLDER_NAME, GetServerFolderName(), clientId);
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }
            return tempFolderPath;
        }

        public string GetClientFolder()
        {
            // The path has the form <AppData>\SimSW\<server>\<clientId>, so each server and client
            // pair gets its own folder. It has the same preconditions as GetTempFolder.
            string userSimswFolder = Path.Combine(GetAppDataFolder(), SIMSW_FOLDER_NAME, GetServerFolderName(), clientId);
            if (!Directory.Exists(userSimswFolder))
            {
                Directory.CreateDirectory(userSimswFolder);
            }
            return userSimswFolder;
        }

        /// <summary>
        /// Gets folder where session-specific things are stored for restarts
        /// </summary>
        /// <returns></returns>
        public string GetCurrentSessionFolder()
        {
            // The session folder sits under the client folder and is created on demand, so session
            // files from different servers and clients stay apart.
            string sessionFolderpath = Path.Combine(GetClientFolder(), SessionFolder);
            if (!Directory.Exists(sessionFolderpath))
            {
                Directory.CreateDirectory(sessionFolderpath);
            }
            return sessionFolderpath;
        }

        public string GetSafeTempFolder()
        {
            // A Temp subfolder of the per-client temp folder, created if missing.
            string tempWorkFolderPath = Path.Combine(GetTempFolder(), TMPWORK_DIRECTORY);
            if (!Directory.Exists(tempWorkFolderPath))
            {
                Directory.CreateDirectory(tempWorkFolderPath);
            }
            return tempWorkFolderPath;
        }


        public string GetUnpackedScenarioFolder()
        {
            // Unlike its sibling folders, this one is not created here; callers must create it
            // before writing into it.
            return Path.Combine(GetClientFolder(), UNPACKED_SCENARIO_DIRECTORY);
        }

        public string GetSupportDocumentsFolder()
        {
            return Path.Combine(GetUnpackedScenarioFolder(), SUPPORT_DOCUMENTS_FOLDER);
        }

        public string GetSummaryFileName()
        {
            return "Summary.xml";
        }

        public string GetPlaybackFileName()
        {
            return "Playback.xml";
        }

        public string GetCaseSelectionFile(bool isScenarioMode, string mode)
        {
            if (isScenarioMode)
            {
                // The mode string is placed inside the file name; for example, mode "x" gives
                // startScenarioPreferences.x.xml. Outside scenario mode the theme file name is
                // always used.
                return Path.Combine(GetLocalUserDirectory(), @"startScenarioPreferences." + mode + ".xml");
            }
            else
            {
                return Path.Combine(GetLocalUserDirectory(), @"startScenarioPreferences.theme.xml");
            }
        }

        public string GetPatientCaseHandlerEditoFolder()
        {
            return FindDirectory("ScenarioHandlerEditor");
        }

        public string GetTrendEditorFolder()
        {
            return FindDirectory("TrendEditor");
        }

        public string GetPatientMonitorAppFolder()
        {
            // Removes a trailing debug or release segment, which decides the mode, then climbs two
            // levels with ..\..\ and appends the monitor application folder and mode. The ..
            // segments are left in the result, it ends with a backslash, and its existence is not
            // checked.
            string path = System.Windows.Forms.Application.StartupPath;
            string mode = "release";
            if (path.EndsWith("debug", StringComparison.InvariantCultureIgnoreCase))
            {
                path = path.Substring(0, path.Length - "/debug".Length);
                mode = "debug";
            }
            if (path.EndsWith("release", StringComparison.InvariantCultureIgnoreCase))
            {
                path = path.Substring(0, path.Length - "/release".Length);
            }
            path = path + @"\..\..\lleap-patientmonitor-application\PatientMonitorApp\" + mode + @"\";
            return path;
        }

        public string GetDefaultScenariosFolder()
        {
            // Resolves to userdata\default\scenarios under whichever userdata folder FindDirectory
            // finds first.
            return Path.Combine(FindDirectory(USERDATA_DIRECTORY), "default", mSimManScenarios);
        }

        public string GetCommonFilesFolder()
        {
            return FindDirectory("Common files");
        }

        public string GetDrugAliasFolder()
        {
            return Path.Combine(GetCommonFilesFolder(), "drugaliases");
        }

        public bool IsSimDesignerInstalled()
        {
            // This is true whenever the registry key exists, even without a Path value, because
            // GetValue then returns the "" default rather than null.
            return GetSimDesignerPath() != null;
        }

        public string GetSimDesignerPath()
        {

            try
            {
                object simdesignerpath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + FileLocationManager.ResourceSimDesignerKey, "Path", "");
                if (simdesignerpath == null) { return null; }
                return simdesignerpath.ToString();
            }
            catch (Exception)
            {
            }
            return null;
        }

        public string GetSimulationSetupAssistantPath()
        {

            try
            {
                // Any failure while looking up the installation, such as a missing entry, yields
                // null.
                return InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.SimSWSetup).InstallPath;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Determine if current Windows profile is considered "Roaming". If a remote server
        /// path contains $ it is considered roaming concept in the enterprise.
        /// </summary>
        /// <returns></returns>
        public static bool HasRoamingProfile()
        {
            bool hasRoamingProfile = false;

            // First check for specialized profile folders
            string simswDir = SHGetFolderPath(FOLDERID_Documents, KnownFolderFlag.None);
            // The first call gets the current Documents path. This call asks for the default,
            // unredirected location, so the two differ when Documents has been redirected.
            string localSimSwDir = SHGetFolderPath(FOLDERID_Documents, KnownFolderFlag.NO_ALIAS | KnownFolderFlag.DEFAULT_PATH |
                KnownFolderFlag.NOT_PARENT_RELATIVE);

            if (simswDir != localSimSwDir)
            {
                if (simswDir.StartsWith(@"\\") || simswDir.Contains(@"$\"))
                {
                    hasRoamingProfile = true;
                }
            }

            return hasRoamingProfile;
        }

        private static string SHGetFolderPath(Guid folder, KnownFolderFlag flags)
        {
            IntPtr ptr;
            SHGetKnownFolderPath(folder, (UInt32)flags, IntPtr.Zero, out ptr);

            // The native string is copied into a managed string before FreeCoTaskMem releases the
            // buffer, so these two steps must stay in this order.
            string result = Marshal.PtrToStringUni(ptr);
            Marshal.FreeCoTaskMem(ptr);

            return result;
        }

        /// <summary>
        /// Returns a path in the system temp folder with the same file name, deleting any existing
        /// file there. If the delete fails, for example because the file is in use, a counter
        /// suffix is used and increased until the name is free.
        /// </summary>
        public static String GetTempName(String fileName)
        {
            string tempFolder = Path.GetTempPath();

            // strip out filename from input parameter
            string filePart = Path.GetFileName(fileName);
            string filePartWithoutExt = Path.GetFileNameWithoutExtension(filePart);
            string filePartExt = Path.GetExtension(filePart);

            string tempFile = Path.Combine(tempFolder, filePart);

            bool validTempFile = false;
            while (!validTempFile)
            {
                try
                {
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                    validTempFile = true;
                }
                catch
                {
                    // if file is in use - append a "(<counter>)" to end of file name
                    int count = 1;
                    // Tracing report.pdf while locked: first report(0).pdf; if that exists, the
                    // (0) is replaced with (1), then (2), and so on. A name that already ends in
                    // (n), such as a(3).txt, restarts at a(1).txt.
                    while (File.Exists(tempFile))
                    {
                        if (!Regex.IsMatch(filePartWithoutExt, @"\(\d+\)$"))
                        {
                            // add a (0) to the end of the nickname
                            filePartWithoutExt = String.Format("{0}(0)", filePartWithoutExt);
                        }
                        else
                        {
                            // replace the trailing (x) with the next counter
                            filePartWithoutExt = Regex.Replace(filePartWithoutExt, @"\(\d+\)$", String.Format("({0})", count));
                            count++;
                        }
                        // re-add file extension
                        tempFile = Path.Combine(tempFolder, filePartWithoutExt + filePartExt);
                    }
                }
            }

            return tempFile;
        }

        public string GetDataFolder()
        {
            // Comes from the IBaseFolders configuration built in the constructor.
            return baseFolders.DataFolder;
        }
    }
}
