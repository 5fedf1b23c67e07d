// Stand-in for NetDataLib (data and logging side of the simulator link, a device/server link): the members only
// the instructor program (012) calls, beside NetDataLib.cs. Plain stand-in. The partial classes extend the ones in
// NetDataLib.cs (which must be declared partial when the two files are combined).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace NetDataLib
{
    /// <summary>What the server asks a window (pane) to do: a property set to true/false, shown, hidden, toggled.</summary>
    public enum SetWindowPropertyEnum
    {
        NOT_HANDLED,
        FALSE,
        TRUE,
        HIDE,
        SHOW,
        TOGGLE
    }

    public static partial class HostNameInfo
    {
        /// <summary>The name this computer announces on the network (upper/lower case as the system has it).</summary>
        public static string GetBonjourAndAliveDataName()
        {
            return Environment.MachineName;
        }
    }

    public partial class ClientInfo
    {
        /// <summary>"type✂host✂instance": the second field is the client's host name.</summary>
        public string ClientId { get; set; }
    }

    /// <summary>The receiving side of the link; the content filter selects which data the server sends this client.</summary>
    public class ClientFacade
    {
        static readonly ClientFacade instance = new ClientFacade();

        public static ClientFacade sGet()
        {
            return instance;
        }

        public uint ReceiveContentFilter { get; private set; }

        public void SetReceiveContentFilter(uint filter)
        {
            ReceiveContentFilter = filter;
        }
    }

    public static partial class NetworkTools
    {
        /// <summary>The first address that answers a ping within the timeout (ms); null when none answers.</summary>
        public static IPAddress PingToFindBestIP(int timeoutMs, List<IPAddress> addresses)
        {
            foreach (IPAddress address in addresses)
            {
                try
                {
                    using (Ping ping = new Ping())
                    {
                        if (ping.Send(address, timeoutMs).Status == IPStatus.Success)
                            return address;
                    }
                }
                catch (PingException)
                {
                }
            }
            return null;
        }
    }

    /// <summary>The parameter logger of the link; logging is off until its window turns it on.</summary>
    public class ParameterLogger
    {
        static readonly ParameterLogger instance = new ParameterLogger();

        public static ParameterLogger Get()
        {
            return instance;
        }

        public bool LoggingEnabled { get; set; }
    }
}
