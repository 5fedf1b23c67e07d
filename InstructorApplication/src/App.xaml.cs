/*
 * Starts and stops the instructor WPF application. OnStartup runs a fixed sequence: it removes a
 * virtualized config copy and restarts, refuses a second instance when launched with an lleap=
 * argument or as EcoHub master, starts background SimStore 2020 syncs, loads and migrates user
 * settings, sets up languages and the event hub session, then builds MainWindow with its
 * MainViewModel and shows them. Several branches end the process early through Environment.Exit(0)
 * or Shutdown(1), and every exception escaping the sequence lands in one final catch. Closing the
 * main window needs the model's consent and kills other InstructorApplication processes, after
 * which OnExit saves settings and sends the session-end event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Generic;
using System.Windows.Input;

using ObsaVex;
using NetDataLib;
using avs2_lib.Parameters;
using ElteNo.Startup;
using SapsCommonResources;
using SimStore;
using SimStore.SimStore2020;
using UnifiedTools;
using Zalrevel.Startup;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Reflection;

namespace InstructorApplication
{
    /// <summary>
    /// The main application file.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnExit(ExitEventArgs e)
        {
            InstructorApplication.Properties.Settings.Default.Save();
			// Settings are saved before the session-end event is sent; Wait(3000) holds exit for
			// at most three seconds, and on a timeout shutdown simply continues.
			LleapSimulationEventHubHandlerService.Instance().SendApplicationSessionEndEventAsync().Wait(3000);	
            base.OnExit(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            PluginManager.EnsureNoPluginConflicts();

            try
            {
                try
                {
                    Log.Info("Looking for app.config");
                    // The path is the per-user VirtualStore copy of this program's config under
                    // local application data. When that copy exists it is deleted, the same
                    // executable is started again and this process exits with code 0, so the new
                    // instance starts without that file. Any exception here is caught and startup
                    // goes on.
                    string nonVirtualConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VirtualStore", "Program Files (x86)", "Zalrevel Medical", "Instructor Application", "InstructorApplication", "InstructorApplication.exe.config");
                    if (File.Exists(nonVirtualConfigFile))
                    {
                        Log.Info("Trying to remove virtual store app.config");
                        File.Delete(nonVirtualConfigFile);
                        Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                        Environment.Exit(0);
                    }
                }
                catch (Exception)
                {
                }

                // support launch from EchoHubLaunch.dll
                if (this.LaunchedFromSimStore(e.Args) && ConfigurationManager.AppSettings["allowMultipleInstances"] != "true")
                {
                    List<int> pids;
                    // With an lleap= argument, unless allowMultipleInstances is exactly "true" (a
                    // case-sensitive compare, so "True" does not count), a running instance makes
                    // this one show a message and exit with code 0.
                    if (ElteNoPublic.Tools.Tools.IsAlreadyRunning(out pids))
                    {
                        // Explicit shutdown mode keeps window lifetimes from ending the
                        // application; the process ends only through Environment.Exit.
                        Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                        // The 1x1 window is shown and then hidden so the message box has an owner
                        // window centered on screen.
                        var window = new Window { Width = 1, Height = 1, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                        window.Show();
                        window.Hide();
                        MessageBox.Show(window, InstructorApplication.Properties.Resources.EchoHubLaunch_AlreadyRunning_Text, InstructorApplication.Properties.Resources.EchoHubLaunch_AlreadyRunning_Title, MessageBoxButton.OK);
                        Environment.Exit(0);
                        return;
                    }
                }
                StartupLib.KillIfAlreadyRunning();

                // Only if launched from SimStore... 
                if (this.LaunchedFromSimStore(e.Args))
                {
                    // The startup arguments are handed to the SimStore 2020 manager before
                    // IsLoggedIn is read, and the manager is marked as started from ScenarioCloud.
                    SimStore2020Manager.Get().ParseStartupArgumentsAsync(e.Args);
                    SimStore2020Manager.Get().StartedApplicationFromScenarioCloud = true;
                    if (SimStore2020Manager.Get().IsLoggedIn == true)
                    {
                        Log.Info("User is logged in, so start sync");
                        
                        // The sync runs on a thread-pool thread so startup does not wait for it;
                        // its progress callback is empty, an exception is logged, and the
                        // manager's in-progress flag is cleared only after Sync returns without
                        // throwing.
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            try
                            {
                                SimStore2020Manager.Get().Sync((o2) =>
                                {
                                    
                                });
                                SimStore2020Manager.Get()._SyncInProgress = false;

                            }
                            catch(Exception e0)
                            {
                                Log.Error(e0, "Error performing initial sync when launched from ScenarioCloud");
                            }
                        });
                    }
                }


                // The same single-instance rule applies when this machine is configured as EcoHub
                // master, whatever the arguments were.
                if (EcoHubConfiguration.Get().IsEcoHubMaster && ConfigurationManager.AppSettings["allowMultipleInstances"] != "true")
                {
                    List<int> pids;
                    if (ElteNoPublic.Tools.Tools.IsAlreadyRunning(out pids))
                    {
                        Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                        var window = new Window { Width = 1, Height = 1, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                        window.Show();
                        window.Hide();
                        MessageBox.Show(window, InstructorApplication.Properties.Resources.EchoHubLaunch_AlreadyRunning_Text, InstructorApplication.Properties.Resources.EchoHubLaunch_AlreadyRunning_Title, MessageBoxButton.OK);
                        Environment.Exit(0);
                        return;
                    }
                }
                StartupLib.KillIfAlreadyRunning();

                try {
                    // Reading any user setting makes the settings file load; a corrupt file throws
                    // ConfigurationErrorsException here, which StartupLib handles before later
                    // code touches Settings. The value read is discarded.
                    InstructorApplication.Properties.Settings.Default.RFIDEnabled.ToString();
                }
                catch (ConfigurationErrorsException cee) {
                    StartupLib.HandleConfigurationErrorsException(cee);
                }

                try {
                    // Upgrade copies user settings from the previous application version; clearing
                    // and saving UpgradeRequired keeps it from running again on later starts. Any
                    // failure is ignored and startup continues.
                    if (InstructorApplication.Properties.Settings.Default.UpgradeRequired == true) {
                        InstructorApplication.Properties.Settings.Default.Upgrade();

                        InstructorApplication.Properties.Settings.Default.UpgradeRequired = false;
                        InstructorApplication.Properties.Settings.Default.Save();
                    }
                }
                catch (Exception) {
                    // ignored on purpose
                }




                ConfigurationManager.AppSettings["enableInstructorMonitor"] = "true";
                ConfigurationManager.AppSettings["listSimmonitorService"] = "true";
                ConfigurationManager.AppSettings["lang"] = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

                // The selected UI language comes from the Languages\Instructor Application
                // registry entry of the NetClientPackage installation and is passed along with the
                // start arguments to Translator.
                string instructorApplicationLanguage = InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.NetClientPackage).GetProductRegistryEntry(Path.Combine("Languages", "Instructor Application"), "Selected");
                Translator.setCultureInfoFromStartArgs(e.Args, instructorApplicationLanguage);
                Translator.SapsCommonResourcesBridge_enableBridge();
                AssemblyInfo.Initialize();

                // The session-start event is sent without waiting for it. This call passes the
                // executing assembly; the later Instance() calls, here and in OnExit, pass none.
                LleapSimulationEventHubHandlerService.Instance(Assembly.GetExecutingAssembly()).SendApplicationSessionStartEventAsync().ConfigureAwait(false);
                StartupLib.Initialize(AssemblyInfo.GetAssemblyInfo(AssemblyInfoEnum.InstructorApplication), LleapSimulationEventHubHandlerService.Instance());

                
                // An EcoHub master with ScenarioCloud installed refuses to start while a sync is
                // needed: it shows the must-sync message, launches SimStore.exe from that
                // installation's SimStore folder and exits with code 0.
                if (EcoHubConfiguration.Get().IsEcoHubMaster && InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.ScenarioCloud).Installed && SimStore.App.IsSyncNeeded())
                {
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    var window = new Window { Width = 1, Height = 1, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    window.Show();
                    window.Hide();
                    MessageBox.Show(window, InstructorApplication.Properties.Resources.A2P_MustSyncText, InstructorApplication.Properties.Resources.A2P_MustSyncTitle, MessageBoxButton.OK);
                    Process.Start(System.IO.Path.Combine(InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.ScenarioCloud).InstallPath, "SimStore", "SimStore.exe"));
                    Environment.Exit(0);
                }

                try
                {
                    var ss2020 = SimStore2020Manager.Get();
                    // The task is created and then started, so only Get() and Start() fall under
                    // the outer catch; exceptions thrown inside the body are logged by its own
                    // catch. With ss2020TestAutoLogin set to exactly "True" it logs in and syncs;
                    // otherwise a logged-in user gets a sync followed by CheckNagWindows.
                    Task task = new Task(() =>
                    {
                        try
                        {
                            if(ConfigurationManager.AppSettings.Get("ss2020TestAutoLogin") == "True")
                            {
                                ss2020.Login();

                                ss2020.Sync((progress) =>
                                {

                                });
                            }
                            else if (ss2020.IsLoggedIn)
                            {
                                ss2020.Sync((progress) =>
                                {

                                });

                                ss2020.CheckNagWindows((progressPercentCallback, doneCallback) =>
                                {
                                    // CheckNagWindows receives a starter that runs another sync on
                                    // a new task, forwarding TotalProgressPercent to the caller's
                                    // progress callback and calling doneCallback once Sync
                                    // returns.
                                    new Task(() =>
                                    {
                                        ss2020.Sync((progress) =>
                                        {
                                            progressPercentCallback(progress.TotalProgressPercent);
                                        });
                                        doneCallback();
                                    }).Start();
                                });
                            }
                        }
                        catch(Exception e2)
                        {
                            Log.Error(e2, "");
                        }
                    });

                    task.Start();
                }
                catch (Exception e3)
                {
                    ElteNoPublic.Tools.Log.Error("Error loading eventhub, possible dll incompatibility", e3);
                    LleapEventHubHandlerService.Instance().SendGenericLogEventAsync(Zalrevel.Events.Models.Enums.LogLevel.Error, e3.Message, e3).Wait(5000);
                }
                
                // The drug alias culture combines the "language" app setting with the Drug Aliases
                // selection from the same registry area as the UI language.
                string drugCultureSelected = InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.NetClientPackage).GetProductRegistryEntry(Path.Combine("Languages", "Drug Aliases"), "Selected");
                Translator.SetDrugCulture(ConfigurationManager.AppSettings["language"], drugCultureSelected);

                System.Threading.Thread.CurrentThread.Name = "UI thread";
                Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
                
                Global.MainWindowLib.WriteInitialLog();
                KeyboardLib.SetupKeyboardHook();

                // MainWindow is assigned before the view model starts, so the final catch can tell
                // whether a window is already visible.
                var window0 = new MainWindow(LleapSimulationEventHubHandlerService.Instance());
                this.MainWindow = window0;

                FolderManager.Get();

                var model = MainViewModel.Create(e.Args, LleapSimulationEventHubHandlerService.Instance());
                // A false result from Startup ends the application with exit code 1 before the
                // window is shown or given a data context.
                if (model.Startup() == false) {
                    Application.Current.Shutdown(1);
                    return;
                }

                window0.DataContext = model;
                // RequestClose only calls Close, so a close asked for by the model still passes
                // through Closing and PerformClose.
                model.RequestClose += () => { window0.Close(); };
                window0.Closing += (s, c) => {
                    // Closing goes ahead only when PerformClose returns true, and the wait cursor
                    // is then shown during shutdown.
                    c.Cancel = model.PerformClose() == false;
                    if (c.Cancel == false)
                        Mouse.OverrideCursor = Cursors.Wait;
                };

                window0.Closed += (s, a) => {
                    // After the main window closes, every other process named InstructorApplication
                    // is killed; this one goes on to OnExit.
                    this.KillInstructorApplication();
                };

                window0.Loaded += (o, r) => {
                };

                // The window is shown before ShowMainWindow and WindowLoaded run on the model.
                window0.Show();
                model.ShowMainWindow();
                window0.BringIntoView();
                model.WindowLoaded();
            } catch (Exception ex) {
                // A startup failure is reported, waiting up to 5 seconds, and ends the process with
                // exit code 1 when it comes before the main window is shown.
                LleapEventHubHandlerService.Instance().SendGenericLogEventAsync(Zalrevel.Events.Models.Enums.LogLevel.Error, ex.Message, ex).Wait(5000);
                if (this.MainWindow == null || !this.MainWindow.IsVisible)
                    Application.Current.Shutdown(1);
            }
        }
        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Each unhandled UI-thread exception is reported to the client warning manager and
            // sent to the event hub, waiting up to 5 seconds. e.Handled is left unset, so WPF
            // still treats the exception as unhandled.
            NetDataLib.ClientWarningManager.get().reportError("WPF Unhandled exception: " + e.Exception.ToString());
            LleapEventHubHandlerService.Instance().SendGenericLogEventAsync(Zalrevel.Events.Models.Enums.LogLevel.Error, e.Exception.Message, e.Exception).Wait(5000);
        }

        bool LaunchedFromSimStore(string[] args) {
            // The prefix match ignores case: "LLEAP=x" counts, "-lleap=x" does not, and an empty
            // argument list gives false.
            foreach (var s in args)
                if (s.ToLower().StartsWith("lleap=")) {
                    return true;
                }
            return false;
        }
        
        void KillInstructorApplication() {
            // support crashed InstructorApplications that are waiting for input - WaitHandle/Event
            foreach (var process in Process.GetProcessesByName("InstructorApplication").Where(p => p.Id != Process.GetCurrentProcess().Id)) {
                // Kill can throw, for instance when a process has already exited or cannot be
                // accessed; the empty catch lets the loop go on to the remaining processes.
                try {
                    process.Kill();
                }
                catch {
                }
            }
        }
    }
}
