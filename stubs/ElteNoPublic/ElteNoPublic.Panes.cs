// Stand-in for ElteNoPublic (the maker's shared UI library): members FensaRel's session and scenario panes use.
// Plain stand-in (device): the WLAN list of this computer has no network, so no connected network is
// found. Namespaces the panes import and take nothing from hold one empty internal class each.
using System;
using System.Collections.Generic;

namespace ElteNoPublic.Tools
{
    public static partial class Log
    {
        /// <summary>An exception logged as information (a failure the code carries on after).</summary>
        public static void Info(Exception exception, string message, params object[] args) => Write("INFO", exception, message, args);
    }
}

namespace ElteNoPublic.Resources
{
    internal static class NamespaceMarker
    {
    }
}

namespace ElteNoPublic.iOSMessages
{
    internal static class NamespaceMarker
    {
    }
}

namespace ElteNoPublic.SimulatorDiscovery
{
    internal static class NamespaceMarker
    {
    }
}

namespace ElteNoPublic.Wlan
{
    [Flags]
    public enum WlanNetworkStatusFlags
    {
        None = 0,
    }

    /// <summary>A wireless network the computer sees.</summary>
    public interface IWlanNetwork
    {
        bool IsConnected { get; }

        /// <summary>Signal strength in percent, 0-100.</summary>
        int GetSignalStrength();

        IEnumerable<string> GetInfo();
    }

    public interface IWlanNetworkList : IDisposable
    {
        IEnumerable<IWlanNetwork> GetAvailableNetworks(ref WlanNetworkStatusFlags status);
    }

    public static class WlanFactory
    {
        /// <summary>The networks a test sets; none by default.</summary>
        public static List<IWlanNetwork> Networks { get; } = new List<IWlanNetwork>();

        public static IWlanNetworkList CreateWlanNetworkList() => new NetworkList();

        sealed class NetworkList : IWlanNetworkList
        {
            public IEnumerable<IWlanNetwork> GetAvailableNetworks(ref WlanNetworkStatusFlags status) => Networks.ToArray();

            public void Dispose()
            {
            }
        }
    }
}
