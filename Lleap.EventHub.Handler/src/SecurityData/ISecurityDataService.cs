/*
 * Declares queries about the machine's antivirus products, UAC and firewall state, plus an
 * internal enum of antivirus names.
 */
using System.Collections.Generic;

namespace Lleap.EventHub.Handler.Services.SecurityData
{
    public interface ISecurityDataService
    {
        IEnumerable<string> GetInstalledAntiViruses();

        /// <summary>
        /// The nullable result allows null besides true and false.
        /// </summary>
        bool? IsUacDisabled();

        IEnumerable<string> GetFirewallAntiviruses();

        bool? IsFirewallEnabled();
    }

    internal enum WellKnownAntiViruses
    {
        TotalAV,
        McAfee,
        Bitdefender,
        Norton,
        TrendMicro,
        Webroot,
        Malwarebytes,
        AvastAntivirus,
        AVGAntivirus,
        Kaspersky,
        PandaSecurity,
        PCProtect,
    }
}
