// Stand-in for the outside library ElteNoPublic: the members only the instructor program (012) calls: its window
// and form bases, the program tools (single instance, local server), the debrief-system and simulator discovery
// results and the wizard stop method. Plain stand-in (discovery is a network search: none is found here); the
// bases are working replacements (click reporting through the event-hub service).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace ElteNoPublic.Tools
{
    /// <summary>Program-wide helpers of the instructor programs.</summary>
    public static partial class Tools
    {
        static Action onRestart;

        /// <summary>The program's name as shown in window titles.</summary>
        public static string ProgramName => "LLEAP";

        /// <summary>Connect to the local simulator without asking (set by the start argument "autolocalconnect").</summary>
        public static bool IsAutoLocalConnect =>
            Environment.GetCommandLineArgs().Any(a => a.Equals("autolocalconnect", StringComparison.OrdinalIgnoreCase));

        /// <summary>Keeps the program's restart callback (called when the start-up flow asks for a restart).</summary>
        public static void SetOnRestartDelegate(Action restart)
        {
            onRestart = restart;
        }

        /// <summary>Other running processes of this program, by id.</summary>
        public static bool IsAlreadyRunning(out List<int> pids)
        {
            Process current = Process.GetCurrentProcess();
            pids = Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id).Select(p => p.Id).ToList();
            return pids.Count > 0;
        }

        /// <summary>Ends a local server program that runs on this computer (by process name).</summary>
        public static void TryKillLocalServer(string processName)
        {
            foreach (Process p in Process.GetProcessesByName(processName))
            {
                try { p.Kill(); }
                catch (Exception e) { Log.Error(e, "Could not end {0}", processName); }
            }
        }
    }
}

namespace ElteNoPublic.Base
{
    public partial class LleapBaseResourceDictionary
    {
        /// <summary>XAML handler on Click events of the dictionary's templates: reports the click to the event hub.</summary>
        public void LocalClickEventHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender != null)
                LleapEventHubHandlerService.Instance()?.SendClickUserInteractionEventAsync(sender, GetType());
        }
    }
}

namespace ElteNoPublic.Base.Windows
{
    /// <summary>The constructors the program's windows call (with or without the event-hub service).</summary>
    public partial class LleapBaseWindow
    {
        public LleapBaseWindow()
        {
        }

        public LleapBaseWindow(ILleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
        }
    }
}

namespace ElteNoPublic.Base.Forms
{
    /// <summary>WinForms base of the program's dialogs: reports clicks to the event hub.</summary>
    public class LleapBaseForm : System.Windows.Forms.Form
    {
        readonly ILleapEventHubHandlerService eventHubService;

        public LleapBaseForm()
        {
        }

        public LleapBaseForm(ILleapEventHubHandlerService lleapEventHubHandlerService)
        {
            eventHubService = lleapEventHubHandlerService;
        }

        public void LocalClickEventHandler(object sender, EventArgs e)
        {
            if (sender != null)
                eventHubService?.SendClickUserInteractionEventAsync(sender, GetType());
        }
    }
}

namespace ElteNoPublic.Wizard
{
    public enum StopMethod
    {
        Cancel,
        Finish
    }
}

namespace ElteNoPublic.Startup
{
    public enum DebriefingType
    {
        SimViewServer,
        Local
    }

    /// <summary>A debrief system (a session viewer server) found on the network or entered by hand.</summary>
    public class Debriefing
    {
        public bool IsEnabled { get; set; }
        public bool CanConnect { get; set; }
        public bool IsManual { get; set; }
        public string Name { get; set; }
        public string Hostname { get; set; }
        public string Address { get; set; }
        public string Comment { get; set; }
        public DebriefingType Type { get; set; }
        public List<IPAddress> IpList { get; set; }
    }

    /// <summary>The search for debrief servers on the network: none answers here.</summary>
    public class SelectDebriefingViewModel
    {
        public SelectDebriefingViewModel(ILleapEventHubHandlerService lleapEventHubHandlerService)
        {
        }

        public List<Debriefing> SimViewServers { get; } = new List<Debriefing>();

        public bool HasSimViewServers => SimViewServers.Count > 0;

        public void Start()
        {
        }

        public void Stop(Wizard.StopMethod method)
        {
        }
    }
}

namespace ElteNoPublic.SimulatorDiscovery
{
    /// <summary>The simulator the start-up flow connected to (none before a connection).</summary>
    public partial class Simulator
    {
        public static SimulatorConnection ConnectionResult { get; set; }

        public string ApplicationVersion { get; set; }
        public string ProtocolVersion { get; set; }
        public bool IsSimPadLinkBox { get; set; }
    }

    public class SimulatorConnection
    {
        public Simulator Simulator { get; set; }
        public int ConnectionTimeMs { get; set; }
    }
}
