using System;
using System.IO;
using Microsoft.Win32;

namespace UnifiedTools
{
    /// <summary>
    /// Finds the maker's installed products through their registry keys
    /// (HKEY_LOCAL_MACHINE\Software\Zalrevel Medical\&lt;product&gt;).
    /// </summary>
    public class InstallationManager
    {
        public enum InstallationEnum
        {
            SimSWSetup,
            CES_APPLICATION,
            NetClientPackage,
            ScenarioCloud,
            InstallationLlead,
            Simdesigner,
        }

        static InstallationManager instance;

        public static InstallationManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new InstallationManager();
                return instance;
            }
        }

        /// <summary>
        /// The product's registry key: SimDesigner and the instructor application use the keys FileLocationManager
        /// reads; the others are named after the product.
        /// </summary>
        public InstallationProductInfo GetInstallation(InstallationEnum product)
        {
            switch (product)
            {
                case InstallationEnum.Simdesigner:
                    return new InstallationProductInfo(FileLocationManager.ResourceSimDesignerKey);
                case InstallationEnum.NetClientPackage:
                    return new InstallationProductInfo(FileLocationManager.ResourceIAKey);
                default:
                    return new InstallationProductInfo(@"Software\Zalrevel Medical\" + product);
            }
        }
    }

    /// <summary>
    /// An installed product as its registry key describes it: the Path and Version values and any other entry.
    /// A product without a key is not installed and has no path or version.
    /// </summary>
    public class InstallationProductInfo
    {
        readonly string registryKey;

        public InstallationProductInfo(string registryKey)
        {
            this.registryKey = registryKey;
        }

        public string InstallPath => GetProductRegistryEntry("Path");

        public string Version => GetProductRegistryEntry("Version");

        public bool Installed => InstallPath != null;

        /// <summary>A value of the product's key; null when the key or value is missing.</summary>
        public string GetProductRegistryEntry(string valueName)
        {
            return GetProductRegistryEntry("", valueName);
        }

        /// <summary>A value of a subkey of the product's key; null when the key or value is missing.</summary>
        public string GetProductRegistryEntry(string subKey, string valueName)
        {
            try
            {
                object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Path.Combine(registryKey, subKey), valueName, null);
                return value?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
