/*
 * Tracks the running profile file, keeps it in step with a server string parameter naming the
 * active profile, starts the external profile editor, and converts measurement values into units
 * chosen on the server. A single instance comes from get(). Its constructor takes the path stored
 * in default_profile.txt, or else the "profile" app setting under the local profile directory.
 * Server calls depend on ConnectionObtained having created the mirror parameter, and are skipped
 * before that. Each unit getter reads an integer setting through NetClientManager.easyGetInt on
 * every call.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Text;
using NetClientLib;

namespace ObsaVex
{
	public class ProfileManager
	{
        private static ProfileManager mInstance = null;
        /// <summary>
        /// Static, so the path belongs to the class rather than to the instance. GetDefaultProfile
        /// and SelectProfileOnServer write it directly, bypassing the setter.
        /// </summary>
        private static string runningProfileWithPath = "";
        private const string profileInfoFile = "default_profile.txt";
		private NetParamLibCS.ParameterDocValue<string> mActiveProfileDoc;
        private const string PROFILE_EDITOR_FILENAME = "ProfileEditor.exe";
        private DateTime lastWriteOfProfileInfoFile = DateTime.MinValue;

        /** Singleton access **/
        private ProfileManager() {
            try
            {
                // The return value is discarded: the call matters only because it sets
                // runningProfileWithPath when the info file names an existing file.
                GetDefaultProfile();

                if (RunningProfileWithPath == "")
                {
                    string profilePath = FolderManager.Get().GetLocalProfileDirectory();
                    string profileName = ConfigurationManager.AppSettings["profile"];
                    string defaultProfileWithPath = Path.Combine(profilePath, profileName);
                    // mInstance is still null while the constructor runs, so this setter call only
                    // stores the path and sends nothing to the server.
                    RunningProfileWithPath = defaultProfileWithPath;
                }
            }
            catch (Exception e)
            {
                // Errors are shown to the user, and the instance is still created, possibly with
                // an empty path.
                MessageBox.Show("Exception during creation of ProfileManager: " + e.ToString());
            }
        }

				
		/**
		 * Profile names do not have extension
		 */ 
        public static ProfileManager get() 
        {
            // Created lazily on first call, and the same object is returned afterwards.
            if (mInstance == null) 
                    mInstance = new ProfileManager();

            return mInstance;
        }

		public string ProfileExtension {
			get { return FolderManager.profilesExt; }
		}

		public string HardwareConfigFileName
		{
			get { return "hardware.cfg"; }
		}

        public string RunningProfile
        {
            get
            {
                return Path.GetFileName(RunningProfileWithPath);
            }
        }

        public string RunningProfilePath
        {
            get
            {
                return Path.GetDirectoryName(RunningProfileWithPath);
            }
        }

        public string RunningProfileWithPath
        {
            get
            {
                return runningProfileWithPath;
            }
            set
            {
                if (value != null && value != "" && value != runningProfileWithPath && mInstance!=null)
                    ProfileManager.get().SelectProfileOnServer(value);
                ProfileManager.runningProfileWithPath = value;
            }
		}

		public void ConnectionObtained(INetClient initializedNetClient) 
		{
			NetClientLib.ParameterMaker maker = ParameterMaker.sGet();
			// The cast requires the mirror to come back as a string value parameter. A null result
			// would fail at AddValueListener on the next line.
			mActiveProfileDoc = (NetParamLibCS.ParameterDocValue<string>)maker.createServerMirrorParameter(SessionManager.ParameterListName, "SAPS_activeProfileId", NetParamLibCS.ParameterType.PT_STRING, NetParamLibCS.SendBehavior.SENDBEHAVIOUR_IGNORE);
			// Every change of the server's active profile clears the client profile caches through
			// OnProfileChanged.
			mActiveProfileDoc.AddValueListener(OnProfileChanged);
		}

		protected void OnProfileChanged(System.Object sender, System.EventArgs args) 
		{
			NetClientLib.NetClientManager.sGet().clearProfileCaches();
		}

        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("ObsaVex.ClientWarnings", System.Reflection.Assembly.GetExecutingAssembly());

        public bool FileExists(string profileName)
        {
            // profileName must carry its extension, because it is joined as-is to the running
            // profile's directory.
            return File.Exists(RunningProfilePath + Path.DirectorySeparatorChar + profileName);
        }


        /// <summary>
        /// The first line of the info file is taken as a full path. It is stored only if that file
        /// exists, and ReadLine on an empty file gives null, which File.Exists reports as false.
        /// Otherwise the app-setting path is returned without being stored. FileShare.None makes
        /// the open fail if the file is held elsewhere, and that exception propagates.
        /// </summary>
        public string GetDefaultProfile()
        {
            string defaultProfileDir = FolderManager.Get().GetLocalProfileDirectory();
            string fullFileName = defaultProfileDir + Path.DirectorySeparatorChar + profileInfoFile;
            if (File.Exists(fullFileName)) { 
                using (FileStream fs = new FileStream(fullFileName, FileMode.Open, FileAccess.Read, FileShare.None)) {
                    using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.Default)) {
                        string fullFilePathName = sr.ReadLine();
                        if (File.Exists(fullFilePathName)) {
                            runningProfileWithPath = fullFilePathName;
                            return fullFilePathName;
                        }
                    }
                }
            }

	        return defaultProfileDir + Path.DirectorySeparatorChar + ConfigurationManager.AppSettings["profile"];
        }

        /// <summary>
        /// The extension is appended, and the file is placed in the running profile's directory,
        /// not the local profile directory. For example, "icu" with a running profile in C:\p
        /// writes C:\p\icu plus profilesExt. The info file is overwritten, and failures are
        /// reported rather than thrown.
        /// </summary>
        public void SetDefaultProfile(string profileName)
        {
            string defaultProfileDir = FolderManager.Get().GetLocalProfileDirectory();
            string fullFileName = defaultProfileDir + Path.DirectorySeparatorChar + profileInfoFile;
            profileName = profileName + ProfileExtension;
            try
            {
                using (StreamWriter sw = new StreamWriter(fullFileName, false, System.Text.Encoding.Default))
                {
                    sw.WriteLine(RunningProfilePath + Path.DirectorySeparatorChar + profileName);
                }
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e,"An exception occurred when trying to write default profile info file");
            }
        }

        /// <summary>
        /// Downloads the server's active profile into a read-only local copy named
        /// currently_used_profile. A non-master client opens the editor on that copy, while the
        /// master client opens it on the running path. The editor is started without waiting for it
        /// to finish.
        /// </summary>
        public bool OpenProfileEditor(string args="")
        {
            string sRunningProfile = RunningProfileWithPath;
            
            string runningProfileOnServer = GetProfileNameOnServer();

            string runningProfileRelativeServer = FolderManager.Get().MakeRelativeServerPath(runningProfileOnServer);
            
            //We need to copy the profile anyway! Because we are forced to overwrite it when it has been updated.
            string localCopyOfProfile = (FolderManager.Get().GetLocalProfileDirectory()) + Path.DirectorySeparatorChar + "currently_used_profile" + ProfileExtension;
            // An empty server name, for example before ConnectionObtained, skips the download, so
            // the editor opens the local running path.
            if (runningProfileOnServer.Length > 0)
            {
                //Copy server profile to local file
                try
                {
                    if (File.Exists(localCopyOfProfile))
                    {
                        FileInfo fileinfo = new FileInfo(localCopyOfProfile);
                        // The read-only flag set by an earlier run is cleared first, because
                        // File.Delete fails on read-only files.
                        fileinfo.IsReadOnly = false;
                        File.Delete(localCopyOfProfile);
                    }
                    // A failed download is reported by the catch below. A non-master client still
                    // points the editor at the copy's path afterwards.
                    if (!NetClientManager.sGet().downloadFileAndWait(runningProfileRelativeServer, localCopyOfProfile))
                        throw new Exception("Failed to download profile");
                    FileInfo fileinfo2 = new FileInfo(localCopyOfProfile);
                    // Marked read-only so the editor cannot save changes into the downloaded copy.
                    fileinfo2.IsReadOnly = true;
                }
                catch (Exception e)
                {
                    NetDataLib.ClientWarningManager.get().reportException(e,"An exception occurred when trying to copy currently running profile");
                }

                if (!SessionManager.@get().isMasterClient())
                {
                    sRunningProfile = localCopyOfProfile;
                }
            }

            try
            {
                string dir = FolderManager.Get().GetProfileEditorDirectory();
                string profileEditorName = dir + Path.DirectorySeparatorChar + PROFILE_EDITOR_FILENAME;
                string lang="lang:" + SapsCommonResources.Translator.SpecificLocale;
                // Paths are quoted so spaces survive. For example: lang:<locale>
                // "file:C:\p\a<ext>" "<old dir>" "copy:<profile dir>", followed by any extra args.
                string arguments = lang + " \"file:" + sRunningProfile + "\"";
                //Initial profile directory (ignored if loading a profile)
                arguments += " \"" + FolderManager.Get().GetLocalOldProfileDirectory() + "\"";
                //Copy profiles to the profile directory.
                arguments += " \"copy:" + FolderManager.Get().GetLocalProfileDirectory() + "\"";
                if(!string.IsNullOrEmpty(args))
                {
                    arguments += " " + args;
                }
                Process proc = new Process();
                proc.StartInfo.FileName = profileEditorName;
                proc.StartInfo.Arguments = arguments;
                // True means only that the process started; the editor's own outcome is not
                // observed.
                proc.Start();

                
                return true;
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
                return false;
            }
            
		}


		/// <summary>
		/// Gives the server's active profile file name, or an empty string before
		/// ConnectionObtained.
		/// </summary>
		public string GetProfileNameOnServer() 
		{
			if (mActiveProfileDoc != null) 
			{
				return mActiveProfileDoc.paramValue;
			}
			return "";
		}
        
		/// <summary>
		/// Does nothing before ConnectionObtained. A name that does not start with the local
		/// profile directory (compared case-sensitively) is joined to it. The stored path keeps the
		/// caller's form without an added extension. For example, "icu" is stored as
		/// &lt;dir&gt;\icu, &lt;dir&gt;\icu plus profilesExt is uploaded, and that file name is
		/// published.
		/// </summary>
		public void SelectProfileOnServer(string RunningProfileWithOrWithOutPath)
        {
            if (mActiveProfileDoc != null)
            {
                    string runningProfileWithPath = RunningProfileWithOrWithOutPath;
                    if (!RunningProfileWithOrWithOutPath.StartsWith(FolderManager.Get().GetLocalProfileDirectory(), StringComparison.InvariantCulture))
                            runningProfileWithPath = Path.Combine(FolderManager.Get().GetLocalProfileDirectory(), RunningProfileWithOrWithOutPath);
                    ProfileManager.runningProfileWithPath = runningProfileWithPath;

                    // make sure the selected profile has the right extension
                    if (!runningProfileWithPath.EndsWith(FolderManager.profilesExt, StringComparison.InvariantCulture))
                        runningProfileWithPath += FolderManager.profilesExt;

                    // Comparing file names including the extension means reselecting the current
                    // server profile uploads nothing.
                    if (mActiveProfileDoc.paramValue != Path.GetFileName(runningProfileWithPath))
                    {
                        NetClientLib.NetClientManager.sGet().clearProfileCaches();

                        // get the remote path on the server for this file
                        string remotePath = FolderManager.Get().MakeRelativeServerPath(runningProfileWithPath);
                        // The upload completes before the name is published, so the server has the
                        // file when listeners react to the new value.
                        NetClientLib.NetClientManager.sGet().uploadFileAndWait(runningProfileWithPath, remotePath);

						mActiveProfileDoc.paramValue = Path.GetFileName(runningProfileWithPath);
					}
            }
        }

        public enum TemperatureUnit
        {
            Celsius = 0,
            Farenheit = 1
        }

        public TemperatureUnit GetTemperatureUnit()
        {
            // The integer is cast without a check, so an unknown value reaches the switch defaults
            // below.
            return (TemperatureUnit)NetClientManager.sGet().easyGetInt("temperatureUnit");
        }
        
        public string GetTemperatureUnitName()
        {
            // Any value other than Fahrenheit, unknown ones included, is labelled as Celsius.
            if (GetTemperatureUnit() == TemperatureUnit.Farenheit)
                return "°F";
            else
                return "°C";
        }

        public double ConvertTemperature(double celcius)
        {
            // Rounding goes through decimal to one place, using Math.Round's default to-even rule
            // at midpoints. For example, 37 in Fahrenheit gives 37*9/5+32 = 98.6. NaN or infinite
            // input throws OverflowException at the decimal cast. An unknown unit returns the
            // input unrounded.
            switch (GetTemperatureUnit())
            {
                case TemperatureUnit.Celsius: return (double)Math.Round((decimal)celcius, 1);
                case TemperatureUnit.Farenheit: return (double)Math.Round((decimal)(celcius * 9.0 / 5.0 + 32), 1);
                default: return celcius;
            }
        }

        public enum ICPUnit
        {
            mmHg = 1,
            cmH2O = 2
        }

        public ICPUnit GetICPUnit()
        {
            // The setting is cast without a check, and ICPUnit has no member for 0.
            return (ICPUnit)NetClientManager.sGet().easyGetInt("icpUnit");
        }

        public string GetICPUnitName()
        {
            // Everything other than mmHg, including 0 and unknown values, is labelled cmH2O.
            if (GetICPUnit() == ICPUnit.mmHg)
                return "mmHg";
            else
                return "cmH2O";
        }

        public double ConvertICP(double baseValue)
        {

            // Input is in mmHg and rounded to whole units. For example, 10 mmHg in cmH2O is
            // 10/0.735559 ≈ 13.6, which rounds to 14. An unknown unit returns the input unrounded.
            switch (GetICPUnit())
            {
                case ICPUnit.mmHg: return (double)Math.Round((decimal)baseValue, 0);
                case ICPUnit.cmH2O: return (double)Math.Round((decimal)(baseValue / 0.735559), 0);
                default: return baseValue;
            }
        }

        public enum CO2Unit
        {
            percent = 1, //0-21%
            mmHg = 2, // 0-150mmHg
            kPa = 3  // 0-20kPa
        }

        public CO2Unit GetCO2Unit()
        {
            return (CO2Unit)NetClientManager.sGet().easyGetInt("capnometerUnit");
        }

        public string GetCO2UnitName()
        {
            // Unknown values fall through to the percent label after the switch.
            switch (GetCO2Unit())
            {
                case CO2Unit.kPa: return "kPa";
                case CO2Unit.mmHg: return "mmHg";
                case CO2Unit.percent: return "%";
            }
            return "%"; // Catch
        }

        public double ConvertCO2(double baseValue)
        {
            // Input is in mmHg and scaled linearly so that 150 mmHg maps to 20 kPa or 21 %. For
            // example, 40 mmHg gives 5.3 kPa or 5.6 %, each rounded to one place.
            switch (GetCO2Unit())
            {
                case CO2Unit.mmHg: return (double)Math.Round((decimal)baseValue, 1);
                case CO2Unit.kPa: return (double)Math.Round((decimal)(baseValue * 20 / 150), 1);
                case CO2Unit.percent: return (double)Math.Round((decimal)(baseValue * 21 / 150), 1);
                default: return baseValue;
            }
        }

        public enum WeightUnit
        {
            kg = 0,
            lb = 1
        }

        public WeightUnit GetWeightUnit()
        {
            return (WeightUnit)NetClientManager.sGet().easyGetInt("weightUnit");
        }

        public string GetWeightUnitName()
        {
            // Unknown values are labelled kg.
            switch (GetWeightUnit())
            {
                case WeightUnit.kg: return "kg";
                case WeightUnit.lb: return "lb";
                default: return "kg";
            }
        }

        public double ConvertWeight(double baseValue)
        {
            // Input is in kg. For example, 70 kg in lb is 70*2.20462 = 154.3234, which rounds to
            // 154.3.
            switch (GetWeightUnit())
            {
                case WeightUnit.kg: return (double)Math.Round((decimal)baseValue, 1);
                case WeightUnit.lb: return (double)Math.Round((decimal)(baseValue * 2.20462), 1);
                default: return baseValue;
            }
        }
    }
}
