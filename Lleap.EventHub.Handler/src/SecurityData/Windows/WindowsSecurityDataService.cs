using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using Serilog;

namespace Lleap.EventHub.Handler.Services.SecurityData.Windows
{
    /// <summary>
    ///     Reads the security state of a Windows machine: the Security Center (WMI) for antivirus and
    ///     firewall products, the registry for UAC and the Windows firewall
    /// </summary>
    public class WindowsSecurityDataService : ISecurityDataService
    {
        private const string SecurityCenterScope = @"root\SecurityCenter2";
        private const string UacKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        private const string FirewallKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile";

        private readonly ILogger _logger;

        public WindowsSecurityDataService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        ///     Antivirus products registered with the Security Center; empty if it cannot be read
        /// </summary>
        public IEnumerable<string> GetInstalledAntiViruses()
        {
            return GetSecurityCenterProducts("AntiVirusProduct");
        }

        /// <summary>
        ///     UAC is disabled when EnableLUA is 0; null when the value cannot be read
        /// </summary>
        public bool? IsUacDisabled()
        {
            var enableLua = ReadRegistryInt(UacKey, "EnableLUA");
            return enableLua.HasValue ? enableLua == 0 : (bool?)null;
        }

        /// <summary>
        ///     Firewall products registered with the Security Center that belong to a well-known
        ///     antivirus suite
        /// </summary>
        public IEnumerable<string> GetFirewallAntiviruses()
        {
            var knownNames = Enum.GetNames(typeof(WellKnownAntiViruses));
            return GetSecurityCenterProducts("FirewallProduct").Where(product =>
                knownNames.Any(known => product.Replace(" ", string.Empty).IndexOf(known, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        ///     State of the Windows firewall's standard profile; null when it cannot be read
        /// </summary>
        public bool? IsFirewallEnabled()
        {
            var enableFirewall = ReadRegistryInt(FirewallKey, "EnableFirewall");
            return enableFirewall.HasValue ? enableFirewall == 1 : (bool?)null;
        }

        private List<string> GetSecurityCenterProducts(string productClass)
        {
            var products = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(SecurityCenterScope, "SELECT displayName FROM " + productClass))
                {
                    foreach (var product in searcher.Get())
                    {
                        var displayName = product["displayName"] as string;
                        if (!string.IsNullOrEmpty(displayName) && !products.Contains(displayName))
                            products.Add(displayName);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Warning(exception, "Security Center query failed: {ProductClass}", productClass);
            }

            return products;
        }

        private int? ReadRegistryInt(string keyName, string valueName)
        {
            try
            {
                return Registry.GetValue(keyName, valueName, null) as int?;
            }
            catch (Exception exception)
            {
                _logger.Warning(exception, "Registry value could not be read: {Key}\\{Value}", keyName, valueName);
                return null;
            }
        }
    }
}
