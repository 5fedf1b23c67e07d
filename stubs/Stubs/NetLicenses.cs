// Stand-in for NetLicenses, the licence store of this machine: plain stand-in that always refuses.
// It holds no licence keys, so no package is activated and there is nothing to merge.
using System;

namespace NetLicenses
{
    public enum Package
    {
        BasicIA,
        Educator
    }

    /// <summary>One registered licence key.</summary>
    public class LicenseInfo
    {
        public Package packageId;
        public string key;
        public bool activated;
        public bool deleted;
        public bool validMachine;
        public int daysRemaining;
    }

    public class Licenses
    {
        private static readonly Licenses instance = new Licenses();

        public static Licenses get()
        {
            return instance;
        }

        public void load()
        {
        }

        public LicenseInfo[] allPackages()
        {
            return new LicenseInfo[0];
        }

        public bool isActivated(Package package)
        {
            return false;
        }

        public Package[] acquirablePackages()
        {
            return new Package[0];
        }

        public bool isPackageHidden(Package package)
        {
            return false;
        }

        public string packageToString(Package package)
        {
            return package.ToString();
        }

        public string getLicenseKeys(Package package)
        {
            return "";
        }

        public bool needNewPackagesMerge()
        {
            return false;
        }

        public Guid getMachineId()
        {
            return Guid.Empty;
        }

        public string getFormattedLicenseString()
        {
            return "";
        }

        public string getPackageNameFromFileName(string fileName)
        {
            return "";
        }
    }
}
