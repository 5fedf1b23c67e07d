using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Lleap.EventHub.Handler.FromUpdateService.Wlan
{
    /// <summary>
    ///     Creates the list of the machine's WLAN networks through the native WLAN API (wlanapi.dll)
    /// </summary>
    public static class WlanFactory
    {
        /// <summary>
        ///     Null where the machine has no WLAN service (no wlanapi.dll, service stopped)
        /// </summary>
        public static WlanNetworkList CreateWlanNetworkList()
        {
            try
            {
                return new WlanNetworkList();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    ///     The WLAN profiles of every wireless interface
    /// </summary>
    public class WlanNetworkList
    {
        private const uint ClientVersion = 2;
        /// <summary>
        /// 16-byte GUID + 256 two-byte chars (512) + 4-byte state = 532 bytes for each interface
        /// entry.
        /// </summary>
        private const int InterfaceInfoSize = 532; // GUID, WCHAR[256] description, state
        /// <summary>
        /// 256 two-byte chars (512) + 4-byte flags = 516 bytes for each profile entry.
        /// </summary>
        private const int ProfileInfoSize = 516; // WCHAR[256] name, flags
        /// <summary>
        /// A 4-byte item count and a 4-byte index come before the first entry, so entries start 8
        /// bytes in.
        /// </summary>
        private const int ListHeaderSize = 8; // item count, index

        private readonly IntPtr _clientHandle;

        internal WlanNetworkList()
        {
            // Any nonzero result is a Win32 error code; the factory turns this exception into a
            // null list.
            var result = WlanOpenHandle(ClientVersion, IntPtr.Zero, out _, out _clientHandle);
            if (result != 0)
                throw new InvalidOperationException("WlanOpenHandle failed: " + result);
        }

        /// <summary>
        ///     Names of the profiles set to connect automatically (connectionMode "auto"); the handle is
        ///     closed afterwards
        /// </summary>
        public IEnumerable<string> GetAutoConnectProfiles()
        {
            var names = new List<string>();
            try
            {
                // A failed enumeration gives an empty list rather than an exception, but the
                // handle is still closed.
                if (WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out var interfaceList) != 0)
                    return names;
                try
                {
                    var interfaceCount = Marshal.ReadInt32(interfaceList);
                    for (var i = 0; i < interfaceCount; i++)
                    {
                        // The GUID is the first field of each entry, e.g. interface 1 starts at 8
                        // + 1 * 532 = 540.
                        var interfaceGuid = Marshal.PtrToStructure<Guid>(interfaceList + ListHeaderSize + i * InterfaceInfoSize);
                        // A profile found on several interfaces is added once, and the duplicate
                        // check runs first to save a second profile fetch.
                        foreach (var name in GetProfileNames(interfaceGuid))
                            if (!names.Contains(name) && IsAutoConnect(interfaceGuid, name))
                                names.Add(name);
                    }
                }
                finally
                {
                    WlanFreeMemory(interfaceList);
                }
            }
            finally
            {
                // The handle opened in the constructor is closed here, so an instance serves only
                // one call.
                WlanCloseHandle(_clientHandle, IntPtr.Zero);
            }

            return names;
        }

        private IEnumerable<string> GetProfileNames(Guid interfaceGuid)
        {
            var names = new List<string>();
            if (WlanGetProfileList(_clientHandle, ref interfaceGuid, IntPtr.Zero, out var profileList) != 0)
                return names;
            try
            {
                var profileCount = Marshal.ReadInt32(profileList);
                for (var i = 0; i < profileCount; i++)
                    names.Add(Marshal.PtrToStringUni(profileList + ListHeaderSize + i * ProfileInfoSize));
            }
            finally
            {
                WlanFreeMemory(profileList);
            }

            return names;
        }

        private bool IsAutoConnect(Guid interfaceGuid, string profileName)
        {
            // In-out flags; 0 asks for no special handling.
            uint flags = 0;
            if (WlanGetProfile(_clientHandle, ref interfaceGuid, profileName, IntPtr.Zero, out var profileXml, ref flags, out _) != 0)
                return false;
            try
            {
                // The profile XML carries a namespace, so matching is done on the local name only.
                var connectionMode = XDocument.Parse(Marshal.PtrToStringUni(profileXml)).Descendants()
                    .FirstOrDefault(element => element.Name.LocalName == "connectionMode");
                // A profile without a connectionMode element counts as not auto-connecting.
                return connectionMode?.Value == "auto";
            }
            finally
            {
                WlanFreeMemory(profileXml);
            }
        }

        [DllImport("wlanapi.dll")]
        private static extern int WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        private static extern int WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern int WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        private static extern int WlanGetProfileList(IntPtr hClientHandle, ref Guid pInterfaceGuid, IntPtr pReserved, out IntPtr ppProfileList);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        private static extern int WlanGetProfile(IntPtr hClientHandle, ref Guid pInterfaceGuid, string strProfileName, IntPtr pReserved, out IntPtr pstrProfileXml, ref uint pdwFlags, out uint pdwGrantedAccess);

        [DllImport("wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr pMemory);
    }
}
