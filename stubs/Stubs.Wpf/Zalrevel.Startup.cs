// Stand-in for Zalrevel.Startup, the start-up and connect flow of the instructor program (simulator discovery,
// connection wizards, debrief-system selection): plain stand-in over the in-memory simulator link (NetClientLib).
// It owns the connect flow: Startup connects to the in-memory server, hands the connection to every callback the
// program registered (AddConnectionEstablished), then calls the program's AfterStartup delegate and, when that
// succeeds, clears "Go to Debriefing" and raises "Session Ready For Start" as the server does; the parameter
// initialisers run when the program asks (ParameterInitialiseInvoke). The connection check reports a lost and a
// restored link to the reconnect delegates. No discovery or wizard is shown: the local server is the one found,
// and the debrief system is the one the program selects. The configuration wizard has nothing to configure on the
// in-memory simulator, so SelectConfiguration sets "ClientConfigReady".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ElteNoPublic.Startup;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using NetClientLib;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Zalrevel.Startup
{
    /// <summary>What the program's reconnect delegate answers when the link comes back.</summary>
    public enum ConnectionRestoredResult
    {
        TryAgain,
        ServerRestart,
        ServerBackAndKnown
    }

    public static class StartupLib
    {
        static readonly List<Action<INetClient>> connectionEstablished = new List<Action<INetClient>>();
        static readonly List<Action> parameterInitialisers = new List<Action>();
        static readonly HashSet<Action> initialisersRun = new HashSet<Action>();
        static Func<bool> afterStartup;
        static Action cleanupOnKill;
        static Action connectionLost;
        static Func<ConnectionRestoredResult> connectionRestored;
        static Timer connectionCheck;
        static bool linkLost;
        static Debriefing debriefingSystem;
        static Window inProgress;
        static string applicationInfo;
        static ILleapEventHubHandlerService eventHubService;

        /// <summary>Keeps the program's name/version and its event-hub service for the start-up flow.</summary>
        public static void Initialize(string info, ILleapEventHubHandlerService service)
        {
            applicationInfo = info;
            eventHubService = service;
        }

        /// <summary>Another instance of this program that still runs (e.g. hanging after a crash) is ended.</summary>
        public static void KillIfAlreadyRunning()
        {
            if (ConfigurationManager.AppSettings["allowMultipleInstances"] == "true")
                return;
            Process current = Process.GetCurrentProcess();
            foreach (Process p in Process.GetProcessesByName(current.ProcessName))
            {
                if (p.Id == current.Id)
                    continue;
                try { p.Kill(); }
                catch (Exception) { }
            }
        }

        /// <summary>A corrupt user settings file is removed, so the settings are read again from their defaults.</summary>
        public static void HandleConfigurationErrorsException(ConfigurationErrorsException e)
        {
            string file = e.Filename ?? (e.InnerException as ConfigurationErrorsException)?.Filename;
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
                File.Delete(file);
        }

        public static void ClearReconnect()
        {
            connectionEstablished.Clear();
            parameterInitialisers.Clear();
            initialisersRun.Clear();
            connectionLost = null;
            connectionRestored = null;
        }

        public static void AddConnectionEstablished(Action<INetClient> callback)
        {
            connectionEstablished.Add(callback);
        }

        public static void AddParameterInitialiser(Action initialiser)
        {
            parameterInitialisers.Add(initialiser);
        }

        /// <summary>Runs each parameter initialiser once: those added since the last call.</summary>
        public static void ParameterInitialiseInvoke()
        {
            foreach (Action initialiser in parameterInitialisers.ToArray())
            {
                if (initialisersRun.Add(initialiser))
                    initialiser();
            }
        }

        public static void SetAfterStartupDelegate(Func<bool> afterStartupDelegate)
        {
            afterStartup = afterStartupDelegate;
        }

        public static void SetCleanupOnKillCallback(Action callback)
        {
            cleanupOnKill = callback;
        }

        public static void SetReconnectDelegates(Action lost, Func<ConnectionRestoredResult> restored)
        {
            connectionLost = lost;
            connectionRestored = restored;
        }

        public static bool Startup(bool isAfterDebriefing, bool ignoredDebrief)
        {
            return Startup(null, isAfterDebriefing, ignoredDebrief);
        }

        /// <summary>
        /// Connects to the (in-memory) simulator, gives the connection to every registered callback, reads the
        /// execution mode and calls AfterStartup, then has the session ready for start. False when there is no server
        /// or AfterStartup fails.
        /// </summary>
        public static bool Startup(SelectReporterRolesViewModel reporterRoles, bool isAfterDebriefing, bool ignoredDebrief)
        {
            if (IsAboutToShutDown)
                return false;
            NetClientManager client = NetClientManager.sGet();
            if (!client.isServerConnectionOk())
                return false;
            foreach (Action<INetClient> callback in connectionEstablished.ToArray())
                callback(client);
            UpdateExecutionMode();
            if (afterStartup != null && !afterStartup())
                return false;
            ((NetParamLibCS.ParameterDocValue<bool>)ParameterMaker.sGet().createServerMirrorParameter("StartupLib", "Go to Debriefing", NetParamLibCS.ParameterType.DOC)).paramValue = false;
            ((NetParamLibCS.ParameterDocEvent)ParameterMaker.sGet().createServerMirrorParameter("StartupLib", "Session Ready For Start", NetParamLibCS.ParameterType.DOC)).TriggerEvent(null, null);
            return true;
        }

        public static void ClearOngoing()
        {
            CloseInProgress();
        }

        public static void ClearZoombieWindows()
        {
            CloseInProgress();
        }

        public static bool IsAboutToShutDown { get; private set; }

        public static bool CloseMeansCloseDialog { get; set; }

        public static bool IsPatientCaseMode { get; private set; }

        /// <summary>Reads the execution mode the server runs in.</summary>
        public static void UpdateExecutionMode()
        {
            IsPatientCaseMode = NetClientManager.sGet().getExecutionMode() == NetRpcLib.Wcf.ExecutionMode.PatientCase;
        }

        /// <summary>The session has run (its clock has passed zero) since it was started.</summary>
        public static bool IsSessionChanged
        {
            get
            {
                NetParamLibCS.ParameterDocValue<int> seconds = (NetParamLibCS.ParameterDocValue<int>)ParameterMaker.sGet()
                    .createServerMirrorParameter("StartupLib", "seconds", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
                return seconds.paramValue > 0;
            }
        }

        /// <summary>A debrief system is selected.</summary>
        public static bool DebriefingEnabled { get { return debriefingSystem != null && debriefingSystem.IsEnabled; } }

        /// <summary>The selected debrief system runs on this computer (null: none selected).</summary>
        public static bool? IsLocalDebriefing { get; private set; }

        public static Debriefing GetDebriefingSystem()
        {
            return debriefingSystem;
        }

        public static void SelectDebriefSystem(Debriefing debriefing, bool isLocal)
        {
            debriefingSystem = debriefing;
            IsLocalDebriefing = debriefing == null ? (bool?)null : isLocal;
        }

        /// <summary>No other debrief system is discovered, so the selected one is kept.</summary>
        public static void ReselectDebriefingSystem()
        {
        }

        /// <summary>No other execution mode is offered by the local server: the current one is kept.</summary>
        public static bool ReselectExecutionMode()
        {
            UpdateExecutionMode();
            return NetClientManager.sGet().isServerConnectionOk();
        }

        /// <summary>No EcoHub is present, so no user selection is started.</summary>
        public static bool SelectEcoHubUsers()
        {
            return false;
        }

        /// <summary>The configuration wizard has nothing to configure on the in-memory simulator: the client's configuration is ready.</summary>
        public static void SelectConfiguration()
        {
            ((NetParamLibCS.ParameterDocValue<bool>)ParameterMaker.sGet().createServerMirrorParameter("StartupLib", "ClientConfigReady", NetParamLibCS.ParameterType.DOC)).paramValue = true;
        }

        /// <summary>Arguments that connect a started helper program (e.g. the patient monitor) to the same server.</summary>
        public static string GetConnectionArguments()
        {
            return "ServerAddress:" + NetClientManager.sGet().getServerAddress();
        }

        public static void StartParameterUpdate(int intervalMs)
        {
            ParameterUpdateInterval = intervalMs;
        }

        public static void StopParameterUpdate()
        {
            ParameterUpdateInterval = 0;
        }

        /// <summary>The in-memory store delivers values at once; the interval is only kept.</summary>
        public static int ParameterUpdateInterval { get; private set; }

        /// <summary>Polls the link each second: a lost link calls the lost delegate, a link back calls the restored one.</summary>
        public static void StartConnectionCheck()
        {
            StopConnectionCheck();
            linkLost = false;
            connectionCheck = new Timer(o => CheckConnection(), null, 1000, 1000);
        }

        public static void StopConnectionCheck()
        {
            connectionCheck?.Dispose();
            connectionCheck = null;
        }

        static void CheckConnection()
        {
            bool ok = NetClientManager.sGet().isServerConnectionOk();
            if (!ok && !linkLost)
            {
                linkLost = true;
                connectionLost?.Invoke();
            }
            else if (ok && linkLost && connectionRestored != null)
            {
                ConnectionRestoredResult result = connectionRestored();
                if (result == ConnectionRestoredResult.TryAgain)
                    return;
                linkLost = false;
                if (result == ConnectionRestoredResult.ServerRestart)
                    StopConnectionCheck();
            }
        }

        /// <summary>Shows a small progress window with the given text until CloseInProgress.</summary>
        public static void ShowInProgress(string text)
        {
            if (inProgress == null)
            {
                inProgress = new Window
                {
                    Width = 360,
                    Height = 120,
                    WindowStyle = WindowStyle.ToolWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Topmost = true,
                    ShowInTaskbar = false,
                    Content = new TextBlock { Margin = new Thickness(16), TextWrapping = TextWrapping.Wrap }
                };
            }
            ((TextBlock)inProgress.Content).Text = text;
            inProgress.Show();
        }

        public static void CloseInProgress()
        {
            inProgress?.Close();
            inProgress = null;
        }
    }

    /// <summary>The reporter-role selection (an EcoHub wizard); no reporter roles exist on the in-memory server.</summary>
    public class SelectReporterRolesViewModel
    {
        static SelectReporterRolesViewModel instance;

        public static Func<string, string, DialogResult> OverrideMessageBoxShow { get; set; }

        public static SelectReporterRolesViewModel Get(ILleapEventHubHandlerService service, bool reset)
        {
            if (instance == null || reset)
                instance = new SelectReporterRolesViewModel();
            return instance;
        }

        public bool IsRunning { get; private set; }

        public bool ShouldSkipConfigAfterwards { get; set; }

        public bool HasReporterRoles()
        {
            return false;
        }
    }
}
