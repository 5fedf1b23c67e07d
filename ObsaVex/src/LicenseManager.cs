/*
 * Decides which application features and content the installed licences unlock. An instance loads
 * the licence store, derives flags from activated packages and wraps them in LicenseFeatures. It
 * rebuilds them whenever licence information is requested or the external licence tool exits.
 * Static methods check whether a scenario file or patient case may run, trying several licence
 * schemes in turn. They use a formatted licence string that stays cached across calls until a
 * state refresh clears it. A constructor flag enables a domain-membership check that grants all
 * features on matching machines.
 */
using System;
using System.Threading;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.Collections.Generic;
using NetLicenses;
using NetDataLib;
using Simbox.Client;
using CryptoAdapterNS;



namespace ObsaVex
{
    public class LicenseManager
    {
        /// <summary>
        /// Any failure while loading licences or computing state shows a message, waits five
        /// seconds and ends the process with exit code 0, so the constructor never returns a
        /// half-built instance.
        /// </summary>
        public LicenseManager(bool enableZalrevelDomain)
        {
            try
            {
                this.enableZalrevelDomain = enableZalrevelDomain;
                licenses = Licenses.get();
                UpdateLicenseState();                

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error reading device id");
                // It seems that in some cases we cannot read the device id
                MessageBox.Show("Error reading device id.\r\n" +
                    "This may be because hardware has changed too much.\r\n" +
                    "Please reinstall application and register new licenses. \r\n" +
                    "Application will now quit.");

                Thread.Sleep(5000); // 5 seconds
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Reports None until licence state has been computed.
        /// </summary>
        public LicenseType LicenseType
        {
            get 
            {
                if (licenseFeatures == null)
                {
                    return LicenseType.None;
                }
                else
                {
                    return licenseFeatures.LicenseType;
                }
            }        
        }

        public bool HasFeature(FeatureEnum feature)
        {
            if (licenseFeatures == null)
            {
                return false;
            }
            return licenseFeatures.HasFeature(feature);
        }

        public bool IsZalrevelDomainEnabled
        {
            get
            {
                return enableZalrevelDomain;
            }
        }

        public String GetMachineId()
        {
            return licenses.getMachineId().ToString();
        }

        private LicenseFeatures licenseFeatures;
        private Licenses licenses;    
        private bool enableZalrevelDomain;

        /// <summary>
        /// Refreshes state first, then lists each acquirable package once, skipping hidden ones,
        /// one per line, as the package text followed by its registered keys. An empty package
        /// array gives a fixed message. If every package is hidden or repeated, the result is an
        /// empty string.
        /// </summary>
        public string GetLicenseInformation()
        {
            UpdateLicenseState();
            Package[] packages = licenses.acquirablePackages();
            List<Package> alreadyShown = new List<Package>();
            if (packages.Length == 0)
                return "No licenses found.";
            string s = "";
            foreach (Package p in packages)
            {
                if (alreadyShown.IndexOf(p) == -1 && !licenses.isPackageHidden(p))
                {
                    if (s.Length > 0) s += "\n";
                    s += licenses.packageToString(p) + " - " +
                        "Registered key(s): " + licenses.getLicenseKeys(p);
                    alreadyShown.Add(p);
                }
            }
            return s;
        }

        public bool NeedNewPackagesMerge()
        {
            return licenses.needNewPackagesMerge();
        }

        // Set waitForExit to false if the user should be able to go on without
        // first registering the license 
        //
        public void OpenLicenseManagerApplication(bool waitForExit, bool mergeOnly)
        {
            FolderManager fm = FolderManager.Get();

            // Tries LicenseManager.exe in the licence manager folder first, then its bin\Release
            // subfolder. If neither exists, the user is told and nothing starts.
            String licenseManagerPath = fm.GetLicenseManagerDirectory();
            string fileName = Path.Combine(licenseManagerPath, "LicenseManager.exe");

            if (!File.Exists(fileName))
            {
                fileName = Path.Combine(licenseManagerPath, @"bin\Release\LicenseManager.exe");

                if (! File.Exists(fileName))
                {
                    System.Windows.Forms.MessageBox.Show("Unable to start program '" + fileName + "'");
                    return;
                }
            }

            try
            {

                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = fileName;

                // The product argument depends on which host executable is running; other hosts
                // start the tool with no arguments.
                if (Application.ExecutablePath.EndsWith("InstructorApplication.exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    p.StartInfo.Arguments = "product=UIA lang= ";
                }
                else if (Application.ExecutablePath.EndsWith("PatientMonitorApplication.exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    p.StartInfo.Arguments = "product=PatientMonitor lang= ";
                }

                // Exited fires only when EnableRaisingEvents is set. Its handler reloads licence
                // state once the tool closes, whether or not the caller waits.
                p.EnableRaisingEvents = true;
                p.Exited += LicenseManagerApplication_Exited;
                if (mergeOnly)
                {
                    // This replaces any product argument set above rather than adding to it.
                    p.StartInfo.Arguments = "-mergeonly";
                }
                p.Start();
                if (waitForExit)
                {
                    // Blocks the calling thread until the tool exits.
                    p.WaitForExit();                                        
                }
            }
            catch (Exception e)
            {
                // Start failures are shown to the user rather than thrown.
                MessageBox.Show(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// With no SynchronizingObject set, Process.Exited raises this on a thread-pool thread.
        /// </summary>
        private void LicenseManagerApplication_Exited(object sender, EventArgs e)
        {
            UpdateLicenseState();
        }

        /// <summary>
        /// Lists keys that are neither activated nor deleted, leaving out any whose package already
        /// has another usable entry. For example, a package with one unactivated key and one valid
        /// activated key contributes nothing.
        /// </summary>
        public List<string> GetNotActivatedLicenses()
        {
            List<string> notActivated = new List<string>();
            foreach (LicenseInfo info in licenses.allPackages())
            {
                if (!info.activated && !info.deleted && !IsPackageActive(info.packageId))
                {
                    notActivated.Add(licenses.packageToString(info.packageId) + " - " + info.key);
                }
            }
            return notActivated;
        }

        private bool IsPackageActive(Package aPackage)
        {
            // are there a pack that is valid?
            foreach (LicenseInfo info in licenses.allPackages())
            {
                if (info.packageId.Equals(aPackage))
                {
                    // Usable means activated, not deleted, bound to this machine and with at least
                    // one day left.
                    if (info.validMachine && info.daysRemaining > 0 && info.activated && !info.deleted)
                        return true;
                }
            }
            return false;
        }

        private static Guid GetNTDomainGuid(string domainName)
        {
            // Backslashes and single quotes are escaped so the name fits inside the quoted WQL
            // string literal; null is treated as an empty name.
            string escapedDomainName = (domainName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectSearcher ms = new ManagementObjectSearcher(String.Format("SELECT DomainGuid FROM Win32_NTDomain where DomainName = '{0}'", escapedDomainName));
            // Returns the GUID of the first matching domain entry, or Guid.Empty if the query
            // finds none.
            foreach (ManagementObject mo in ms.Get())
            {
                return new Guid(Convert.ToString(mo.Properties["DomainGuid"].Value));
            }
            return Guid.Empty;
        }

        private void UpdateLicenseState()
        {
            bool hasBasicIaFeatures = false;
            bool hasFullIaFeatures = false;
            bool hasCTGFeatures = false;
            bool hasPatientMonitorLinkBoxFeatures = false;

            licenses.load();

            licenses.allPackages();

            // Activation of BasicIA and Educator decides the two tiers, and CTG follows either
            // one.
            hasBasicIaFeatures = licenses.isActivated(Package.BasicIA);
            hasFullIaFeatures = licenses.isActivated(Package.Educator);
            hasCTGFeatures = hasBasicIaFeatures || hasFullIaFeatures;
            hasPatientMonitorLinkBoxFeatures = true;

            bool isZalrevelWorldInstructorComputer = System.Environment.UserDomainName == "EXAMPLEDOM";
            bool isInstructorApp = Application.ExecutablePath.EndsWith("InstructorApplication.exe", StringComparison.InvariantCultureIgnoreCase);
            // The override needs the constructor flag, the current user's domain name and a
            // matching domain GUID from WMI. The GUID query runs only when the feature flag
            // checked for the running application is false.
            if (enableZalrevelDomain && isZalrevelWorldInstructorComputer)
            {
                //-----
                // Zalrevel World is indicated by being in the company domain.
                // This is not secure, but should be good enough.
                //
                // Only give this privilege if we are connected to the company domain
                if ((isInstructorApp && !hasFullIaFeatures) || (!isInstructorApp && !hasPatientMonitorLinkBoxFeatures))
                {
                    if (GetNTDomainGuid("EXAMPLEDOM") == new System.Guid("{93b4f3ef-e346-465b-9ef6-1eea8e4ad2c3}"))
                    {
                        hasBasicIaFeatures = true;
                        hasFullIaFeatures = true;
                        hasCTGFeatures = true;
                        hasPatientMonitorLinkBoxFeatures = true;
                    }
                }
            }


            // A new LicenseFeatures replaces the old one, so HasFeature and LicenseType reflect
            // only the latest load.
            licenseFeatures = new LicenseFeatures(
                hasBasicIaFeatures,
                hasFullIaFeatures,
                hasCTGFeatures,
                hasPatientMonitorLinkBoxFeatures
                );


            // Clears the cache so the next FormattedLicenseString read picks up the reloaded
            // licences.
            ResetFormattedLicenseString();
        }


        /// <summary>
        /// Shared by all instances; an empty string means the value has not been fetched yet.
        /// </summary>
        static private String formattedLicenseString = "";

        public static String FormattedLicenseString
        {
            get
            {
                // An empty result from the store is not cached, so it is fetched again on every
                // read.
                if (String.IsNullOrEmpty(formattedLicenseString))
                {
                    formattedLicenseString = Licenses.get().getFormattedLicenseString();
                }
                return formattedLicenseString;
            }
        }

        public static void ResetFormattedLicenseString()
        {
            formattedLicenseString = "";
        }


        // static methods

        public static bool HasLicenseForScenario(String file, Simbox.Client.ILicenseChecker simstore2020LicenseChecker)
        {
            // Checks run in this order: the simbox scheme, then the optional external checker,
            // then the CryptoAdapter match on the formatted licence string. The first success
            // returns true.
            Result res = SimboxManager.CheckLicense(file);
            if (res == Result.Success)
            {
                // A valid simbox style license! Execution OK.
                return true;
            }
            else if (res == Result.NotLicensed)
            {
                // Encrypted scenario, execution is OK!
                return true;
            }

            // Check other style of licenses
            if (simstore2020LicenseChecker != null && simstore2020LicenseChecker.IsLicenseValid(file))
            {
                return true;
            }

            // Otherwise if there is no license, it may still be ok
            var licensesuccess = CA.IsAllowedToExecute(file, LicenseManager.FormattedLicenseString);

            if (licensesuccess)
            {
                // old style of license!
                return true;
            }

            return false;
        }


        public static bool HasLicenseForPatient(String licenseDescription, String patientId, Simbox.Client.ILicenseChecker simstore2020LicenseChecker)
        {
            // Files without license description are always ok
            if (licenseDescription == "")    
                return true;

            // Old style of license!
            if (CA.TryMatchLicenses(LicenseManager.FormattedLicenseString, licenseDescription))
            {
                return true;
            }

            // Check new simbox style licenses    
            if (SimboxManager.CheckPatientCaseLicense(patientId))
            {
                return true;
            }
            // Check other style of licenses
            if (simstore2020LicenseChecker != null && simstore2020LicenseChecker.IsLicenseValid(patientId))
            {
                return true;
            }

            return false;
        }


        public static bool IsEncrypted(string filename)
        {
            return CA.IsEncrypted(filename);
        }

        public static string GetPackageNameFromFileName(string fileName)
        {
            return Licenses.get().getPackageNameFromFileName(fileName);
        }
        /// <summary>
        /// One CryptoAdapter serves all static licence checks.
        /// </summary>
        private static CryptoAdapter CA = new CryptoAdapter();
    }
}
