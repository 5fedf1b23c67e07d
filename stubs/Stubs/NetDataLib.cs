// Stand-in for NetDataLib, the logging, warning and host-name helpers of the simulator link (a
// device/server link): plain stand-in. Log and the client warning manager write to the trace
// output and keep the local log in memory; the host name is this machine's name.
// Stand-in for NetDataLib (the simulator link's data and warning library): members FensaRel's session and
// scenario panes call. Plain stand-in: a log line goes to the trace.
// Stand-in for NetDataLib (data and logging side of the simulator link, a device/server link): the members only
// the instructor program (012) calls, beside NetDataLib.cs. Plain stand-in. The partial classes extend the ones in
// NetDataLib.cs (which must be declared partial when the two files are combined).
// Stand-in for NetDataLib (data and network side of the simulator link): the address check FensaRel's
// connection status uses. Working replacement (logic): a name or address is local when it is "localhost",
// this machine's name, a loopback address or one of this machine's addresses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;

namespace NetDataLib
{
    public static partial class Log
    {
        public static void Info(string message)
        {
            Trace.WriteLine("INFO " + message);
        }

        public static void Warning(string message)
        {
            Trace.WriteLine("WARNING " + message);
        }

        public static void Error(Exception e, string message)
        {
            Trace.WriteLine("ERROR " + message + ": " + e);
        }
    }

    public partial class ClientWarningManager
    {
        private static readonly ClientWarningManager instance = new ClientWarningManager();

        public static ClientWarningManager get()
        {
            return instance;
        }

        public static ClientWarningManager Instance
        {
            get { return instance; }
        }

        /// <summary>The lines written to the local log.</summary>
        public readonly List<string> LocalLog = new List<string>();

        public void addDataToLocalLog(string data)
        {
            lock (LocalLog) { LocalLog.Add(data); }
            Trace.WriteLine(data);
        }

        public void reportException(Exception e)
        {
            addDataToLocalLog("Exception: " + e);
        }

        public void reportException(Exception e, string message)
        {
            addDataToLocalLog(message + ": " + e);
        }

        public void reportTrace(string message)
        {
            addDataToLocalLog(message);
        }

        public void reportError(string message)
        {
            addDataToLocalLog("Error: " + message);
        }

        /// <summary>The warnings and errors the client shows; the lost/restored pairs follow the connections.</summary>
        public enum warning_enum
        {
            SW_PARSING_ERROR,
            PMLostConnection, PMRestoredConnectionWithSimulationEngine,
            SdkLostConnection, SdkRestoredConnectionWithSimulationEngine,
            SimViewerLostConnection, SimViewerRestoredConnectionWithSimulationEngine,
            LinkBoxLostConnection, LinkBoxRestoredConnectionWithSimulationEngine,
            LinkboxManikinLostConnection, LinkboxManikinRestoredConnectionWithSimulatorband,
            CTGLostConnection, CTGRestoredConnectionWithSimulationEngine
        }

        public class WarningEventArgs : EventArgs
        {
            public warning_enum Warning { get; set; }
            public string Title { get; set; }
            public string Text { get; set; }
        }

        /// <summary>Raised for every warning and error reported with a warning_enum.</summary>
        public event EventHandler<WarningEventArgs> WarningEvent;

        public void reportWarning(warning_enum warning, string text)
        {
            Report(warning, text);
        }

        public void reportError(warning_enum warning, string text)
        {
            Report(warning, text);
        }

        private void Report(warning_enum warning, string text)
        {
            addDataToLocalLog(warning + ": " + text);
            WarningEvent?.Invoke(this, new WarningEventArgs { Warning = warning, Title = warning.ToString(), Text = text });
        }

        /// <summary>Which warning priorities are written to the system log: all of them.</summary>
        public readonly WarningBehaviours warningBehaviours = new WarningBehaviours();

        public class WarningBehaviours
        {
            public bool LogWarning(string priority)
            {
                return true;
            }
        }
    }

    public static partial class HostNameInfo
    {
        public static string GetActualComputerName()
        {
            return Environment.MachineName;
        }
    }

    public enum ClientType
    {
        CLIENT_IA, ctInstructorApplication, ctPatientMonitor, ESIOSimulationEngine, ESIOMasterApp
    }

    /// <summary>A client registered with the server.</summary>
    public partial class ClientInfo
    {
        public ClientType ClientType { get; set; }
    }
}

namespace NetDataLib
{
    /// <summary>The airway devices the simulator reports; the int value is the device id on the link.</summary>
    public enum Intubation
    {
        Unknown,
        Endotracheal,
        Combitube,
        LMA,
        LMAFastrach,
        Extubated,
        Nasopharyngeal,
        Oropharyngeal,
        SurgicalCrico,
        NeedleCrico,
        Orogastric,
        Nasogastric
    }
}

namespace NetDataLib
{
    public static partial class Log
    {
        public static void Error(string message)
        {
            System.Diagnostics.Trace.WriteLine("ERROR " + message);
        }
    }
}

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

namespace NetDataLib
{
    public static partial class NetworkTools
    {
        public static bool IsLocalNameOrIP(string nameOrIP)
        {
            if (string.IsNullOrEmpty(nameOrIP))
                return false;
            if (string.Equals(nameOrIP, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(nameOrIP, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                return true;
            IPAddress address;
            if (!IPAddress.TryParse(nameOrIP, out address))
                return false;
            if (IPAddress.IsLoopback(address))
                return true;
            try
            {
                return Dns.GetHostAddresses(Dns.GetHostName()).Contains(address);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }
    }
}
