// Stand-in for NetDataLib, the logging, warning and host-name helpers of the simulator link (a
// device/server link): plain stand-in. Log and the client warning manager write to the trace
// output and keep the local log in memory; the host name is this machine's name.
using System;
using System.Collections.Generic;
using System.Diagnostics;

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
