using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using InstructorApplication.Dialogs;
using InstructorApplication.Misc;
using Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler;
using ElteNoPublic.Tools;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Zalrevel.ManikinCapabilitiesHelper;
using Zalrevel.Startup;
using FensaRel.ConfigWizard;
using System.Configuration;
using Zalrevel.Events.Models;
using ElteNoPublic.Startup;
using FensaRel;
using FensaRel.InstructorInfo;
using FensaRel.SimStore2020SupportMaterial;
using FensaRel.InputDialog;
using FensaRel.EventViews;
using FensaRel.Ctg;
using FensaRel.Manikin_PC_Status;
using ElteNo;
using ObsaVex;
using SapsCommonResources;
using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace InstructorApplication
{
    class MainViewModel : PropertyChangedBase, ILayoutManagerParent
    {
        private static MainViewModel instance = null;
        private readonly LleapSimulationEventHubHandlerService _lleapSimulationEventHubHandlerService;

        public static MainViewModel Create(string[] args, LleapSimulationEventHubHandlerService lleapSimulationEventHubHandlerService)
        {
            try
            {
                return instance = new MainViewModel(lleapSimulationEventHubHandlerService);
            }
            catch (Exception ex)
            {
                NetDataLib.ClientWarningManager.get().reportException(ex);
                if (ex.InnerException != null)
                    NetDataLib.ClientWarningManager.get().reportException(ex.InnerException);
                Environment.Exit(1);
            }
            return null;
        }

        private static void EnsureVisibleWindow()
        {
            int virtualScreenLeft = (int) SystemParameters.VirtualScreenLeft;
            int virtualScreenTop = (int) SystemParameters.VirtualScreenTop;
            int virtualScreenWidth = (int) SystemParameters.VirtualScreenWidth;
            int virtualScreenHeight = (int) SystemParameters.VirtualScreenHeight;
            var settings = InstructorApplication.Properties.Settings.Default;
            if (settings.Top  < virtualScreenTop  || settings.Top  > virtualScreenHeight || 
                settings.Left < virtualScreenLeft || settings.Left > virtualScreenWidth  ||
                settings.Width  < 300 || settings.Width  > virtualScreenWidth ||
                settings.Height < 300 || settings.Height > virtualScreenHeight)
            {
                settings.Top    = 150;
                settings.Left   = 300;
                settings.Width  = 1200;
                settings.Height = 900;
            }
        }

        MainViewModel(LleapSimulationEventHubHandlerService lleapSimulationEventHubHandlerService)
        {
            _lleapSimulationEventHubHandlerService = lleapSimulationEventHubHandlerService;

            Messenger.Subscribe<EventEnum>(HandleEvent);
            Messenger.Subscribe<PauseResumeEnum>(HandlePauseResume);
            Messenger.Subscribe<AddCommentMessage>(AddCommentWithPresetMessage);

            applicationTitle = AssemblyInfo.GetAssemblyInfo(AssemblyInfoEnum.Title);

            Zalrevel.Startup.SelectReporterRolesViewModel.OverrideMessageBoxShow = (title, text) =>
                {
                    ICustomMessageDialog md = CustomMessageDialog.Create("CustomQuestion", false);
                    md.SetupButtons(title, text, InstructorApplication.Properties.Resources.ButtonOverwrite, InstructorApplication.Properties.Resources.ButtonOverwrite, InstructorApplication.Properties.Resources.ButtonCancel, InstructorApplication.Properties.Resources.ButtonCancel, "", "", "", "");
                    if (md.ShowDialog().GetValueOrDefault(false))
                    {
                        return md.DialogResult == CustomDialogResult.Button1 ? DialogResult.Yes : DialogResult.No;
                    }
                    return DialogResult.None;
                };
            
            FolderManager.Init("Client_IA");

            Translator.QueryAboutChangingSystemLocale(Translator.SpecificLocale, parentForm);

            EnsureVisibleWindow();

            // Set the locale to something we support
            ObsaVex.ZalrevelTranslator translator = new ObsaVex.ZalrevelTranslator();
            translator.addResourceManager(new ResourceManager("InstructorApplication.Resources.Translations.StringTranslations", System.Reflection.Assembly.GetExecutingAssembly()));
            NetParamLibCS.CultureConverter.ActiveTranslator = translator;

            ObsaVex.Util.MainForm = parentForm;
 
            clientWarningList = new ElteNo.ClientWarningListForm(parentForm, _lleapSimulationEventHubHandlerService);
            clientWarningList.Init();
            clientWarningDlg = new ElteNo.DisplayClientWarning(parentForm, _lleapSimulationEventHubHandlerService);
            clientWarningDlg.Init();

            try
            {
                InstructorApplication.Properties.Settings.Default.RFIDEnabled.ToString();   // Used to generate exception if settings are not up to date
            }
            catch (ConfigurationErrorsException e)
            {
                Zalrevel.Startup.StartupLib.HandleConfigurationErrorsException(e);
            }

            mLocalAddress = System.Configuration.ConfigurationManager.AppSettings["localAddress"];
 
            //Setup media tranfer manager
            ElteNo.MediaTransferManager.get(_lleapSimulationEventHubHandlerService).setOwner(parentForm);
            //Setup global report manager
            ElteNo.ReportManager.get(_lleapSimulationEventHubHandlerService).setOwner(parentForm);

            Zalrevel.Startup.StartupLib.ClearReconnect();

            Zalrevel.Startup.StartupLib.AddConnectionEstablished(simEventsHandler.ConnectionObtained);
            Zalrevel.Startup.StartupLib.AddConnectionEstablished(ObsaVex.Util.get().ConnectionObtained);
            Zalrevel.Startup.StartupLib.AddConnectionEstablished(ConnectionObtained);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(SetupParameters);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(ObsaVex.IntubationManager.get().SetupParameters);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(ObsaVex.VentilationAndOxygenTherapyManager.get().SetupParameters);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(ObsaVex.DrugManager.get().SetupParameters);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(ElteNo.ReportManager.get().SetupParameters);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(ElteNo.MediaTransferManager.get().SetupParameters);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(ElteNo.TrendHandlerControllerGUI.get(_lleapSimulationEventHubHandlerService).SetupParameters);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(ElteNo.CommonActionsManager.get(_lleapSimulationEventHubHandlerService).SetupParameters);
            Zalrevel.Startup.StartupLib.AddParameterInitialiser(AfterSetupParameters);
            ObsaVex.WLan.configureWLAN();

            // Init XML from file (if exist)
            ElteNo.XRayManager.get().initXML();

            instructorInfo = new InstructorInfo_VM();
            inputDialog = new InputDialog_VM(null);
            rfidVM = new RFID_VM();

            paneManager = new PaneManager(_lleapSimulationEventHubHandlerService);
            paneManager.PropertyChanged += paneManager_PropertyChanged;
            paneManager.Setup(parentForm);

            layoutManager = new LayoutManager(this);
            Zalrevel.Startup.StartupLib.SetCleanupOnKillCallback(CleanupOnKill);
        }

        private void ConnectionObtained(NetClientLib.INetClient netClient)
        {
            _netClient = netClient;
        }

        private void paneManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEventViewVisible")
                NotifyPropertyChanged(() => IsEventViewVisible);
        }

        public bool IsEventViewVisible
        {
            get { return paneManager.IsEventViewVisible; }
        }

        public static void ShowTechnicalAlertsHistory()
        {
            if (instance != null)
            {
                instance.clientWarningList.Show();
                instance.clientWarningList.BringToFront();
            }
        }

        public static void AddTechnicalAlertDirect(NetDataLib.ClientWarningManager.WarningEventArgs obj)
        {
            if (instance != null)
                instance.clientWarningList.AddItemDirect(obj);
        }

        public void ReloadPaneManagerAfterPluginReload(string selectedPane)
        {
            paneManager.Setup(parentForm);

            NotifyPropertyChanged(() => Panes);
            NotifyPropertyChanged(() => StandardPanes);
            NotifyPropertyChanged(() => PluginPanes);
            layoutManager.LoadLastLayout();
            foreach (PluginPane pane in PluginPanes)
            {
                if (selectedPane.Contains(pane.ContentId))
                {
                    pane.IsVisible = true;
                }
                pane.SetupParameters();
            }
        }

        private string LayoutMode { get; set; }

        private void onReporterRolesChanged(object sender, EventArgs args)
        {
            if (availableReporterRolesDoc.paramValue != "-")
            {
                availableReporterRolesDoc.RemoveValueListener(reporterRolesChangedEventHandler);
                Log.Info("INFO!! Finished using a delay, waiting for docs at start!");
                WindowLoadedEnd();
            }
        }

        public void WindowLoaded()
        {
            ConfigureClientWarning.InitializeClientWarningManager();

            if (availableReporterRolesDoc.paramValue == "-")
            {
                reporterRolesChangedEventHandler = new System.ComponentModel.PropertyChangedEventHandler(onReporterRolesChanged);
                availableReporterRolesDoc.AddValueListener(reporterRolesChangedEventHandler);
                Log.Info("INFO!! Have to use a delay, waiting for docs at start!");
                return;
            }

            WindowLoadedEnd();
        }

        void WindowLoadedEnd()
        {
            OnSessionReady(null, null);

            // If it is just opened locally, we need to make sure we load the session scenario again.
            ObsaVex.SessionManager.get().loadScenarioResources();

            LanguageUpdated();

            instructorInfo.CheckForDisplayAtStart();

            ShowMainWindow();
        }

        private void CheckForSupportMaterial()
        {
            string fileName = ObsaVex.SessionManager.get().ScenarioFilePath;
            SimStore2020_SupportMaterial supportmaterialview = null;

            if (!String.IsNullOrEmpty(fileName))
            {
                supportmaterialview = new SimStore2020_SupportMaterial(fileName);
                IsEnableSimStore2020SupportMaterial = supportmaterialview._viewModel.IsSupportMaterialAvailable();
            }

        }

        public bool Startup(bool isAfterDebriefing = false, bool ignoredDebrief = false)
        {
            StartupLib.SetAfterStartupDelegate(AfterStartup);
            paneManager.SessionStarting();
            Global.StatusLib.ResetWarnings();

            // Check firewall to make sure instructor application can send broadcast etc
            try
            {
                if (!ObsaVex.FirewallManager.CheckFirewall())
                    ObsaVex.FirewallManager.RepairFirewall();
            }
            catch (System.Exception e)
            {
                Log.Info(e.ToString());
            }

            LicenseLib.CheckAndSetSessionLicense();

            if (!StartupLib.Startup(isAfterDebriefing, ignoredDebrief))
            {
                return false;
            }

            StartupLib.ClearOngoing();

            paneManager.InitializeWarningManager();

            return true;
        }

        private void SetupParameters()
        {
            NetClientLib.ParameterMaker pm = NetClientLib.ParameterMaker.sGet();

            NetClientLib.NetClientManager.sGet().SetModifyWindowPropertiesCallback(layoutManager.SetPaneProperties);
            NetClientLib.NetClientManager.sGet().SetModifyWindowLayoutCallback(layoutManager.SetPanesLayout);

            // Pause mode
            pauseEvent = (NetParamLibCS.ParameterDocEventBool) pm.createServerMirrorParameter(ParameterListName, "Pause Simulation", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            pauseEvent.AddValueListener(PauseSimulationChanged);

            optionalFeaturesUpdated = (NetParamLibCS.ParameterDocEvent)pm.createServerMirrorParameter(ParameterListName, "optionalFeaturesUpdated", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            optionalFeaturesUpdated.AddEventListener(OptionalFeaturesUpdated);

            executerRunningMode = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "executerRunningMode", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            executerRunningMode.AddValueListener(ExecuterRunningModeChanged);

            debriefEvent = (NetParamLibCS.ParameterDocEventBool) pm.createServerMirrorParameter(ParameterListName, "Go to Debriefing", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            debriefEvent.AddValueListener(DebriefStatusChanged);

            // Debriefing
            SAPS_debriefLaunch = (NetParamLibCS.ParameterDocEvent)pm.createServerMirrorParameter(ParameterListName, "SAPS_debriefLaunch", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            disableDebriefUpload = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "SAPS_DisableDebriefUpload", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            disableDebriefLaunch = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "SAPS_DisableDebriefLaunch", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);

            collectedDebriefFiles = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "SAPS_CollectedDebriefFiles", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            wantToStopEvent = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "IdOfScenarioWantingToStop", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            wantToStopEvent.AddValueListener(OnWantToStopChanged);

            // are we allowed to start, or do we need to make something?
            startEvent = (NetParamLibCS.ParameterDocEventBool) pm.createServerMirrorParameter(ParameterListName, "Start Simulation", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            startedByIADoc = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "Started By IA", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);

            currentSessionDescriptor = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "CurrentSessionDescriptor", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            currentSessionDescriptor.AddValueListener(CurrentSessionDescriptorChanged);

            debriefFilesReady = (NetParamLibCS.ParameterDocEvent)pm.createServerMirrorParameter(ParameterListName, "SAPS_debriefFilesReady", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            debriefFilesReady.AddEventListener(OnDebriefFilesReady);
            debriefFilesUploadFailed = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "SAPS_debriefFilesUploadFailed", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            debriefFilesUploadFailed.AddValueListener(OnDebriefFilesUploadFailed);

            requestAuscultationMute = (NetParamLibCS.ParameterDocEvent)pm.createServerMirrorParameter(ParameterListName, "SAPS_RequestAuscultationMute", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            requestAuscultationMute.AddEventListener(onAuscultationMuteRequested);
            docEventInitiateAuscultationMute = (NetParamLibCS.ParameterDocEvent)pm.createServerMirrorParameter(ParameterListName, "SAPS_InitiateAuscultationMute", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);

            compressorState = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "compressorState", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            compressorState.AddValueListener(CompressorStateChanged);

            internalCompressorEnabled = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "internalCompressorEnabled", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            internalCompressorEnabled.AddValueListener(InternalCompressorEnabledChanged);

            RFIDEnabled = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "RFIDEnabled", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            RFIDEnabled.AddValueListener(RFIDEnabledChanged);

            powerSaveMode = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "powerSaveMode", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            powerSaveMode.AddValueListener(PowerSaveModeChanged);
            overridePowerSaveMode = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "overridePowerSaveMode", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);

            SAPS_ScenarioName = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "SAPS_ScenarioName", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            SAPS_ManualParameterSettingAllowed = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "SAPS_ManualParameterSettingAllowed", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);

            sessionReadyForStart = (NetParamLibCS.ParameterDocEvent)NetClientLib.ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "Session Ready For Start", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            sessionReadyForStart.AddEventListener(OnSessionReady);

            accBloodLossDoc = pm.createServerMirrorParameter(ParameterListName, "accumulatedBloodVolume", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER) as NetParamLibCS.ParameterDocValue<int>;
            resetBloodVolume = pm.createServerMirrorParameter(ParameterListName, "resetBloodVolume", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER) as NetParamLibCS.ParameterDocEvent;
            accumulatedBloodVolumeInitialized = pm.createServerMirrorParameter(ParameterListName, "accumulatedBloodVolumeInitialized", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER) as NetParamLibCS.ParameterDocValue<bool>;

            centiSeconds = pm.createServerMirrorParameter(ParameterListName, "centiSeconds", NetParamLibCS.ParameterType.VARIABLE, NetParamLibCS.SendBehavior.SERVER) as NetParamLibCS.ParameterVariableInteger;

            patientGender = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "patientSex", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            patientGender.AddValueListener(PatientGender_Changed);
            patientAge = pm.createServerMirrorParameter(ParameterListName, "patientAge", NetParamLibCS.ParameterType.VARIABLE, NetParamLibCS.SendBehavior.SERVER) as NetParamLibCS.ParameterVariableDouble;
            patientAge.AddValueListener(PatientAge_Changed);

            availableLanguages = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "SIM AvailableLanguages", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            availableLanguages.AddValueListener(AvailableLanguages_Changed);

            manikinHardwareActiveInPause = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "manikinHardwareActiveInPause", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            manikinHardwareActiveInPause.AddValueListener(manikinHardwareActiveInPause_Changed);

            linkboxConnected = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "MM linkboxConnected", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            linkboxConnected.AddValueListener(linkboxOrManikinConnected_Changed);
            manikinConnected = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "MM manikinConnected", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            manikinConnected.AddValueListener(linkboxOrManikinConnected_Changed);

            availableReporterRolesDoc = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "AvailableReporterRoles", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);

            hasBleeding = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "MM hasBleeding", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            hasBleeding.AddValueListener(Available_3G_Features_Changed);
            hasDrugEvent = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "MM hasDrugEvent", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            hasDrugEvent.AddValueListener(Available_3G_Features_Changed);

            hasSpO2MonitorProbeSetupChanged = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "spo2MonitorProbeSetup", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            hasSpO2MonitorProbeSetupChanged.AddValueListener(getSpO2SelctionProbeID_Changed);

            Available_3G_Features_Changed(this, null);

            RememberManikinType();
            try
            {
                debriefDebugLogging = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "debriefDebugLogging", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
                if (debriefDebugLogging != null)
                {
                    debriefDebugLogging.paramValue = "use=" + ConfigurationManager.AppSettings["addDebugInfoToDebrief"] + ";max=" + ConfigurationManager.AppSettings["addDebugFileSizeInDebrief"];
                }
            }
            catch (Exception)
            {
                // Ignore because an out of date doc is not a fatal problem
            }
            debriefingSystem_MissingOrLost = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "SAPS_debriefingSystem_MissingOrLost", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            debriefingSystem_MissingOrLost.AddValueListener(OnDebriefingSystem_MissingOrLost);
            isOnTheFly = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "SAPS_IsOnTheFly", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
            isOnTheFly.AddValueListener((o, e) => { UpdateApplicationTitle(); });

            UpdateApplicationTitle();

            NetClientLib.NetClientManager.sGet().SetTransferProgressCallback(TransferProgressChanged);

            try
            {
                actualLayoutIndexDoc = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "PM_actualLayoutIndex", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
                actualLayoutIndexDoc.AddValueListener((o, e) => { UpdatePatientMonitorMenuItems(); });
            }
            catch {}      

            try
            {
                if (HasReplaceableHeadSkin) {
                    hasFluids = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "scenarioHasFluids", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);
                }
            }
            catch {}

            try
            {
                sweatAmount = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "SAPS_SweatAmount", NetParamLibCS.ParameterType.DOC, NetParamLibCS.SendBehavior.SERVER);

                sweatAmount.AddValueListener((o, e) =>
                    {
                        try
                        {
                            if (InstructorApplication.Properties.Settings.Default.SweatAmount != sweatAmount.paramValue)
                            {
                                InstructorApplication.Properties.Settings.Default.SweatAmount = sweatAmount.paramValue;
                                InstructorApplication.Properties.Settings.Default.Save();
                            }
                        }
                        catch { }
                    });

                if (ObsaVex.SessionManager.get().isMasterClient() || ObsaVex.SessionManager.get().isBecomingMasterClient())
                {
                    sweatAmount.paramValue = InstructorApplication.Properties.Settings.Default.SweatAmount;
                }
            }
            catch { }

            PatientGender_Changed(null, null);
            PatientAge_Changed(null, null);
            OptionalFeaturesUpdated(null, null);
            
            PerformanceManager.Instance.SetupParameters();

            instructorInfo.SetupParameters();
            inputDialog.SetupParameters();
            rfidVM.SetupParameters();

            Global.SetupParameters();

            if (filterDialog == null)
                filterDialog = new ElteNo.FlowMeterFilterChange(_lleapSimulationEventHubHandlerService);

            ObsaVex.MasterManager.get().SessionEndedByOthers += SessionEndedByOthers;
            ObsaVex.MasterManager.get().typeOfDebriefingSystem?.AddValueListener(OnUseDebriefingChanged);
            ObsaVex.MasterManager.get().masterClientDoc.AddValueListener(OnMasterChanged);

            ObsaVex.SessionManager.get().ReporterRolesUpdated += ReporterRoles_Changed;
            ObsaVex.SessionManager.get().ClientConfigReadyUpdated += ClientConfigReadyChanged;

            ReporterRoles_Changed(ObsaVex.SessionManager.get().ReporterRolesUsed);
            ClientConfigReadyChanged(ObsaVex.SessionManager.get().IsConfigReady());
        }

        private void AfterSetupParameters()
        {
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        simEventsHandler.SendTrainingSessionConnectedEventAsync().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        ElteNoPublic.Tools.Log.Error(ex, "Error sending event");
                    }
                });
        }

        void ShowBleedingPreparationPopupIfNeeded()
        {
            if (ObsaVex.SessionManager.get().isMasterClient() || ObsaVex.SessionManager.get().isBecomingMasterClient())
            {
                if (NetClientLib.NetClientManager.sGet().isBleedingSession() && 
                    hasBleeding.paramValue &&
                    ObsaVex.SessionManager.get().ManikinType != ManikinNameEnum.SIMMOM_ADVANCED &&
                    ObsaVex.SessionManager.get().ManikinType != ManikinNameEnum.SIMMOM)
                {
                    bool executionModeIsScenario = NetClientLib.NetClientManager.sGet().getExecutionMode() == NetRpcLib.Wcf.ExecutionMode.Scenario;

                    ElteNo.BleedingPreparationPopUp p = ElteNo.BleedingPreparationPopUp.sGet(_lleapSimulationEventHubHandlerService);
                    p.init(executionModeIsScenario, accumulatedBloodVolumeInitialized.paramValue ? accBloodLossDoc.paramValue : -1);
                    if (!p.Visible)
                    {
                        p.ShowDialog(parentForm);
                        if (DialogResult.OK == p.DialogResult)
                        {
                            resetBloodVolume.TriggerEvent(this, null);
                        }
                    }
                }
            }
        }

        void ShowFluidsPreparationPopupIfNeeded()
        {
            if (ObsaVex.SessionManager.get().isMasterClient() || ObsaVex.SessionManager.get().isBecomingMasterClient())
            {
                if (HasReplaceableHeadSkin && hasFluids.paramValue)
                {
                    bool executionModeIsScenario = NetClientLib.NetClientManager.sGet().getExecutionMode() == NetRpcLib.Wcf.ExecutionMode.Scenario;
                    ElteNo.FluidPreparationPopUp p = ElteNo.FluidPreparationPopUp.sGet(_lleapSimulationEventHubHandlerService);
                    p.init(executionModeIsScenario);
                    if (!p.Visible)
                    {
                        p.ShowDialog(parentForm);
                        if (DialogResult.OK == p.DialogResult)
                        {
                            OnFillPrimeFluidsSetup(true);
                        }
                    }
                }
            }
        }

        void SaveInternalCompressorEnabled(bool enableInternal)
        {
            if (InstructorApplication.Properties.Settings.Default.InternalCompressorEnabled != enableInternal)
            {
                InstructorApplication.Properties.Settings.Default.InternalCompressorEnabled = enableInternal;
                InstructorApplication.Properties.Settings.Default.Save();
            }
        }

        private void CompressorStateChanged(object sender, EventArgs args)
        {
            if (compressorState.paramValue == 2)
            {
                internalCompressorEnabled.paramValue = InstructorApplication.Properties.Settings.Default.InternalCompressorEnabled;    // Restore last state
            }
            else if (compressorState.paramValue == 1)
            {
                SaveInternalCompressorEnabled(false);
            }
            else if (compressorState.paramValue == 0)
            {
                SaveInternalCompressorEnabled(true);
                CompressorChangeRequestPending = true;
            }
        }

        public bool IsTurnOffCompressor
        {
            get { return !internalCompressorEnabled.paramValue; }
            set
            {
                if (value == IsTurnOffCompressor) return;   // No change, don´t do anything!

                internalCompressorEnabled.paramValue = !value;
                if (IsPaused && !value)
                {
                    CompressorChangeRequestPending = true;
                }
                else
                {
                    CompressorChangeRequestPending = false;
                }
                SaveInternalCompressorEnabled(!value);

                NotifyPropertyChanged(() => IsTurnOffCompressor);
            }
        }

        private void InternalCompressorEnabledChanged(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => IsTurnOffCompressor);
        }

        public bool IsMuteManikinSounds
        {
            get
            {
                switch (ObsaVex.SessionManager.get().ManikinType)
                {
                    case ManikinNameEnum.SIM3GBH:
                    case ManikinNameEnum.SIM3GInf:
                        return InstructorApplication.Properties.Settings.Default.IsMuteManikinSounds_ProblematicSims;
                    default:
                        return InstructorApplication.Properties.Settings.Default.IsMuteManikinSounds;
                }
            }

            set
            {
                switch (ObsaVex.SessionManager.get().ManikinType)
                {
                    case ManikinNameEnum.SIM3GBH:
                    case ManikinNameEnum.SIM3GInf:
                        InstructorApplication.Properties.Settings.Default.IsMuteManikinSounds_ProblematicSims = value;
                        break;
                    default:
                        InstructorApplication.Properties.Settings.Default.IsMuteManikinSounds = value;
                        break;
                }
                Global.VcaLib.SetMuteManikin(value);
                InstructorApplication.Properties.Settings.Default.Save();

                NotifyPropertyChanged(() => IsMuteManikinSounds);
            }
        }

        void LoadRFIDEnabled()
        {
            IsRFIDEnabled = InstructorApplication.Properties.Settings.Default.RFIDEnabled;
        }

        private void RFIDEnabledChanged(object sender, EventArgs args)
        {
            if (InstructorApplication.Properties.Settings.Default.RFIDEnabled != RFIDEnabled.paramValue)
            {
                InstructorApplication.Properties.Settings.Default.RFIDEnabled = RFIDEnabled.paramValue;
                InstructorApplication.Properties.Settings.Default.Save();
            }
            NotifyPropertyChanged(() => IsRFIDEnabled);
        }

        public bool IsRFIDEnabled
        {
            get
            {
                return RFIDEnabled.paramValue;
            }
            set
            {
                if (RFIDEnabled.paramValue == value) return;

                RFIDEnabled.paramValue = value;
                NotifyPropertyChanged(() => IsRFIDEnabled);
            }
        }

        private void PowerSaveModeChanged(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => IsPowerSaveMode);
        }

        public bool IsPowerSaveMode
        {
            get
            {
                return powerSaveMode.paramValue;
            }
            set
            {
                powerSaveMode.paramValue = value;
                NotifyPropertyChanged(() => IsPowerSaveMode);
            }
        }

        private void PatientGender_Changed(object sender, EventArgs args)
        {
            if (patientGender != null && patientGender.paramValue != "")
            {
                ElteNo.PatientManager.Get().Sex = ElteNo.PatientManager.GetSexFromString(patientGender.paramValue);
            }
        }

        private void PatientAge_Changed(object sender, EventArgs args)
        {
            if (patientAge != null)
            {
                ElteNo.PatientManager.Get().Age = patientAge.paramValue;
            }
        }

        private void UpdateGUIFromCapabilities()
        {
            paneManager.UpdateGUIFromCapabilities(ManikinCapabilitiesModel.get().GetHwFeatureGroups());
            NotifyPropertyChanged(() => StandardPanes);
        }

        private void OptionalFeaturesUpdated(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            ObsaVex.SessionManager.get().UpdateCapabilitiesDueToFeatureChange();
            paneManager.UpdateGUIDueToFeatureChange(ManikinCapabilitiesModel.get().GetHwFeatureGroups());
            NotifyPropertyChanged(() => StandardPanes);
        }

        private void Available_3G_Features_Changed(object sender, EventArgs args)
        {
            UpdateMenuItems();
        }

        private void getSpO2SelctionProbeID_Changed(object sender, EventArgs args)
        {
            m_spo2SelectedProbeID = hasSpO2MonitorProbeSetupChanged.paramValue;
        }

        private void ReporterRoles_Changed(List<uint> roles)
        {
            if (roles != null)
            {
                if (!ObsaVex.SessionManager.get().isMasterClient() && !ObsaVex.SessionManager.get().isBecomingMasterClient())
                {
                    ShowMainWindow();
                }

                if (ObsaVex.SessionManager.get().AnyReporterRoleUsed &&
                    !ObsaVex.SessionManager.get().AnyReporterRoleHasInstructorRights)
                {
                    // Lock, getting these allowed could be dangerous
                    Global.MainWindowLib.IsUnlockingGUIAllowed = false;
                    Global.MainWindowLib.IsGUILocked = true;
                }
                else
                {
                    Global.MainWindowLib.IsUnlockingGUIAllowed = false;
                    // Should only be somewhat unlocked if not in scenario mode. Allow to change settings if in manual/patientcase mode
                    Global.MainWindowLib.IsGUILocked = SAPS_ManualParameterSettingAllowed != null && (SAPS_ManualParameterSettingAllowed.paramValue.Equals("NO") || SAPS_ManualParameterSettingAllowed.paramValue.Equals("MAYBE"));
                    // Allow unlocking always, in case of rights from reporter roles for example
                    Global.MainWindowLib.IsUnlockingGUIAllowed = SAPS_ManualParameterSettingAllowed == null || !SAPS_ManualParameterSettingAllowed.paramValue.Equals("NO");
                }
            }
        }

        private void ClientConfigReadyChanged(bool configDone)
        {
            if (configDone)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    ShowMainWindow();
                }
            }
        }

        private void linkboxOrManikinConnected_Changed(object sender, EventArgs args)
        {
        }

        void RememberManikinType()
        {
            UpdateMenuItems();

            int oldManikinType = InstructorApplication.Properties.Settings.Default.VirtualManikinType;
           
            InstructorApplication.Properties.Settings.Default.VirtualManikinType = ObsaVex.ManikinTypeManager.GetManikinIntFromType(ObsaVex.SessionManager.get().ManikinType);

            if (InstructorApplication.Properties.Settings.Default.VirtualManikinType != oldManikinType)
            {
                InstructorApplication.Properties.Settings.Default.Save();
            }
        }

        bool AfterStartup()
        {
            try
            {
                ObsaVex.SessionManager.get().UpdateCapabilitiesDueToFeatureChange();
                paneManager.InitializeControls(_netClient, ManikinCapabilitiesModel.get().GetHwFeatureGroups());
                SetIsPatientCaseMode(StartupLib.IsPatientCaseMode);
                UpdateDebriefingState(StartupLib.DebriefingEnabled);
                StartupLib.ParameterInitialiseInvoke();
                PerformCommonInitialization();
                NetDataLib.ClientFacade.sGet().SetReceiveContentFilter(195u);
                InternalCompressorEnabledChanged(null, null);
                CompressorStateChanged(null, null);
                LoadRFIDEnabled();
                UpdateGUIFromCapabilities();
                UpdateApplicationTitle();

                StartupLib.SetReconnectDelegates(ConnectionLost, ConnectionRestored);
                
                ElteNoPublic.Tools.Tools.SetOnRestartDelegate(OnRestart);

                StartupLib.StartParameterUpdate(10);

                StartupLib.StartConnectionCheck();
            }
            catch (Exception ex)
            {
                LogException(ex, "AfterStartup failed");
                return false;
            }
            return true;
        }

        void UpdateDebriefingState(bool debriefingEnabled)
        {
            Global.StatusLib.DebriefingEnabled = debriefingEnabled;
        }

        #region Menu stuff
        public ObservableCollection<FrameworkElement> CustomMenuItems
        {
            get { return _customMenuItems; }
            set { _customMenuItems = value; }
        }

        bool isPatientCaseMode = false;
        public bool IsPatientCaseMode
        {
            get { return isPatientCaseMode; }
        }

        public bool IsScenarioMode
        {
            get { return !isPatientCaseMode && !ObsaVex.SessionManager.get().IsOnTheFly; }
        }

        public bool IsThemeMode
        {
            get { return ObsaVex.SessionManager.get().IsOnTheFly; }
        }

        public bool IsMaster
        {
            get { return ObsaVex.SessionManager.get().isMasterClient() || ObsaVex.SessionManager.get().isBecomingMasterClient(); }
        }
        
        private void SetIsPatientCaseMode(bool isPatientCaseMode)
        {
            if (rfidVM != null)
            {
                rfidVM.AutoMode = isPatientCaseMode;
            }
            this.isPatientCaseMode = isPatientCaseMode;
            paneManager.SetIsPatientCaseMode(isPatientCaseMode);
            NotifyPropertyChanged(() => IsPatientCaseMode);
            NotifyPropertyChanged(() => IsScenarioMode);
            NotifyPropertyChanged(() => IsThemeMode);
            AvailableLanguages_Changed(null, null);
        }

        void PerformCommonInitialization()
        {
            NetClientLib.NetClientManager.sGet().addOldJobs();
        }

        string applicationTitle = "";
        public string ApplicationTitle
        {
            get { return applicationTitle;  }
        }

        void UpdateApplicationTitle()
        {
            try
            {
                string version = AssemblyInfo.GetAssemblyInfo(AssemblyInfoEnum.Title);
                string mode = "";

                if (isPatientCaseMode)
                    mode = Translator.gettextTranslate("MainView_PatientCaseMode");
                else if (ObsaVex.SessionManager.get().IsOnTheFly)
                    mode = Translator.gettextTranslate("MainView_ManualMode");
                else
                    mode = Translator.gettextTranslate("MainView_ScenarioMode");

                string[] patientData = currentSessionDescriptor.paramValue.Split('-');

                string patientAndDescription = null;
                if (patientData.Length == 2 && patientData[1].Trim().Length > 0)
                {
                    patientAndDescription = Translator.gettextTranslate(patientData[0].Trim()) + " - " + Translator.gettextTranslate(patientData[1].Trim());

                    if (isPatientCaseMode)
                    {
                        patientAndDescription = Translator.patientNameTranslate(patientData[0].Trim()) + " - " + Translator.patientShortDescriptionTranslate(patientData[1].Trim());
                    }
                }
                else if (patientData.Length == 1)
                {
                    patientAndDescription = Translator.gettextTranslate(patientData[0].Trim());
                }
                else
                {
                    patientAndDescription = currentSessionDescriptor.paramValue;
                }

                var manikinName = ObsaVex.ManikinTypeManager.GetManikinDisplayName(ObsaVex.SessionManager.get().ManikinType);
                if(ObsaVex.SessionManager.get().IsVirtualManikin)
                {
                    manikinName = InstructorApplication.Properties.Resources.Virtual + " " + manikinName;
                }

                applicationTitle = String.Format("{0} - {1} - {2} - {3}", patientAndDescription, manikinName, mode, version);
                if (IsPaused)
                {
                    applicationTitle = InstructorApplication.Properties.Resources.TitlePauseText + " - " + applicationTitle;
                }
                NotifyPropertyChanged(() => ApplicationTitle);
            }
            catch (Exception e)
            {
                LogTrace("UpdateApplicationTitle: " + e.ToString());
            }
        }

        private void onAuscultationMuteRequested(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (ObsaVex.SessionManager.get().isMasterClient() || ObsaVex.SessionManager.get().isBecomingMasterClient())
            {
                Thread t = new Thread(new ThreadStart(requestAuscultationMuteFromUserDelegate));
                t.Start();
            }
        }

        bool auscultationFocusRequestOpen = false;
        private void requestAuscultationMuteFromUserDelegate()
        {
            if (auscultationFocusRequestOpen)
                return;
            auscultationFocusRequestOpen = true;
            if (System.Windows.Forms.MessageBox.Show(NetParamLibCS.CultureConverter.translate("DoYouWantToInitiateAuscultationFocus"), NetParamLibCS.CultureConverter.translate("Request"), System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                docEventInitiateAuscultationMute.TriggerEvent(null, null);
            }
            auscultationFocusRequestOpen = false;
        }

        // Session is loaded from the client (typically a user has pressed a button to load a state file, a scenario file or start a new session in one of the other ways)
        void OnStartSession(EventEnum? ev = null, bool isAfterDebrief = false, ElteNoPublic.Startup.Debriefing overrideDebriefSystem = null)
        {
            CloseWindowsForNewSession();
            disableDebriefLaunch.paramValue = !isAfterDebrief;

            if (ExitWithoutSavingLog(ev))
            {
                if (isAfterDebrief || ContinueWithoutSavingTheme(ev))
                {
                    ObsaVex.SessionManager.get().SetStopScenarioReason("StartSession");

                    CollectSessionFiles(
                        delegate()
                        {
                            layoutManager.SaveLastLayout();

                            bool isLastIAConnected = false;
                            if (StartupLib.IsSessionChanged && StartupLib.DebriefingEnabled && IsLastIAConnected())
                            {
                                isAfterDebrief = true;
                                isLastIAConnected = true;
                            }

                            if (!Global.StatusLib.DebriefingAvailable && overrideDebriefSystem == null)
                            {
                                StartupLib.ReselectDebriefingSystem();
                            }
                            else if(overrideDebriefSystem != null)
                            {
                                StartupLib.SelectDebriefSystem(overrideDebriefSystem, false);
                            }

                            if (NetClientLib.NetClientManager.sGet().isServerConnectionOk())
                            {
                                if (!Startup(isAfterDebrief, isLastIAConnected) && debriefEvent.paramValue)  // Exit if shutting down after debriefing. Something is wrong
                                    Application.Current.Shutdown(1);

                                Global.VcaLib.IsManikinSpeakOpen = false;   // Assume close
                            }
                            else
                            {
                                StartupLib.CloseMeansCloseDialog = true; // Or we might get a loop restarting to load the session and taking us to select exec mode
                                if (!StartupLib.ReselectExecutionMode())
                                    return;     // In this case we don´t reset the paint etc, it might have been a mistake to start a new session

                                UpdateExecutionMode(UpdateExecutionModeReasonEnum.StartNewSession);

                                paneManager.ReloadEvents();
                                paneManager.ReloadLog();
                            }
                        }
                        );
                }
            }
        }

        protected void OnReloadSession()
        {
            paneManager.SessionStarting();
            Global.StatusLib.ResetWarnings();

            Global.VcaLib.IsManikinSpeakOpen = false;

            layoutManager.SaveLastLayout();
            ObsaVex.SessionManager.get().reloadScenario();
            UpdateExecutionMode(UpdateExecutionModeReasonEnum.StartNewSession);

            paneManager.ReloadLog();
            paneManager.ReloadEvents();
        }

        protected void OnToggleScenarioExecuterMode()
        {
            executerRunningMode.paramValue = executerRunningMode.paramValue == 0 ? 1 : 0;
        }

        protected void OnGoToDebriefViewer()
        {
            disableDebriefLaunch.paramValue = false;

            if (ContinueWithoutSavingTheme())
            {
                ObsaVex.SessionManager.get().SetStopScenarioReason("Debrief");

                var usingSimCaptureServers = ObsaVex.MasterManager.get().IsUsingSimCaptureServer;
                disableDebriefUpload.paramValue = usingSimCaptureServers;

                TriggerDebrief(true);

                if (usingSimCaptureServers)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                        {
                            ObsaVex.SessionManager.get().UpdateSavedSessionTime();

                            if (!haveShownStartNewSessionWindowAfterDebrief)
                            {
                                haveShownStartNewSessionWindowAfterDebrief = true;
                                OnStartSession(EventEnum.StartNewSession, true, StartupLib.GetDebriefingSystem());
                            }
                        });
                }
            }

        }

        private void TriggerDebrief(bool showProgressDialog)
        {
            if (debriefingSystem_MissingOrLost.paramValue == (int)NetRpcLib.DebriefingState.Missing)
            {
                Messenger.Publish(EventEnum.DebriefingMissing);
            }
            else
            {
                if (NetClientLib.NetClientManager.sGet().isServerConnectionOk())
                {
                    Global.VcaLib.IsManikinSpeakOpen = false;

                    if (!debriefEvent.paramValue)
                    {
                        if (showProgressDialog)
                        {
                            StartupLib.ShowInProgress(Translator.gettextTranslate("DebriefingInProgress"));
                        }
                        debriefEvent.paramValue = true;
                        debriefEvent.TriggerEvent(null, null);
                    }
                }
            }
        }

        bool EncryptFile(string inFile, string outFile)
        {
            byte[] KEY_128 = new byte[24]; // placeholder: 24-byte key goes here
            byte[] IV = new byte[8]; // placeholder: 8-byte IV goes here
            try
            {
                if (System.IO.File.Exists(outFile))
                {
                    return false;
                }
                using (Stream outFs = File.Create(outFile))
                {
                    using (Stream inFs = File.OpenRead(inFile))
                    {
                        using (var cs = new Simbox.Crypt(outFs, Simbox.Crypt.Direction.Encrypt, IV, KEY_128))
                        {
                            byte[] buffer = new byte[1024]; ;
                            int count;

                            while ((count = inFs.Read(buffer, 0, buffer.Length)) > 0)
                                cs.Write(buffer, 0, count);

                            cs.FlushFinal();
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
            return false;
        }

        string ReadSessionDateTimeFromLog(string file)
        {
            try
            {
                Zalrevel.UnifiedLogLib.Log log = null;
                LiquidTechnologies.Runtime.SerializationContext ctx = new LiquidTechnologies.Runtime.SerializationContext();
                ctx.IgnoreUnknownAttributes = true;
                ctx.IgnoreUnknownElements = true;
                using (var sr = File.OpenText(file))
                {
                    string content = sr.ReadToEnd();
                    log = (Zalrevel.UnifiedLogLib.Log)Zalrevel.UnifiedLogLib.ClassFactory.FromXml(content, ctx);
                }
                if (log != null)
                {
                    var dt = log.SessionDateTime_UTC.AsDateTime;
                    return dt.ToString("yyyy_MM_dd_HH_mm_ss");
                }
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
            return null;
        }

        void OnDebriefFilesReady(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            if (ObsaVex.SessionManager.get().isMasterClient() && ConfigurationManager.AppSettings["logAutoSaveEnable"] == "true")
            {
                try
                {
                    string[] files = collectedDebriefFiles.paramValue.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                    string autoSaveFolder = Path.Combine(ObsaVex.FolderManager.Get().GetLocalSavedSessionFolder(), "AutoSave");
                    if (!Directory.Exists(autoSaveFolder))
                    {
                        Directory.CreateDirectory(autoSaveFolder);
                    }

                    string downloadFolder = Path.Combine(autoSaveFolder, "download");
                    if (Directory.Exists(downloadFolder))
                        Directory.Delete(downloadFolder, true);
                    Directory.CreateDirectory(downloadFolder);

                    string sessionTime = null;
                    foreach (var file in files)
                    {
                        string targetFile = GetPathInsideFolder(downloadFolder, file);
                        if (targetFile == null)
                        {
                            continue;
                        }

                        if (file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".wv", StringComparison.OrdinalIgnoreCase))
                        {
                            if (file.Contains("EventLog.xml") || file.Contains("SimulationActivity.xml"))
                            {
                                try
                                {
                                    string tmpFile = Path.GetTempFileName();
                                    NetClientLib.NetClientManager.sGet().downloadFileAndWait(Path.Combine(ObsaVex.FolderManager.Get().SessionFolder, Path.GetFileName(file)), tmpFile);
                                    if (file.Contains("EventLog.xml"))
                                    {
                                        sessionTime = ReadSessionDateTimeFromLog(tmpFile);
                                    }
                                    Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                                    EncryptFile(tmpFile, targetFile + ".cy9");
                                    File.Delete(tmpFile);
                                }
                                catch (Exception e)
                                {
                                    NetDataLib.ClientWarningManager.get().reportException(e);
                                }
                            }
                            else
                            {
                                if (!file.ToLower().Contains("playback.xml"))
                                {
                                    NetClientLib.NetClientManager.sGet().downloadFileAndWait(Path.Combine(ObsaVex.FolderManager.Get().SessionFolder, Path.GetFileName(file)), targetFile);
                                    if (file.Equals("EventLog.xml"))
                                    {
                                        sessionTime = ReadSessionDateTimeFromLog(targetFile);
                                    }
                                }
                            }
                        }
                        else if (file.EndsWith(".cy9", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string tmpFile = Path.GetTempFileName();
                            NetClientLib.NetClientManager.sGet().downloadFileAndWait(Path.Combine(ObsaVex.FolderManager.Get().SessionFolder, Path.GetFileName(file)), tmpFile);
                            string outfile = targetFile;
                            Directory.CreateDirectory(Path.GetDirectoryName(outfile));
                            File.Copy(tmpFile, outfile);
                        }
                    }

                    var name = SAPS_ScenarioName.paramValue;
                    if (sessionTime == null)
                    {
                        sessionTime = "0000_00_00_00_00_00";
                    }
                    var zipTarget = Path.Combine(autoSaveFolder, sessionTime + "_" + name + ".ssx");
                    if (File.Exists(zipTarget))
                        File.Delete(zipTarget);
                    SapsMonitorNS.zipManager.get().zipFolder(downloadFolder, zipTarget);

                    if (IsMaster)
                    {
                        string cprEventsData = null;
                        string cprConfigData = null;
                        if (PerformanceManager.Instance.EnableQCPRCompressions || PerformanceManager.Instance.EnableQCPRVentilations)
                        {
                            var cprEventsPath = Path.Combine(downloadFolder, "CPR", "CPREvents.xml");
                            cprEventsData = File.Exists(cprEventsPath) ? File.ReadAllText(cprEventsPath) : null;

                            var cprConfigsPath = Path.Combine(downloadFolder, "CPR", "CPRGuidelines.xml");
                            cprConfigData = File.Exists(cprConfigsPath) ? File.ReadAllText(cprConfigsPath) : null;
                        }

                        Task.Factory.StartNew(async () =>
                        {
                            try
                            {
                                await simEventsHandler.SendTrainingSessionEndEventAsync(cprEventsData, cprConfigData).ConfigureAwait(false);
                                await simEventsHandler.SendManikinLifetimeEventAsync().ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                ElteNoPublic.Tools.Log.Error(ex, "Error sending event");
                            }
                        });
                    }

                    Directory.Delete(downloadFolder, true);

                    var saveSsxs = Directory.GetFiles(autoSaveFolder);
                    if (saveSsxs != null && saveSsxs.Length > int.Parse(ConfigurationManager.AppSettings["logAutoSaveMaxCount"]))
                    {
                        var oldestSsx = saveSsxs.OrderBy(q => q).ToList()[0];
                        if (oldestSsx != zipTarget)
                        {
                            File.Delete(oldestSsx);
                        }
                    }
                }
                catch (Exception e)
                {
                    NetDataLib.ClientWarningManager.get().reportException(e);
                }
                finally
                {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                    {
                        if (sessionFilesCollected != null)
                        {
                            sessionFilesCollected.Set();
                        }
                    });
                }
            }

            if (disableDebriefUpload.paramValue)
            {
                return;
            }

            StartupLib.CloseInProgress();

            Thread t = new Thread(
                new ParameterizedThreadStart(
                    delegate(object o)
                    {
                        ElteNoPublic.Startup.Debriefing currentAVS2Server = null;
                        if (ObsaVex.MasterManager.get().IsUsingSimViewServer)
                        {
                            string hostName = ObsaVex.MasterManager.get().avs2ServerNameDoc.paramValue;

                            // Look up server before doing anything else (before cursor changes etc), to avoid possible delays causing nothing to be found
                            SelectDebriefingViewModel selectViewModel = new SelectDebriefingViewModel(_lleapSimulationEventHubHandlerService);
                            selectViewModel.Start();
                            List<IPAddress> addressesBeforeUpdatingClient = new List<IPAddress>();
                            for (int retries = 0; retries < 30; retries++) // Wait a total of 3 seconds if the selected has been selected at IA startup. This is totally speculative, because visual studio takes a loooong time to start
                            {
                                if (selectViewModel.HasSimViewServers)
                                {
                                    foreach (Debriefing debriefingSystem in selectViewModel.SimViewServers)
                                    {
                                        if (debriefingSystem.Hostname.Equals(hostName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            if (debriefingSystem.IpList == null) break;

                                            addressesBeforeUpdatingClient = debriefingSystem.IpList;
                                            break;
                                        }
                                    }

                                    if (addressesBeforeUpdatingClient.Count > 0) break;
                                }
                                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (ThreadStart)delegate ()
                                    {
                                        // This is it, just showing simple update to take away cpu while waiting to look up server IP address
                                    });
                                Thread.Sleep(100);  // It is ok to delay the dialog, not optimal, BUT better than allowing it to show UNREASONABLE delays due to environment
                            }
                            selectViewModel.Stop(ElteNoPublic.Wizard.StopMethod.Finish);

                            string hostNameToUse = hostName;
                            if (addressesBeforeUpdatingClient.Count > 0)
                            {
                                System.Net.IPAddress bestCandidateBeforeUpdatingClient = NetDataLib.NetworkTools.PingToFindBestIP(250, addressesBeforeUpdatingClient);
                                if (bestCandidateBeforeUpdatingClient != null)
                                {
                                    hostNameToUse = bestCandidateBeforeUpdatingClient.ToString();
                                }
                            }

                            currentAVS2Server = StartupLib.GetDebriefingSystem(); // Need to save old server

                            System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            string sessionID = ObsaVex.MasterManager.get().avs2SessionID.paramValue;
                            NetClientLib.NetClientManager.sGet().ReleaseDebriefingSystem(sessionID);

                            System.Windows.Forms.Cursor.Current = oldCursor;
                            AVS2.Debrief.startDebriefApp(
                                sessionID,
                                (int)ObsaVex.SessionManager.get().SessionLicense,
                                hostNameToUse,
                                true);
                        }
                        else
                        {
                            ElteNo.StartScenarioForm.DontBringToFrontWhenUsingEcoHub = true;
                        }

                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                            {
                                ObsaVex.SessionManager.get().UpdateSavedSessionTime();

                                if (!haveShownStartNewSessionWindowAfterDebrief)
                                {
                                    haveShownStartNewSessionWindowAfterDebrief = true;
                                    OnStartSession(EventEnum.StartNewSession, true, currentAVS2Server);         // Operating with server on this tread. Bad, but no problem here because this is a thread used for ending.
                                }
                            });

                        currentAVS2Server = StartupLib.GetDebriefingSystem();
                        if (currentAVS2Server != null)
                        {
                            ObsaVex.SessionManager.get().SetStopScenarioReason("StartSession");
                        }
                    }
                )
            );
            t.Start();
        }

        private static string GetPathInsideFolder(string folder, string relativePath)
        {
            string folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(folder, relativePath));
            return full.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        AutoResetEvent sessionFilesCollected;

        void CollectSessionFiles(Action callbackWhenDone)
        {
            _collectedSessionFiles = true;
            if (ConfigurationManager.AppSettings["logAutoSaveEnable"] == "true" && NetClientLib.NetClientManager.sGet().isServerConnectionOk())
            {
                NetDataLib.ClientWarningManager.get().reportTrace("Collecting session files");

                var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                dispatcher.Invoke(() => sessionFilesCollected = new AutoResetEvent(false));

                disableDebriefUpload.paramValue = true;
                TriggerDebrief(false);

                new Thread(() =>
                    {
                        sessionFilesCollected.WaitOne(int.Parse(ConfigurationManager.AppSettings["logAutoSaveTimeout"]));
                        sessionFilesCollected = null;
                        dispatcher.Invoke(
                            () =>
                            {
                                NetDataLib.ClientWarningManager.get().reportTrace("Session file collection done");
                                if (callbackWhenDone != null)
                                {
                                    callbackWhenDone();
                                }
                            });
                    }).Start();
            }
            else
            {
                if (callbackWhenDone != null)
                {
                    callbackWhenDone();
                }
            }
        }
        #endregion

        public void ShowMainWindow()
        {
            if (!Application.Current.MainWindow.IsVisible && ObsaVex.SessionManager.get().IsWaitingForReporterRoles)
            {
                return;
            }

            if (!Application.Current.MainWindow.IsVisible)
            {
                Application.Current.MainWindow.Show();
            }
            
            // Show also a startOrEditSessionDialog if paused mode
            if (centiSeconds == null || centiSeconds.paramValue == 0)
            {
                if (pauseEvent == null || pauseEvent.paramValue)
                {
                    if (startOrEditDialog == null || !startOrEditDialog.IsVisible)
                    {
                        if (firstTime == false)
                        {
                            startOrEditDialog = new StartOrEditSessionDialog(_clientLeft, _clientTop, _clientWidth, _clientHeight, _lleapSimulationEventHubHandlerService);
                            startOrEditDialog.Closed += (s, e) =>
                            {
                                startOrEditDialog = null;
                                rfidVM.AckNack.AfterStartOrEditDialog();
                            };

                            rfidVM.AckNack.BeforeStartOrEditDialog();

                            EditingBeforeStarting = false;  // Will make for normal start
                            startOrEditDialog.Show();
                        }
                    }
                }
            }

            if (clientWarningDlg != null)
            {
                if (clientWarningDlg.HasUnclearedWarnings())
                {
                    clientWarningDlg.ClearAllWarnings();
                    clientWarningList.Show();
                }
            }

            firstTime = false;

            inputDialog.MainWindowShown();
            ElteNo.Startup.EcoHubSelectUsersViewModel.Get(_lleapSimulationEventHubHandlerService).MainWindowShown();
            ElteNo.Startup.SimCaptureRegistrationViewModel.Get(_lleapSimulationEventHubHandlerService).MainWindowShown();
            layoutManager.MainWindowShown();
        }

        void HideMainWindow()
        {
            ElteNo.MediaTransferManager.get().OnHideMainWindow();
            layoutManager.HideMainWindow();

            if (startOrEditDialog != null && startOrEditDialog.IsVisible)
            {
                startOrEditDialog.Close();
            }

            Application.Current.MainWindow.Hide();

            if (clientWarningDlg != null && clientWarningDlg.Visible)
            {
                clientWarningDlg.Hide();
            }

            if (timerDialog != null && !timerDialog.IsClosed)
            {
                timerDialog.Close();
            }
        }

        void DebriefStatusChanged(object sender, EventArgs args)
        {
            if (debriefEvent.paramValue)
            {
                if (!disableDebriefUpload.paramValue)
                {
                    StartupLib.ShowInProgress(Translator.gettextTranslate("DebriefingInProgress"));
                }
                ObsaVex.SessionManager.get().UpdateSavedSessionTime();
                HideMainWindow();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            }
            else
            {
                haveShownStartNewSessionWindowAfterDebrief = false;
            }
        }

        private void OnDebriefFilesUploadFailed(object sender, EventArgs args)
        {
            if (debriefFilesUploadFailed.paramValue == 1)   // 1 == RequestResult.Failed
            {
                Messenger.Publish(EventEnum.DebriefingFailed);
                debriefFilesUploadFailed.paramValue = 0;
            }
        }

        private void OnDebriefingSystem_MissingOrLost(object sender, EventArgs args)
        {
            if (debriefingSystem_MissingOrLost.paramValue != (int)NetRpcLib.DebriefingState.Missing)
            {
                Messenger.Publish(EventEnum.DebriefingConnectionRestored);
            }
        }

        private void OnTransferMedia()
        {
            ElteNo.MediaTransferManager.get().ShowDialog();
        }

        private void OnAutoLabReports()
        {
            ElteNo.ReportManager.get().ShowDialog();
        }

        void OnUseDebriefingChanged(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => IsUsingDebriefSystem);
        }

        void OnMasterChanged(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => ShowReloadMenu);
        }

        public bool IsUsingDebriefSystem
        {
            get
            {
                return ObsaVex.MasterManager.get().IsUsingDebriefSystem();
            }
        }

        public bool ShowReloadMenu
        {
            get
            {
                return !isPatientCaseMode && ObsaVex.SessionManager.get().isMasterClient();
            }
        }

        public bool IsDebug
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        bool isPaused = false;
        public bool IsPaused
        {
            get
            {
                return isPaused;
            }
        }

        void SetPaused(bool paused)
        {
            Global.MainWindowLib.IsPaused = paused;
            isPaused = paused;
            paneManager.SetPaused(paused);
            NotifyPropertyChanged(() => IsPaused);
            UpdateApplicationTitle();
        }

        void SetLinkboxDisconnected(bool linkboxDisconnected)
        {
            paneManager.SetLinkboxDisconnected(linkboxDisconnected);
            Manikin_PC_StatusManager.Instance.LostConnectionWithLinkboxOrManikin();
        }

        public void TogglePaused()
        {
            if (!Pause())
            {
                StartOrResume();
            }
        }

        public void StartOrResume()
        {
            if (pauseEvent != null && pauseEvent.paramValue == true)
            {
                bool editingBeforeStarting = EditingBeforeStarting;
                EditingBeforeStarting = false;
                if (editingBeforeStarting && IsThemeMode && ObsaVex.SessionManager.get().IsAHealthyTheme(SAPS_ScenarioName.paramValue))  // Should ask if wants to save as user theme
                {
                    ICustomMessageDialog disablablediag = CustomMessageDialog.Create("AskSaveHealthy", true);
                    if (!disablablediag.IsDisabled)
                    {
                        disablablediag.SetupButtons(Translator.gettextTranslate("SaveAsNewTheme"),
                                                    Translator.gettextTranslate("HintForSavingEditedHealthy"),
                                                    Translator.gettextTranslate("SaveAsNewThemeYesButton"), Translator.gettextTranslate("SaveAsNewThemeYesButtonTooltip"),
                                                    Translator.gettextTranslate("SaveAsNewThemeNoButton"), Translator.gettextTranslate("SaveAsNewThemeNoButtonTooltip"),
                                                    "", "", "", "");
                        disablablediag.ShowDialog();
                        if (CustomDialogResult.Button1 == disablablediag.DialogResult)
                        {
                            paneManager.SaveTheme();
                        }

                        var canShow = disablablediag.DialogResult == CustomDialogResult.Button1 ? "SaveTheme" : "NotSaveTheme";
                        if (disablablediag.LastChoice != null)
                        {
                            canShow = canShow + "_DoNotShowAgain";
                        }
                        Zalrevel.Events.Models.UserInteraction ui = new Zalrevel.Events.Models.UserInteraction();
                        ui.PageContext = "AskAboutSavingEditedHealthyPatient";
                        ui.TransitionData = new Zalrevel.Events.Models.Common.UserInteractionTransitionData();
                        ui.TransitionData.InteractionType = Zalrevel.Events.Models.Enums.InteractionType.SelectButton;
                        ui.TransitionData.Value = canShow;
                        Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService.Instance(null).SendUserInteractionEventAsync(ui);
                    }
                }

                overridePowerSaveMode.paramValue = false;
                startEvent.TriggerEvent(null, null);
                startedByIADoc.paramValue = true;

                if (CompressorChangeRequestPending && internalCompressorEnabled.paramValue)
                {
                    // The compressor change request got stuck. Trigger a restart again
                    internalCompressorEnabled.paramValue = false;
                    internalCompressorEnabled.paramValue = true;
                    CompressorChangeRequestPending = false;
                }
            }
        }

        bool CompressorChangeRequestPending = false;
        public bool EditingBeforeStarting { get; set; }
        public bool Pause()
        {
            if (pauseEvent != null && pauseEvent.paramValue == false)
            {
                pauseEvent.TriggerEvent(null, null);
                return true;
            }
            return false;
        }

        private void CloseWindowsForNewSession()
        {
            if (clientWarningList != null)
            {
                clientWarningList.Hide();
            }
            CtgInstructorMonitor_VM.CloseEFMEditor();
        }

        void OnEndSession()
        {
            CloseWindowsForNewSession();

            ObsaVex.SessionManager.get().ReportSessionEnded();
            CheckCompressorLeakageWarning();
            CheckIVFilter();
            new EndSessionDialog(_lleapSimulationEventHubHandlerService).ShowDialog();
        }

        void OnAddTrend()
        {
            ElteNo.TrendHandlerControllerGUI.get().addTrend();
        }

        void OnAddHandler()
        {
            ElteNo.TrendHandlerControllerGUI.get().addHandler();
        }

        void OnCalibrateIVFlow()
        {
            if (calDialog == null)
                calDialog = new ElteNo.FlowMeterCalibrationWizard(_lleapSimulationEventHubHandlerService);
            calDialog.InitCalibration();
            calDialog.ShowDialog();
        }

        void OnChangeIVFilter()
        {
            filterDialog.ChangeIVFilter();
        }

        void CheckCompressorLeakageWarning()
        {
            paneManager.GetWarningManager().ShowCompressorLeakageAlarmIfTriggered();
        }

        void CheckIVFilter()
        {
            filterDialog.CheckIVFilter();
        }

        void CheckStatistics()
        {
            if (IsPaused)
                System.Windows.Forms.MessageBox.Show(NetParamLibCS.CultureConverter.translate("Manikin statistics cannot be retrieved while in pause mode, please start/resume the session and try again."));
            else
            {
                if (statsDialog == null)
                    statsDialog = new ElteNo.StatisticsDialog(_lleapSimulationEventHubHandlerService);
                statsDialog.Show();
            }
        }

        private void OnResetBloodCounter()
        {
            overridePowerSaveMode.paramValue = true;
            pauseEvent.TriggerEvent(null, null);
            resetBloodVolume.TriggerEvent(this, null);
            LogTrace("Blood Counter is reset");
        }

        void OnCalibrateBP()
        {
            if (bpCuffCalDialog == null)
                bpCuffCalDialog = new ElteNo.BloodPressureCuffCalibrationWizard(_lleapSimulationEventHubHandlerService);
            bpCuffCalDialog.InitCalibration();
            bpCuffCalDialog.ShowDialog();
        }

        void OnCalibrateLungValves()
        {
            if (lungCalDialog == null)
                lungCalDialog = new ElteNo.LungCalibrationDialog(_lleapSimulationEventHubHandlerService);
            lungCalDialog.InitCalibration();
            lungCalDialog.ShowDialog();
        }

        FillPrimeFluidsWizardWindow primeFuildsWzrd = null;
        void OnFillPrimeFluidsSetup(bool isIncremented = false)
        {
            if (HasReplaceableHeadSkin) 
            {
                primeFuildsWzrd = new FillPrimeFluidsWizardWindow();
                if (isIncremented)
                    primeFuildsWzrd.IncrementIndex();
                primeFuildsWzrd.ShowDialog();
            }
        }

        SpO2MonitorProbeSetupWizardWindow setupSpO2 = null;

        void OnSpO2MonitorProbeSetup()
        {
            ManikinNameEnum ManikinType = ObsaVex.SessionManager.get().ManikinType;

            var manModel = ManikinCapabilitiesModel.get();

            if (manModel.IsSensorCompatible("Zalrevel.Sensor.SpO2 left side", PlatformNameEnum.StandAlone, ManikinType) ||
                manModel.IsSensorCompatible("Zalrevel.Sensor.SpO2 right side", PlatformNameEnum.StandAlone, ManikinType))
            {
                setupSpO2 = new SpO2MonitorProbeSetupWizardWindow();
                SpO2MonitorProbeSetupWizardViewModel vm = setupSpO2.DataContext as SpO2MonitorProbeSetupWizardViewModel;
                vm.onSpO2MonitorProbeSetup += SetupSpO2MonitorProbe;
                vm.SpO2MonitorProbeSetupIndex(hasSpO2MonitorProbeSetupChanged.paramValue);
                setupSpO2.ShowDialog();
            }
        }

        private void SetupSpO2MonitorProbe(string configData)
        {
            hasSpO2MonitorProbeSetupChanged.paramValue = configData;
        }

        void ConnectionLost()
        {
            lastSessionID = ObsaVex.SessionManager.get().getLastStartedSimulationID();
            NetClientLib.NetClientManager.sGet().stopClient();
            
            Manikin_PC_StatusManager.Instance.SimEngineLostConnection();
        }

        ConnectionRestoredResult ConnectionRestored()
        {
            // First check if we can make a new connection
            int msID = ObsaVex.SessionManager.get().getCurrentSimulationID();
            if (msID == 0)
            { // Server crashed and we did not connect before something happened.
                NetDataLib.ClientWarningManager.get().addDataToLocalLog("ConnectionRestored: TryAgain due to currentId = 0"); // Logging encrypted info
                return ConnectionRestoredResult.TryAgain;
            }
            else if (msID != lastSessionID || lastSessionID == 0)
            {
                ICustomMessageDialog md = CustomMessageDialog.Create("sessionDiffers");
                md.SetupButtons(Translator.gettextTranslate("SessionDiffersTitle"), Translator.gettextTranslate("SessionDiffersText"), Properties.Resources.ButtonOk, Properties.Resources.ButtonOk, "", "", "", "", "", "");
                md.ShowDialog();
                NetDataLib.ClientWarningManager.get().addDataToLocalLog(Translator.gettextTranslate("SessionDiffersText")); // Logging encrypted info
                RaiseRequestClose(false);
                return ConnectionRestoredResult.ServerRestart;
            }
            try
            {
                NetClientLib.NetClientManager.sGet().addOldJobs();

                Manikin_PC_StatusManager.Instance.SimEngineReconnected();

                UpdateExecutionMode(UpdateExecutionModeReasonEnum.Reconnect);

                StartupLib.StartParameterUpdate(10);
                StartupLib.StartConnectionCheck();
                return ConnectionRestoredResult.ServerBackAndKnown;
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e, "Failed to reconnect");
                return ConnectionRestoredResult.TryAgain;
            }
        }

        private static int GetConnectedClientsCount(NetDataLib.ClientType clientType)
        {
            int numClients = 0;

            NetDataLib.ClientInfo[] infos = NetClientLib.NetClientManager.sGet().getRegisteredClientInfos();
            foreach (NetDataLib.ClientInfo info in infos)
            {
                if (info.ClientType == clientType)
                {
                    numClients++;
                }
            }

            return numClients;
        }

        private static bool AskEndSessionIfMultipleIAConnected()
        {
            try
            {
                int numClients = GetConnectedClientsCount(NetDataLib.ClientType.ctInstructorApplication);

                if (numClients > 1)
                {
                    if (System.Windows.Forms.MessageBox.Show(InstructorApplication.Properties.Resources.OtherInstructorApplicationsConnected, InstructorApplication.Properties.Resources.EndSessionQuestion, MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                LogException(e, "AskEndSessionIfMultipleIAConnected: ");
                return false;
            }
        }

        private static bool IsLastIAConnected()
        {
            try
            {
                int numClients = GetConnectedClientsCount(NetDataLib.ClientType.ctInstructorApplication);

                if (numClients > 1)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogException(e, "IsLastIAConnected: ");
                return false;
            }
        }

        #region Closing
        public event Action RequestClose;

        public void RaiseRequestClose(bool askSave)
        {
            this.askSave = askSave;
            if (RequestClose != null)
            {
                RequestClose();
            }
        }

        public void SessionEndedByOthers()
        {
            // Unless we cleared master, close IA
            if (!clearedMasterMyself)
            {
                HideMainWindow();

                if (!StartupLib.Startup(false, false))
                {
                    RaiseRequestClose(false);
                }
            }
            clearedMasterMyself = false;
        }

        static bool clearedMasterMyself = false;
        bool? askSave = null;

        public bool ContinueWithoutSavingTheme(EventEnum? ev = null)
        {
            bool exit = true;
            if (ObsaVex.SessionManager.get().UnsavedEditedStates.Count > 0)
            {
                string text = Properties.Resources.MessageBoxLib_EditedStatesNotSaved;
                string title = Properties.Resources.MessageBoxLib_EditedStatesNotSavedTitle;
                string yesButton = Properties.Resources.MessageBoxLib_EditedStatesNotSavedButton;
                string noButton = Properties.Resources.MessageBoxLib_EditedStatesNotSavedCancel;
                ICustomMessageDialog md = CustomMessageDialog.Create("discardeditedstates");
                md.SetupButtons(title, text, noButton, noButton, yesButton, title, "", "", "", "");

                bool? result = md.ShowDialog();

                exit = result.HasValue && result.Value && md.DialogResult == CustomDialogResult.Button2;
            }

            return exit;
        }

        public bool ExitWithoutSavingLog(EventEnum? ev = null)
        {
            bool exit = true;

            List<string> serversToBeShutdown = null;
            if (StartupLib.IsSessionChanged && StartupLib.DebriefingEnabled && Global.StatusLib.DebriefingAvailable)
            {
                ReallyExitDialog ExitDlg = ReallyExitDialog.Create(ev, true);
                exit = ExitDlg == null || ExitDlg.ShowDialog() == DialogResult.OK;
                if (ExitDlg != null)
                {
                    serversToBeShutdown = ExitDlg.IdsToShutDown();
                }
            }
            else
            {
                ReallyExitDialog ExitDlg = ReallyExitDialog.Create(ev, false);
                exit = ExitDlg == null || ExitDlg.ShowDialog() == DialogResult.OK;
                if (ExitDlg != null)
                {
                    serversToBeShutdown = ExitDlg.IdsToShutDown();
                }
            }

            if (exit)
            {
                disableDebriefUpload.paramValue = true;

                Pause();

                ObsaVex.SessionManager.get().ResetDebrief(); // Causes servermirror params to be restored, which in turn causes ApplicationExecuter not to sleep

                if (serversToBeShutdown != null)
                {
                    if (serversToBeShutdown.Contains("Simulator3G"))
                    {
                        Global.VcaLib.Dispose();
                    }
                    ObsaVex.SessionManager.get().RequestShutdown(serversToBeShutdown);
                }
            }

            return exit;
        }

        void OnRestart()
        {
            CloseWindowsForNewSession();

            ObsaVex.SessionManager.get().SetStopScenarioReason("StartSession");

            CollectSessionFiles(
                delegate()
                {
                    askSave = false;
                    PerformClose();
                });
        }

        public bool PerformClose()
        {
            try
            {
                NetDataLib.ClientWarningManager.get().reportTrace("Perform Close called");

                Global.MainWindowLib.SaveSettings();

                layoutManager.SaveLastLayout();
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e, "PerformClose");
            }

            bool isLastIAConnected = IsLastIAConnected();
            if (isLastIAConnected && (askSave == true || askSave == null))
            {
                if (!ExitWithoutSavingLog())
                {
                    NetDataLib.ClientWarningManager.get().reportTrace("Close canceled due to exitWithoutSavingLog");
                    return false;
                }

                if (ObsaVex.SessionManager.get().Has3GShutdownBeenRequested())
                {
                    CleanupOnKill();
                    return true;
                }
            }

            if (!ContinueWithoutSavingTheme() && (askSave == true || askSave == null))
            {
                NetDataLib.ClientWarningManager.get().reportTrace("Close canceled due to continueWithoutSavingTheme");
                return false;
            }

            if (!_collectedSessionFiles && isLastIAConnected)
            {
                var waiter = new AutoResetEvent(false);

                ObsaVex.SessionManager.get().SetStopScenarioReason("Exit");
                CollectSessionFiles(() =>
                    {
                        NetDataLib.ClientWarningManager.get().reportTrace("Session file collection done");
                        waiter.Set();
                    });

                var startTime = DateTime.Now;
                while (!waiter.WaitOne(1) && DateTime.Now - startTime < new TimeSpan(0, 0,
                        int.Parse(ConfigurationManager.AppSettings["logAutoSaveTimeout"]) + 1))
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                }

                waiter = new AutoResetEvent(false);
                Task.Factory.StartNew(() =>
                    {
                        simEventsHandler.WaitForPendingData();
                        waiter.Set();
                    });
                while (!waiter.WaitOne(1))
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                }
            }

            askSave = null;

            if (isLastIAConnected)
            {
                StopSimulation();
            }
            CleanupOnKill();
            NetDataLib.ClientWarningManager.get().reportTrace("Close returns true");
            return true;
        }

        protected void CleanupOnKill()
        {
            try
            {
                StartupLib.StopConnectionCheck();
                StartupLib.StopParameterUpdate();
                paneManager.PrepareToClose();
                Global.Dispose();
                NetClientLib.NetClientManager.sGet().terminateClient();
            }
            catch
            {
            }
        }

        void StopSimulation()
        {
            if (ElteNoPublic.Tools.Tools.IsAutoLocalConnect)
            {
                return;
            }

            Pause();
            clearedMasterMyself = true;
            ObsaVex.MasterManager.get().clearMasterId();
        }

        void OnRestartScenario()
        {
            CloseWindowsForNewSession();

            paneManager.SessionStarting();
            Global.StatusLib.ResetWarnings();

            Global.VcaLib.IsManikinSpeakOpen = false;

            layoutManager.SaveLastLayout();
            ObsaVex.SessionManager.get().restartScenario();
            UpdateExecutionMode(UpdateExecutionModeReasonEnum.RestartScenario);
        }

        void OnRestartPatient()
        {
            paneManager.SessionStarting();
            Global.StatusLib.ResetWarnings();

            Global.VcaLib.IsManikinSpeakOpen = false;

            layoutManager.SaveLastLayout();
            ObsaVex.SessionManager.get().restartPatient();
            UpdateExecutionMode(UpdateExecutionModeReasonEnum.RestartPatient);
        }

        #endregion

        void PauseSimulationChanged(object sender, EventArgs args)
        {
            UpdateExecutionMode(UpdateExecutionModeReasonEnum.PauseSimulation);
            if (!pauseEvent.paramValue)
            {
                if (statsDialog == null && Is3GRealManikin)
                {
                    statsDialog = new ElteNo.StatisticsDialog(_lleapSimulationEventHubHandlerService);
                }
            }
        }

        void ExecuterRunningModeChanged(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => ScenarioExecuterEnabledText);
        }

        void CurrentSessionDescriptorChanged(object sender, EventArgs args)
        {
            UpdateExecutionMode(UpdateExecutionModeReasonEnum.CurrentSessionDescriptor);
        }

        void OnSessionReady(object sender, EventArgs args)
        {
            _collectedSessionFiles = false;
            if (isPaused)
            {
                StartupLib.CloseInProgress();
            }

            CheckIVFilter();
            ShowBleedingPreparationPopupIfNeeded();
            ShowFluidsPreparationPopupIfNeeded();
            UpdateExecutionMode(UpdateExecutionModeReasonEnum.SessionReady);
            paneManager.SessionChanged(GetSessionModeName());
            paneManager.ReloadLog();
            IsDynamicEventView = Global.SessionLib.UsingStrictLegacyConversion;

            Global.SessionLib.TimerResetCommand.Execute(null);

            if (IsMuteManikinSounds) Global.VcaLib.SetMuteManikin(IsMuteManikinSounds);

            if (!IsScenarioMode)
            {
                Global.MainWindowLib.IsUnlockingGUIAllowed = false;
                Global.MainWindowLib.IsGUILocked = false;
            }

            try
            {
                if (centiSeconds.paramValue == 0)
                {
                    HideMainWindow();
                    pauseEvent.paramValue = true;
                    // Set up the users
                    if (!StartupLib.SelectEcoHubUsers())
                    {
                        if (SelectReporterRolesViewModel.Get(_lleapSimulationEventHubHandlerService, false).HasReporterRoles() &&
                            ObsaVex.SessionManager.get().IsWaitingForReporterRoles &&
                            !SelectReporterRolesViewModel.Get(_lleapSimulationEventHubHandlerService, false).IsRunning)
                        {
                            SelectReporterRolesViewModel.Get(_lleapSimulationEventHubHandlerService, false).ShouldSkipConfigAfterwards = false;
                            StartupLib.Startup(SelectReporterRolesViewModel.Get(_lleapSimulationEventHubHandlerService, true), false, false);
                        }
                        else if (ObsaVex.SessionManager.get().isMasterClient() || ObsaVex.SessionManager.get().isBecomingMasterClient())
                        {
                            if (!ObsaVex.SessionManager.get().IsConfigReady())
                                StartupLib.SelectConfiguration();
                        }
                        else if (!ObsaVex.SessionManager.get().IsConfigReady())
                        {
                            ShowMainWindow();
                        }
                    }
                }
            }
            catch
            {
            }

            // reset the IsSkip when start a normal session
            SelectReporterRolesViewModel.Get(_lleapSimulationEventHubHandlerService, false).ShouldSkipConfigAfterwards = false;
            UpdatePatientMonitorMenuItems();
            CheckForSupportMaterial();

            if (IsMaster)
            {
                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            simEventsHandler.IsCollectingFrom3G = Is3GRealManikin;
                            simEventsHandler
                                .SendTrainingSessionStartEventAsync(
                                    IsPatientCaseMode
                                        ? SimulationEventsHandler.TrainingSessionTypeEnum.Model
                                        : (ObsaVex.SessionManager.get().IsOnTheFly
                                            ? SimulationEventsHandler.TrainingSessionTypeEnum.Theme
                                            : SimulationEventsHandler.TrainingSessionTypeEnum.Scenario),
                                    SAPS_ScenarioName?.paramValue, SimStore.SimStore2020.SimStore2020Manager.Get().FindScenarioByPath(ObsaVex.SessionManager.get().GetCurrentSessionFilePath())?._id, ObsaVex.MasterManager.get().GetDebriefSystem(),
                                    Zalrevel.Events.Models.Enums.CprProtocol.Other)
                                .ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            ElteNoPublic.Tools.Log.Error(ex, "Error sending event");
                        }
                    });
            }
        }

        private void UpdatePatientMonitorMenuItems()
        {
            try
            {
                PMDefaultMenuItems = new ObservableCollection<MenuItemViewModel>();
                PMManualDefibMenuItems = new ObservableCollection<MenuItemViewModel>();
                PMAEDMenuItems = new ObservableCollection<MenuItemViewModel>();
                
                if (actualLayoutIndexDoc != null)
                {
                    switch (actualLayoutIndexDoc.paramValue)
                    {
                        case 5:
                            PMManualDefibMenuItems.Add(new MenuItemViewModel(Properties.Resources.UseCurrentSessionLayout, (o, e) =>
                            {
                                ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " PMMode:ManualDefib");
                            }));
                            PMManualDefibMenuItems.Add(new MenuItemViewModel(null, null));
                            break;
                        case 6:
                            PMAEDMenuItems.Add(new MenuItemViewModel(Properties.Resources.UseCurrentSessionLayout, (o, e) =>
                            {
                                ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " PMMode:AED");
                            }));
                            PMAEDMenuItems.Add(new MenuItemViewModel(null, null));
                            break;
                        default:
                            PMDefaultMenuItems.Add(new MenuItemViewModel(Properties.Resources.UseCurrentSessionLayout, (o, e) =>
                            {
                                ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " PMMode:PM");
                            }));
                            PMDefaultMenuItems.Add(new MenuItemViewModel(null, null));
                            break;
                    }
                }

                var mafiles = Directory.GetFiles(ObsaVex.FolderManager.Get().GetLocalMonitorFileDirectory(), "*.monlt");
                for (int i = 0; i < mafiles.Length; i++)
                {
                    var file = mafiles[i];
                    try
                    {
                        var content = File.ReadAllText(file);
                        if (content.Contains("WaveformAEDLayout"))
                        {
                            PMAEDMenuItems.Add(new MenuItemViewModel(Path.GetFileNameWithoutExtension(file) + "...", (o, e) =>
                            {
                                ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " LayoutFile[\"" + file + "\"] ");
                            }));
                        }
                        else if (content.Contains("WaveformDefibLayout"))
                        {
                            PMManualDefibMenuItems.Add(new MenuItemViewModel(Path.GetFileNameWithoutExtension(file) + "...", (o, e) =>
                            {
                                ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " LayoutFile[\"" + file + "\"] ");
                            }));
                        }
                        else
                        {
                            PMDefaultMenuItems.Add(new MenuItemViewModel(Path.GetFileNameWithoutExtension(file) + "...", (o, e) =>
                                {
                                    ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " LayoutFile[\"" + file + "\"] ");
                                }));
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error reading monitor layout file");
                    }
                }

                NotifyPropertyChanged(() => PMDefaultMenuItems);
                NotifyPropertyChanged(() => PMManualDefibMenuItems);
                NotifyPropertyChanged(() => PMAEDMenuItems);
                NotifyPropertyChanged(() => ShowPMDefaultMenuItems);
                NotifyPropertyChanged(() => ShowPMManualDefibMenuItems);
                NotifyPropertyChanged(() => ShowPMAEDMenuItems);
                NotifyPropertyChanged(() => ShowPMEFMMenuItems);
                NotifyPropertyChanged(() => EFMPMCommand);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error updating menu links to monitor layout files");
            }
        }

        public ObservableCollection<MenuItemViewModel> PMDefaultMenuItems { get; set; }
        public ObservableCollection<MenuItemViewModel> PMManualDefibMenuItems { get; set; }
        public ObservableCollection<MenuItemViewModel> PMAEDMenuItems { get; set; }

        public bool ShowPMDefaultMenuItems
        {
            get { return PMDefaultMenuItems != null && PMDefaultMenuItems.Count > 0; }
        }

        public bool ShowPMManualDefibMenuItems
        {
            get { return PMManualDefibMenuItems != null && PMManualDefibMenuItems.Count > 0; }
        }

        public bool ShowPMAEDMenuItems
        {
            get { return PMAEDMenuItems != null && PMAEDMenuItems.Count > 0; }
        }

        public bool ShowPMEFMMenuItems
        {
            get
            {
                var manTyp = ObsaVex.SessionManager.get().ManikinType;
                return manTyp == ManikinNameEnum.SIMMOM_ADVANCED ||
                       manTyp == ManikinNameEnum.SIMMOM ||
                       manTyp == ManikinNameEnum.NOELLE_BIRTHING_SIMULATOR;
            }
        }

        public bool ShowSimStore2020Menu
        {
            get { return true; }
        }

        public bool ShowLegacySimStoreMenu
        {
            get { return false; }
        }

        public class MenuItemViewModel
        {
            public string Header { get; set; }

            public ICommand Command { get; set; }

            public MenuItemViewModel(string text,EventHandler handler)
            {
                Header = text == null ? "" : text;

                Command = new RelayCommand(o => 
                {
                    if (handler != null) handler(o, new EventArgs());
                });
            }
        }

        public ICommand EFMPMCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " EFMMode:Select");
                });
            }
        }

        static string ParameterListName = ObsaVex.SessionManager.GetApplicationParameterListName("CL");

        private void OnWantToStopChanged(object sender, EventArgs args)
        {
            if (wantToStopEvent.paramValue != -1)
            {
                System.Timers.Timer timer = new System.Timers.Timer();
                timer.Elapsed += (o, e) =>
                    {
                        // Windows stop dialog needs a trigger of gui for some reason to show up. Make the trigger
                        Application.Current.Dispatcher.Invoke((Action)delegate ()
                            {
                                OnEndSession();
                            }
                        );
                    };
                timer.Interval = 150;
                timer.AutoReset = false;
                timer.Start();  // Give scenario enough time to count up and eventually show a windows dialog
            }
        }

        string GetSessionModeName()
        {
            if (isPatientCaseMode) return SESSIONMODE_NAME_PATIENTCASE;
            else if (SAPS_ScenarioName == null || string.IsNullOrEmpty(SAPS_ScenarioName.paramValue)) return SESSIONMODE_NAME_MANUAL;
            else if (ObsaVex.SessionManager.get().IsOnTheFly)
            {
                if (ObsaVex.SessionManager.get().IsAHealthyTheme(SAPS_ScenarioName.paramValue))
                {
                    return SESSIONMODE_NAME_HEALTHY;
                }
                else if (!string.IsNullOrEmpty(LayoutMode)) return LayoutMode;
                else if (SAPS_ScenarioName.paramValue.IndexOf(FILENAME_PART_RQID_1, StringComparison.OrdinalIgnoreCase) >= 0 || SAPS_ScenarioName.paramValue.IndexOf(FILENAME_PART_RQID_2, StringComparison.OrdinalIgnoreCase) >= 0) return SESSIONMODE_NAME_RQID;
                else return SESSIONMODE_NAME_MANUAL;
            }
            else
            {
                if (!string.IsNullOrEmpty(LayoutMode)) return LayoutMode;
                else if (SAPS_ScenarioName.paramValue.IndexOf(FILENAME_PART_RQID_1, StringComparison.OrdinalIgnoreCase) >= 0 || SAPS_ScenarioName.paramValue.IndexOf(FILENAME_PART_RQID_2, StringComparison.OrdinalIgnoreCase) >= 0) return SESSIONMODE_NAME_RQID;
                else return SESSIONMODE_NAME_SCENARIO;
            }
        }

        const string PROFILE_CPR_SCORING_PROTOCOL = "CPRScoringProtocol";
        const string SESSIONMODE_NAME_SCENARIO = "scenario";
        const string SESSIONMODE_NAME_MANUAL = "manual";
        const string SESSIONMODE_NAME_RQID = "rqid";
        const string SESSIONMODE_NAME_PATIENTCASE = "patientcase";
        const string SESSIONMODE_NAME_HEALTHY = "healthy";
        const string FILENAME_PART_RQID_1 = "PRIVIVIK-D";
        const string FILENAME_PART_RQID_2 = "RQID";

        public string[] GetLayoutCategories()
        {
            if (ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMMOM &&
                !ManikinCapabilitiesModel.get().HasHwFeatureGroup(SimulatorFeaturesEnum.Airway))
            {
                return new string[] { GetSessionModeName(), "SimMomManualDeliveryWithoutEFM" };
            }
            return new string[] { GetSessionModeName(), ObsaVex.SessionManager.get().ManikinType.ToString() };
        }

        void UpdateExecutionMode(UpdateExecutionModeReasonEnum reason)
        {
            try
            {
                if (reason == UpdateExecutionModeReasonEnum.LostConnectionLinkbox)
                {
                    SetLinkboxDisconnected(!linkboxConnected.paramValue || !manikinConnected.paramValue);
                    return;
                }

                if (reason == UpdateExecutionModeReasonEnum.PauseSimulation || reason == UpdateExecutionModeReasonEnum.StartSimulation)
                {
                    SetPaused(pauseEvent.paramValue);
                    return;
                }

                if (reason == UpdateExecutionModeReasonEnum.CurrentSessionDescriptor)
                {
                    UpdateApplicationTitle();
                }

                if (reason != UpdateExecutionModeReasonEnum.SessionReady && reason != UpdateExecutionModeReasonEnum.Reconnect)
                    return;

                // After a reconnect the window may still be hidden, then there is nothing to refresh
                if (reason == UpdateExecutionModeReasonEnum.Reconnect && !Application.Current.MainWindow.IsVisible)
                    return;

                StartupLib.UpdateExecutionMode();
                SetIsPatientCaseMode(StartupLib.IsPatientCaseMode);
                LayoutMode = IsPatientCaseMode ? null : NetClientLib.NetClientManager.sGet().GetUserDefinedVariableValue("Zalrevel_LayoutMode");
                UpdateDebriefingState(StartupLib.DebriefingEnabled);
                PerformCommonInitialization();
                UpdateMenuItems();
                UpdateApplicationTitle();
                UpdateEnableSupportMaterial(isPatientCaseMode);
                SetPaused(pauseEvent.paramValue);
                UpdateGUIFromCapabilities();
                UpdateUserLayouts();

                if (reason == UpdateExecutionModeReasonEnum.Reconnect)
                    return;

                NotifyPropertyChanged(() => Panes);
                NotifyPropertyChanged(() => StandardPanes);
                NotifyPropertyChanged(() => PluginPanes);
                NotifyPropertyChanged(() => ShowPluginDivider);
                NotifyPropertyChanged(() => ShowDisabledPluginDivider);

                if (Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                if (!layoutManager.LoadLastLayout())
                                    LogError("Unable to load last layout. Please press View->Load layout->Reset to default layout.");
                            }
                            catch (Exception ex)
                            {
                                LogException(ex, "Dispatched LoadLastLayout");
                            }
                        }));
                }
                else if (!layoutManager.LoadLastLayout())
                {
                    LogError("Unable to load last layout. Please press View->Load layout->Reset to default layout.");
                }
            }
            catch (Exception e)
            {
                LogException(e, "UpdateExecutionMode: " + reason.ToString());
            }
        }

        static void LogTrace(string message)
        {
            NetDataLib.ClientWarningManager.get().reportTrace(message);
        }

        static void LogError(string message)
        {
            NetDataLib.ClientWarningManager.get().reportError(message);
        }

        static void LogException(Exception ex, string message)
        {
            NetDataLib.ClientWarningManager.get().reportException(ex, "Exception: " + message);
            if (ex.InnerException != null)
                NetDataLib.ClientWarningManager.get().reportException(ex.InnerException, "Inner exception: " + message);
        }

        void OnShowMessageDialog()
        {
            if (clientWarningDlg == null)
            {
                clientWarningDlg = new ElteNo.DisplayClientWarning(parentForm, _lleapSimulationEventHubHandlerService);
                clientWarningDlg.Init();
            }
            if (clientWarningDlg.Visible)
            {
                clientWarningDlg.BringToFront();
            }
        }

        void OnTechnicalAlertsBrowser()
        {
            clientWarningList.Show();
        }

        void OnConfigureMessages()
        {
            if (configClientWarningDlg == null)
                configClientWarningDlg = new ElteNo.ConfigureClientWarning(_lleapSimulationEventHubHandlerService);
            configClientWarningDlg.Init();
            configClientWarningDlg.Show();
        }

        void TransferProgressChanged(NetFileLib.Wcf.Client.FileTransferClient.TransferDirection direction, string fileName, long bytes, long length)
        {
        }

        NetParamLibCS.ParameterDocValue<string> debriefDebugLogging;

        NetParamLibCS.ParameterDocEventBool pauseEvent = null;
        NetParamLibCS.ParameterDocEvent optionalFeaturesUpdated = null;

        NetParamLibCS.ParameterDocValue<int> executerRunningMode = null;

        NetParamLibCS.ParameterDocEventBool debriefEvent = null;
        NetParamLibCS.ParameterDocEvent SAPS_debriefLaunch = null;
        NetParamLibCS.ParameterDocValue<bool> disableDebriefUpload = null;
        NetParamLibCS.ParameterDocValue<bool> disableDebriefLaunch = null;
        NetParamLibCS.ParameterDocValue<string> collectedDebriefFiles = null;

        NetParamLibCS.ParameterDocValue<int> wantToStopEvent = null;

        NetParamLibCS.ParameterDocEventBool startEvent = null;
        NetParamLibCS.ParameterDocEventBool startedByIADoc = null;
        NetParamLibCS.ParameterDocValue<string> currentSessionDescriptor = null;
        NetParamLibCS.ParameterDocEvent debriefFilesReady = null;
        NetParamLibCS.ParameterDocValue<int> debriefFilesUploadFailed = null;
        NetParamLibCS.ParameterDocValue<int> debriefingSystem_MissingOrLost = null;

        NetParamLibCS.ParameterDocEvent requestAuscultationMute = null;
        NetParamLibCS.ParameterDocEvent docEventInitiateAuscultationMute = null;

        NetParamLibCS.ParameterDocValue<int> compressorState = null;
        NetParamLibCS.ParameterDocEventBool internalCompressorEnabled = null;
        NetParamLibCS.ParameterDocEventBool RFIDEnabled = null;
        NetParamLibCS.ParameterDocEventBool powerSaveMode = null;
        NetParamLibCS.ParameterDocValue<bool> overridePowerSaveMode = null;
        NetParamLibCS.ParameterDocValue<string> SAPS_ScenarioName = null;
        NetParamLibCS.ParameterDocValue<string> SAPS_ManualParameterSettingAllowed = null;
        NetParamLibCS.ParameterDocEventBool linkboxConnected = null;
        NetParamLibCS.ParameterDocEventBool manikinConnected = null;
        NetParamLibCS.ParameterDocValue<int> isOnTheFly = null;

        NetParamLibCS.ParameterDocEvent sessionReadyForStart = null;
        NetParamLibCS.ParameterVariableInteger centiSeconds = null;

        NetParamLibCS.ParameterDocEvent resetBloodVolume = null;
        NetParamLibCS.ParameterDocValue<int> accBloodLossDoc = null;
        NetParamLibCS.ParameterDocValue<bool> accumulatedBloodVolumeInitialized = null;

        NetParamLibCS.ParameterDocValue<string> patientGender = null;
        NetParamLibCS.ParameterVariableDouble patientAge = null;

        NetParamLibCS.ParameterDocValue<string> availableLanguages = null;
        NetParamLibCS.ParameterDocValue<bool> manikinHardwareActiveInPause = null;

        NetParamLibCS.ParameterDocValue<int> actualLayoutIndexDoc = null;
        NetParamLibCS.ParameterDocValue<string> availableReporterRolesDoc = null;

        NetParamLibCS.ParameterDocValue<int> sweatAmount = null;

        static bool firstTime = true;

        StartOrEditSessionDialog startOrEditDialog = null;
        int _clientLeft;
        int _clientTop;
        int _clientWidth;
        int _clientHeight;

        string mLocalAddress = "";
        string m_spo2SelectedProbeID = string.Empty;
        PaneManager paneManager;
        NetClientLib.INetClient _netClient;
        int lastSessionID;
        bool haveShownStartNewSessionWindowAfterDebrief;
        bool is3GRealManikin;
        bool isSimPadRealManikin;
        ElteNo.ICustomMessageDialog msgDlgLostDebrief;

        #region Bleeding
        NetParamLibCS.ParameterDocValue<bool> hasBleeding;
        NetParamLibCS.ParameterDocValue<bool> hasDrugEvent;
        NetParamLibCS.ParameterDocValue<bool> hasFluids;
        NetParamLibCS.ParameterDocValue<string> hasSpO2MonitorProbeSetupChanged;
        #endregion
        #region User warnings
        protected System.ComponentModel.PropertyChangedEventHandler reporterRolesChangedEventHandler = null;
        #endregion

        ElteNo.DisplayClientWarning clientWarningDlg = null;
        ElteNo.ConfigureClientWarning configClientWarningDlg = null;

        ElteNo.ClientWarningListForm clientWarningList = null;

        ElteNo.FlowMeterFilterChange filterDialog = null;
        ElteNo.FlowMeterCalibrationWizard calDialog = null;
        ElteNo.BloodPressureCuffCalibrationWizard bpCuffCalDialog = null;
        ElteNo.LungCalibrationDialog lungCalDialog = null;
        ElteNo.StatisticsDialog statsDialog = null;
        Dialogs.TimerDialog timerDialog = null;

        InstructorInfo_VM instructorInfo;
        InputDialog_VM inputDialog;
        RFID_VM rfidVM;

        ObservableCollection<FrameworkElement> _customMenuItems = new ObservableCollection<FrameworkElement>();


        SimulationEventsHandler simEventsHandler = new SimulationEventsHandler();

        Form parentForm = new Form() { TopMost = true, WindowState = FormWindowState.Maximized };

        public bool EnablePatientMonitor
        {
            get { return ObsaVex.ApplicationExecuter.get().canStartPatientMonitor(); }
        }

        public bool EnableEFMMonitor
        {
            get { return IsSimMom && ObsaVex.ApplicationExecuter.get().canStartPatientMonitor(); }
        }

        public bool EnableSimDesigner
        {
            get
            {
                string scenarioFilePath = ObsaVex.SessionManager.get().ScenarioFilePath;
                if (string.IsNullOrEmpty(scenarioFilePath))
                    return ObsaVex.ApplicationExecuter.get().canStartSimDesigner();
                return ObsaVex.ApplicationExecuter.get().canStartSimDesigner() && SimStore.SimStore2020.SimStore2020Manager.Get().FindScenarioByPath(scenarioFilePath) == null;
            }
        }

        public bool EnableSimulationSetup
        {
            get { return ObsaVex.ApplicationExecuter.get().canStartSimulationSetupAssistant(); }
        }

        public bool Is3GRealManikin
        {
            get { return is3GRealManikin; }
        }

        public bool HasReplaceableHeadSkin
        {
            get { return ManikinCapabilitiesModel.get().HasHwFeatureGroup(SimulatorFeaturesEnum.ReplaceableHeadSkin); }
        }

        public bool HasSpO2LeftOrRightSensor
        {
            get
            {
                ManikinNameEnum manikinType = ObsaVex.SessionManager.get().ManikinType;
                var manModel = ManikinCapabilitiesModel.get();
                return manModel.IsSensorCompatible("Zalrevel.Sensor.SpO2 left side", PlatformNameEnum.StandAlone, manikinType) ||
                       manModel.IsSensorCompatible("Zalrevel.Sensor.SpO2 right side", PlatformNameEnum.StandAlone, manikinType);
            }
        }

        public bool IsSimPadRealManikin
        {
            get { return isSimPadRealManikin; }
        }

        public void UpdateMenuItems()
        {
            bool isRealManikin = !ObsaVex.SessionManager.get().IsVirtualManikin;
            is3GRealManikin = isRealManikin && Is3GManikinType;
            isSimPadRealManikin = isRealManikin && !Is3GManikinType;

            NotifyPropertyChanged(() => Is3GRealManikin);
            NotifyPropertyChanged(() => IsSimPadRealManikin);
            NotifyPropertyChanged(() => ScenarioExecuterEnabledText);
            NotifyPropertyChanged(() => ReloadSessionText);
            NotifyPropertyChanged(() => ShowReloadMenu);
            NotifyPropertyChanged(() => Is3GManikinType);
            NotifyPropertyChanged(() => IsSimMom);
            NotifyPropertyChanged(() => HasDrugEvent);
            NotifyPropertyChanged(() => HasDeviceId);
            NotifyPropertyChanged(() => IsPatientCaseMode);
            NotifyPropertyChanged(() => IsScenarioMode);
            NotifyPropertyChanged(() => IsThemeMode);
            NotifyPropertyChanged(() => IsSimJunior);
            NotifyPropertyChanged(() => IsMaster);

            createCustomToolMenuItems();
            NotifyPropertyChanged(() => CustomMenuItems);
        }

        // Extra tools are listed in the registry, one sub key per tool
        protected void createCustomToolMenuItems()
        {
            _customMenuItems.Clear();

            string extraToolsKeyName = "SOFTWARE\\Zalrevel Medical" + "\\Zalrevel Instructor Application" + "\\ExtraTools";
            string commandValueName = "Command";
            string displayNameValueName = "DisplayName";
            string localizedDisplayNameValueName = "DisplayName_" + Translator.Locale;

            Microsoft.Win32.RegistryKey extraToolsKey;
            try
            {
                extraToolsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(extraToolsKeyName);
            }
            catch
            {
                return;
            }
            if (extraToolsKey == null)
                return;

            bool separatorAdded = false;
            foreach (string subKeyName in extraToolsKey.GetSubKeyNames())
            {
                try
                {
                    Microsoft.Win32.RegistryKey toolKey = extraToolsKey.OpenSubKey(subKeyName);
                    string command = toolKey.GetValue(commandValueName) as string;
                    string displayName = toolKey.GetValue(displayNameValueName) as string;
                    string localizedDisplayName = toolKey.GetValue(localizedDisplayNameValueName) as string;
                    if (localizedDisplayName != null && localizedDisplayName != "")
                        displayName = localizedDisplayName;

                    if (displayName != "")
                    {
                        if (!separatorAdded)
                        {
                            separatorAdded = true;
                            _customMenuItems.Add(new System.Windows.Controls.Separator());
                        }
                        System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
                        menuItem.Header = displayName;
                        menuItem.Tag = command;
                        menuItem.Click += CustomToolMenuItem_Click;
                        _customMenuItems.Add(menuItem);
                    }
                }
                catch (Exception ex)
                {
                    NetDataLib.ClientWarningManager.get().reportException(ex);
                }
            }
        }

        private void CustomToolMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string command = ((System.Windows.Controls.MenuItem)sender).Tag as string;
                System.Collections.IDictionary environmentVariables = Environment.GetEnvironmentVariables();
                foreach (string variableName in environmentVariables.Keys)
                {
                    string placeholder = "%" + variableName + "%";
                    int index = command.IndexOf(placeholder, StringComparison.InvariantCultureIgnoreCase);
                    if (index >= 0)
                    {
                        command = command.Replace(command.Substring(index, placeholder.Length), environmentVariables[variableName] as string);
                    }
                }
                System.Diagnostics.Process.Start(command);
            }
            catch (Exception ex)
            {
                NetDataLib.ClientWarningManager.get().reportException(ex);
            }
        }

        public bool Is3GManikinType
        {
            get
            {
                return ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMMAN3G ||
                       ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMMAN3G_PLUS ||
                       ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMMAN3G_ESSENTIAL ||
                       ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMMAN3G_TRAUMA ||
                       ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMMAN3G_MYSTIC;
            }
        }

        public bool IsSimJunior
        {
            get { return ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMJUNIOR; }
        }

        public bool IsSimMom
        {
            get
            {
                return ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMMOM_ADVANCED ||
                       ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SIMMOM;
            }
        }

        public string ScenarioExecuterEnabledText
        {
            get
            {
                if (executerRunningMode != null && executerRunningMode.paramValue != 0)
                    return Translator.gettextTranslate("EnableScenarioRunner");
                return Translator.gettextTranslate("DisableScenarioRunner");
            }
        }

        public string ReloadSessionText
        {
            get
            {
                if (!IsScenarioMode)
                    return Translator.gettextTranslate("ReloadThemeText");
                return Translator.gettextTranslate("ReloadScenarioText");
            }
        }

        public bool HasDeviceId
        {
            get { return SimStore.SimStoreManager.Instance.HasDeviceId; }
        }

        public bool HasDrugEvent
        {
            get { return hasDrugEvent.paramValue; }
        }

        SimStore2020_SupportMaterial _simstore2020SupportMaterial;
        bool _isEnableSimStore2020SupportMaterial = true;
        public bool EnableSupportMaterial
        {
            get {
                return false;
            }
        }

        private void UpdateEnableSupportMaterial(bool isPatientCaseMode)
        {
        }


        // new property to track whether the support material is enabled or disabled.
        public bool IsEnableSimStore2020SupportMaterial
        {
            get { return _isEnableSimStore2020SupportMaterial; }
            set
            {
                _isEnableSimStore2020SupportMaterial = value;
                NotifyPropertyChanged("IsEnableSimStore2020SupportMaterial");
            }
        }

        private void manikinHardwareActiveInPause_Changed(object sender, EventArgs args)
        {
            NotifyPropertyChanged("IsManikinActiveInPause");
        }

        public bool IsManikinActiveInPause
        {
            get
            {
                return manikinHardwareActiveInPause.paramValue;
            }
            set
            {
                manikinHardwareActiveInPause.paramValue = value;
                NotifyPropertyChanged("IsManikinActiveInPause");
            }
        }


        #region Handling of available languages

        void AvailableLanguages_Changed(object sender, EventArgs args)
        {
            if (this.availableLanguages == null) return;

            string availableLanguagesData = this.availableLanguages.paramValue;

            List<CultureInfo> availableLanguages = new List<CultureInfo>();

            if (isPatientCaseMode)
            {
                CultureInfo locale = new CultureInfo(Translator.SpecificLocale);

                SessionResources.Get().SetSessionLanguage(locale);
                FolderManager.Get().SetSessionLanguage(locale.TwoLetterISOLanguageName);
                ShowLanguages = false;
                return;
            }

            if (availableLanguagesData != "")
            {
                string[] languages = availableLanguagesData.Split(';');
                if (languages.Length > 0)
                {
                    CultureInfo defCulture = new CultureInfo(languages[0]);   // No current use of default culture!
                    foreach (string lan in languages)
                    {
                        availableLanguages.Add(new CultureInfo(lan));
                    }
                }
            }
            var activeLanguage = SessionResources.Get().GetSessionLanguage();
            SetAvailableLanguages(availableLanguages, activeLanguage);
        }

        bool showLanguages = false;
        public bool ShowLanguages
        {
            get { return showLanguages; }
            set
            {
                showLanguages = value;
                NotifyPropertyChanged("ShowLanguages");
            }
        }

        ObservableCollection<StringMenuItem> languages = new ObservableCollection<StringMenuItem>();
        public ObservableCollection<StringMenuItem> Languages
        {
            get { return languages; }
            set
            {
                languages = value;
                NotifyPropertyChanged("Languages");
            }
        }

        void SetAvailableLanguages(List<CultureInfo> availableLanguages, CultureInfo selectedLanguage)
        {
            Languages.Clear();
            Action<StringMenuItem> action = a => a.IsChecked = true;
            if (availableLanguages.Count() > 1 || (availableLanguages.Count == 1 && availableLanguages[0].TwoLetterISOLanguageName != Translator.Locale))
                action = LanguageChanged;   //-1 above is because en is always optioned in tranlations file
            bool foundTwoLetter = false;
            bool foundLocale = false;
            foreach (var lan in availableLanguages)
            {
                StringMenuItem item = new StringMenuItem(lan.NativeName, lan.TwoLetterISOLanguageName.Equals(selectedLanguage.TwoLetterISOLanguageName), lan, action);
                if (!Languages.Contains(item))
                {
                    Languages.Add(item);
                }
                if (lan.TwoLetterISOLanguageName.Equals(Translator.Locale))
                {
                    foundTwoLetter = true;
                }
                if (lan.Name.Equals(Translator.SpecificLocale))
                {
                    foundLocale = true;
                }
            }

            if (!foundTwoLetter)
            {
                Languages.Insert(0, new StringMenuItem(new CultureInfo(Translator.Locale).NativeName + " (" + Translator.gettextTranslate("LocaleNotSupported") + ")"
                                                        , Translator.Locale.Equals(selectedLanguage.TwoLetterISOLanguageName), new CultureInfo(Translator.SpecificLocale), action));
            }
            else if (!foundLocale)
            {
                action = LanguageChanged;   // Have to be able to go back to locale we base translations on
                foreach (StringMenuItem menu in Languages)
                {
                    menu.IsChecked = (menu.Data as CultureInfo).Name.Equals(selectedLanguage.Name);
                    menu.Command = action;
                }
                Languages.Insert(0, new StringMenuItem(new CultureInfo(Translator.SpecificLocale).NativeName + " (" + Translator.gettextTranslate("LocaleNotSupported") + ")"
                                        , Translator.SpecificLocale.Equals(selectedLanguage.Name), new CultureInfo(Translator.SpecificLocale), action));
            }
            ShowLanguages = Languages.Count > 1;
            LanguageUpdated();
        }

        void LanguageChanged(StringMenuItem item)
        {
            if (item.IsChecked)
            {
                foreach (StringMenuItem menu in languages)
                {
                    if (menu != item)
                    {
                        menu.IsChecked = false;
                    }
                }
                SessionResources.Get().SetSessionLanguage(item.Data as CultureInfo);
                FolderManager.Get().SetSessionLanguage((item.Data as CultureInfo).TwoLetterISOLanguageName);
                LanguageUpdated();
            }
        }

        void LanguageUpdated()
        {
            NotifyPropertyChanged("Languages");
            paneManager.LanguageUpdated();
        }

        AddCommentDialog addCommentDialog;
        #endregion

        #region layout

        LayoutManager layoutManager;

        void AddVideoBookmark()
        {
            // No bookmarking if no session is started or if we are in prepulse
            if (Global.SessionLib.IsStarted && Global.SessionLib.CanPause)
            {
                var la = new List<NetRpcLib.LogArgument>();
                la.Add(new NetRpcLib.LogArgument()
                {
                    name = "CorrectnessEnum",
                    value = ElteNo.CorrectnessEnum.Unspecified.ToString()
                });
                //this can also throw a NetClientMessageException
                NetClientLib.NetClientManager.sGet().registerSessionBookmark();
            }
        }

        private void AddComment(string presetMessage)
        {
            if (this.addCommentDialog == null)
            {
                this.addCommentDialog = new AddCommentDialog(_lleapSimulationEventHubHandlerService);
                this.addCommentDialog.Owner = parentForm;
            }
            if (presetMessage != null)
            {
                this.addCommentDialog.SetPresetComment(presetMessage);
            }
            ObsaVex.ShowHelper.ShowCenterOwnerFirstTime(this.addCommentDialog);
            this.addCommentDialog.BringToFront();
            this.addCommentDialog.FocusTextBox();
            this.addCommentDialog.FormClosed += (s, e) =>
            {
                if (presetMessage != null)
                {
                    Messenger.Publish(FensaRel.EventViews.EventSearchEnum.Refresh);
                }
            };
        }

        private void AddCommentWithPresetMessage(AddCommentMessage message)
        {
            AddComment(message.Comment);
        }

        List<LayoutItem> layouts;
        
        public bool HasLayouts
        {
            get
            {
                return layouts != null && layouts.Any();
            }
        }
        
        public IEnumerable<LayoutItem> Layouts
        {
            get
            {
                return layouts;
            }
        }

        static string @_(string message)
        {
            return Translator.gettextTranslate(message);
        }

        void SaveNamedUserLayout(string input = null)
        {
            ITextInputDialog tid = TextInputDialog.Create();
            tid.Question = @_("Save layout as:");
            if (input != null)
            {
                tid.Input = input;
            }

            bool? result = tid.ShowDialog();

            if (result.HasValue && result.Value)
            {
                string name = tid.Input;

                if (!LayoutManager.IsValidFileName(name))
                {
                    MessageBox.Show(@_("File name contains invalid characters, please type another name."));
                    SaveNamedUserLayout(name);
                    return;
                }

                bool nameExists = false;
                foreach (LayoutItem li in layouts)
                {
                    if (li.Name == name)
                    {
                        nameExists = true;
                        break;
                    }
                }

                if (nameExists)
                {
                    if (MessageBox.Show(@_("Layout with that name does already exist. Overwrite layout?"), AssemblyInfo.GetAssemblyInfo(AssemblyInfoEnum.Title), MessageBoxButtons.OKCancel) != DialogResult.OK)
                    {
                        return;
                    }
                }

                layoutManager.SaveUserLayout(name);

                MessageBox.Show(@_("Layout saved as:") + " " + name);
            }
        }

        void BrowseLayouts(bool factory)
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "Layouts|*layout.xml|All Files|*.*";
            fileDialog.InitialDirectory = LayoutManager.GetPath(factory);

            bool? result = fileDialog.ShowDialog();

            if (result.HasValue && result.Value)
            {
                if (!File.Exists(fileDialog.FileName))
                {
                    MessageBox.Show(@_("MainView_SpecifiedFileDoesNotExist"));
                    return;
                }

                if (!layoutManager.LoadBrowseLayout(fileDialog.FileName))
                {
                    MessageBox.Show(@_("MainView_UnableToLoadLayout"));
                    return;
                }
            }
        }

        void LoadScenarioLayout()
        {
            if (Application.Current.MainWindow.IsVisible)
            {
                if (!layoutManager.LoadScenarioLayout())
                {
                    MessageBox.Show(@_("MainView_NoLayoutAvailableTryAgain"));
                    return;
                }
            }
        }

        void BackToLastLayout()
        {
            if (Application.Current.MainWindow.IsVisible)
            {
                if (!layoutManager.BackToLastLayout())
                {
                    MessageBox.Show(@_("MainView_NoLayoutAvailableTryAgain"));
                    return;
                }
            }
        }

        public void UpdateUserLayouts()
        {
            layouts = layoutManager.ListUserLayouts().ToList();
            NotifyPropertyChanged(() => Layouts);
            NotifyPropertyChanged(() => HasLayouts);
        }
        #endregion

        #region Panes

        public bool ShowPluginDivider { get; set; }
        public bool ShowDisabledPluginDivider { get; set; }

        public IEnumerable<PaneBase> Panes
        {
            get
            {
                return paneManager.GetPanes(this.IsPatientCaseMode, ObsaVex.SessionManager.get().ManikinType, GetSessionModeName().Equals(SESSIONMODE_NAME_RQID), ManikinCapabilitiesModel.get().GetHwFeatureGroups());
            }
        }

        public IEnumerable<PaneBase> StandardPanes
        {
            get
            {
                return paneManager.GetPanes(this.IsPatientCaseMode, ObsaVex.SessionManager.get().ManikinType, GetSessionModeName().Equals(SESSIONMODE_NAME_RQID), ManikinCapabilitiesModel.get().GetHwFeatureGroups())
                                  .Where((p, b) => { return (!(p is PluginPane)); });
            }
        }
        
        public IEnumerable<PaneBase> PluginPanes
        {
            get
            {
                ShowPluginDivider = false;
                ShowDisabledPluginDivider = false;
                NotifyPropertyChanged(() => ShowPluginDivider);
                NotifyPropertyChanged(() => ShowDisabledPluginDivider);

                var panes = paneManager.GetPanes(this.IsPatientCaseMode, ObsaVex.SessionManager.get().ManikinType, GetSessionModeName().Equals(SESSIONMODE_NAME_RQID), ManikinCapabilitiesModel.get().GetHwFeatureGroups());
                List<string> panenames = new List<string>();
                IEnumerable<PaneBase> filteredPanes = panes.Where((p, b) =>
                {
                    bool alreadyExist = panenames.Contains(p.ContentId);
                    if (!alreadyExist)
                    {
                        panenames.Add(p.ContentId);
                    }

                    if (p is PluginPane)
                    {
                        ShowPluginDivider = true;
                        NotifyPropertyChanged(() => ShowPluginDivider);
                    }
                    return (p is PluginPane && !alreadyExist);
                });

                NotifyPropertyChanged(() => DisabledPlugins);  // This is only here to test if divider should be shown.

                return filteredPanes;
            }
        }

        public IEnumerable<string> DisabledPlugins
        {
            get 
            {
                List<string> disabled = new List<string>();

                foreach (var pluginFile in InstructorApplication.Libs.PluginConfiguration.Get().DisabledPlugins)
                {
                    var foundDll = Global.PluginManager.FindPlugin(pluginFile);
                    if (foundDll != null)
                    {
                        disabled.Add("_" + Path.GetFileName(foundDll));
                    }
                }

                ShowDisabledPluginDivider = disabled.Count > 0;
                NotifyPropertyChanged(() => ShowDisabledPluginDivider);
                return disabled;
            }
        }

        bool isDynamicEventView;
        public bool IsDynamicEventView
        {
            get { return isDynamicEventView; }
            set
            {
                if (isDynamicEventView == value) return;
                isDynamicEventView = value;
                paneManager.SetDynamicEventView(isDynamicEventView);
                NotifyPropertyChanged(() => IsDynamicEventView);
            }
        }

        #endregion
       
        public void ShowDisabledMessages()
        {
            ElteNo.DisableableMessage.ClearAllChoices();
            ElteNo.CustomMessageDialog.ClearAllChoices();
            System.Windows.Forms.MessageBox.Show(InstructorApplication.Properties.Resources.MessageBoxLib_ShowDisabledMessagesAgain);
        }

        void HandleEvent(EventEnum ev)
        {
            Log.Info("Event triggered: {0}", ev);
            if (ev == EventEnum.StartNewSession)
            {
                OnStartSession(ev);
            }
            else if (ev == EventEnum.RestartSession)
            {
                bool doIt = true;
                if (IsUsingDebriefSystem && StartupLib.IsSessionChanged)
                {
                    string text = ObsaVex.MasterManager.get().IsUsingSimCaptureServer ? Properties.Resources.RestartSession_Text2 : Properties.Resources.RestartSession_Text;
                    ICustomMessageDialog md = CustomMessageDialog.Create("restartSession");
                    md.SetupButtons(Properties.Resources.RestartSession_Title, text, Properties.Resources.RestartSession_Cancel, Properties.Resources.RestartSession_Cancel, Properties.Resources.RestartSession_Button, Properties.Resources.RestartSession_Title, "", "", "", "");
                    bool? result = md.ShowDialog();
                    doIt = result.HasValue && result.Value && md.DialogResult == CustomDialogResult.Button2;
                }
                if(doIt)
                { 
                    if (ContinueWithoutSavingTheme())
                    {
                        disableDebriefLaunch.paramValue = true;
                        ObsaVex.SessionManager.get().SetStopScenarioReason("StartSession");
                        if (!ObsaVex.SessionManager.get().IsVirtualManikin && Manikin_PC_StatusManager.Instance.IsSimMan3GType) System.Threading.Thread.Sleep(1000);
                        CollectSessionFiles(
                            delegate()
                            {
                                StartupLib.ShowInProgress(Properties.Resources.MessageBoxLib_Loading);

                                if (isPatientCaseMode)
                                    OnRestartPatient();
                                else
                                    OnRestartScenario();
                            });
                    }
                }
            }
            else if (ev == EventEnum.SaveTheme) // A user theme
            {
                paneManager.SaveTheme();
            }
            else if (ev == EventEnum.ReloadSession)
            {
                disableDebriefLaunch.paramValue = true;
                ObsaVex.SessionManager.get().SetStopScenarioReason("StartSession");
                StartupLib.ShowInProgress(Properties.Resources.MessageBoxLib_Loading);
                OnReloadSession();
            }
            else if (ev == EventEnum.ToggleScenarioExecuterMode)
            {
                OnToggleScenarioExecuterMode();
            }
            else if (ev == EventEnum.GotoDebriefViewer)
            {
                OnGoToDebriefViewer();
            }
            else if (ev == EventEnum.TransferMediaFiles)
            {
                OnTransferMedia();
            }
            else if (ev == EventEnum.AutoLabReports)
            {
                OnAutoLabReports();
            }
            else if (ev == EventEnum.Exit)
            {
                RaiseRequestClose(ev == EventEnum.Exit);
            }
            else if (ev == EventEnum.CommonActions_123)
            {
                this.paneManager.CommonActionsList.activate123View();
            }
            else if (ev == EventEnum.CommonActions_ABC)
            {
                this.paneManager.CommonActionsList.activateABCView();
            }
            else if (ev == EventEnum.CommonActions_Custom)
            {
                this.paneManager.CommonActionsList.activateCustomView();
            }
            else if (ev == EventEnum.AddVideoBookmark)
            {
                AddVideoBookmark();
            }
            else if (ev == EventEnum.PatientMonitor)
            {
                ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " EFMMode:PM");
            }
            else if (ev == EventEnum.EFMPatientMonitor)
            {
                ObsaVex.ApplicationExecuter.get().startPatientMonitor(Zalrevel.Startup.StartupLib.GetConnectionArguments() + " EFMMode:EFM");
            }
            else if (ev == EventEnum.ToggleVcaSpeak)
            {
                Global.VcaLib.ToggleSpeak();
            }
            else if (ev == EventEnum.ToggleVcaMute)
            {
                IsMuteManikinSounds = !IsMuteManikinSounds;
            }
            else if (ev == EventEnum.VoiceConf)
            {
                UnifiedTools.WindowHelper.BringToFrontIfExist(Global.VcaLib.ApplicationName);
            }
            else if (ev == EventEnum.SimulationSetup)
            {
                ObsaVex.ApplicationExecuter.get().startSimulationSetupAssistant();
            }
            else if (ev == EventEnum.ProfileEditor)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("skipOpenDialog:true");
            }
            else if (ev == EventEnum.SimDesigner)
            {
                ObsaVex.ApplicationExecuter.get().startSimDesigner(ObsaVex.SessionManager.get().GetCurrentSessionFilePath());
            }
            else if (ev == EventEnum.ActionEditor)
            {
                ObsaVex.ApplicationExecuter.get().startActionEditor(ObsaVex.SessionManager.get().GetCurrentUserActionPath());
            }
            else if (ev == EventEnum.LaunchSessionViewer)
            {
                AskLaunchLocalDebriefingSystem();
            }
            else if (ev == EventEnum.SpO2MonitorProbeSetup)  
            {
                OnSpO2MonitorProbeSetup();
            }
            else if (ev == EventEnum.ResetBloodCounter)
            {
                OnResetBloodCounter();
            }
            else if (ev == EventEnum.FillPrimeFluidsWizard)
            {
                OnFillPrimeFluidsSetup();
            }
            else if (ev == EventEnum.CalibrateBP)
            {
                OnCalibrateBP();
            }
            else if (ev == EventEnum.CalibrateLungValves)
            {
                OnCalibrateLungValves();
            }
            else if (ev == EventEnum.CalibrateIVFlowMeter)
            {
                OnCalibrateIVFlow();
            }
            else if (ev == EventEnum.ShowResetServo)
            {
                ConfigWizardWindow.Show(new ResetServoViewModel());
            }
            else if (ev == EventEnum.ChangeIVCatheterFilter)
            {
                OnChangeIVFilter();
            }
            else if (ev == EventEnum.ParamLoggerGUI)
            {
                if(!NetDataLib.ParameterLogger.Get().LoggingEnabled)
                {
                    ElteNo.ParameterLoggerGUI log = new ElteNo.ParameterLoggerGUI(_lleapSimulationEventHubHandlerService);
                    log.Show();
                }
            }
            else if (ev == EventEnum.CheckManikinStatistics)
            {
                CheckStatistics();
            }
            else if (ev == EventEnum.ConfigGeneralUnits)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:capnometerUnit skipOpenDialog:true");

            }
            else if (ev == EventEnum.ConfigGeneralClientControl)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:restartLLLEAP_AtServerShutDown skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigSoundVolumes)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:Alarmvolume skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigSimulatorHardware)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:manikinHardwarePauseMode skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigSimulatorAgeGender)
            {
                ICustomMessageDialog md = CustomMessageDialog.Create("useSFNW");

                md.SetupButtons(Translator.gettextTranslate("ConfigAgeGenderTitle"), 
                                Translator.gettextTranslate("ConfigAgeGenderText"),
                                Properties.Resources.ButtonOk, Properties.Resources.ButtonOk,
                                "", "", "", "", "", "");

                md.ShowDialog();
            }
            else if (ev == EventEnum.ConfigLayoutCurveSpeed)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:curveSpeed skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigDefibrillatorSettings)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:defibSecondsOfCprBeforeAnalysis skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigGeneralAlarmSettings)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:pauseAlarmsTimeout skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigVitalSigns)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:monitorAdultAbpSysUpperLimit skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigEFMMonitor)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:fetalMonitorScrolling skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigOverrideNames)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:drug:alias:ATNAA skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigUnitsDose)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:drug:admin_name:49:1 skipOpenDialog:true");
            }
            else if (ev == EventEnum.ConfigCPRGuidelines)
            {
                ObsaVex.ProfileManager.get().OpenProfileEditor("goto:CPRfeedback skipOpenDialog:true");
            }
            else if (ev == EventEnum.ManikinActiveInPause)
            {
                IsManikinActiveInPause = !IsManikinActiveInPause;
            }
            else if (ev == EventEnum.MessagesHistory)
            {
                OnTechnicalAlertsBrowser();
            }
            else if (ev == EventEnum.MessagesConfigure)
            {
                OnConfigureMessages();
            }
            else if (ev == EventEnum.SimStoreBrowse)
            {
                SimStore.SimStoreManager.Instance.Browse();
            }
            else if (ev == EventEnum.SimStoreOptions)
            {
                SimStore.SimStoreManager.Instance.Options();
            }
            else if (ev == EventEnum.SimStoreRegister)
            {
                SimStore.SimStoreManager.Instance.Register();
            }
            else if (ev == EventEnum.SimStoreSynchronize)
            {
                SimStore.SimStoreManager.Instance.Synchronize();
            }
            else if (ev == EventEnum.SimStoreImport)
            {
                SimStore.SimStoreManager.Instance.Import();
            }
            else if (ev == EventEnum.SupportMaterial)
            {
                SupportMaterialLib.ShowSupportMaterial(isPatientCaseMode);
            }
            else if (ev == EventEnum.SimStore2020Browse)
            {
                System.Diagnostics.Process.Start("https://scenariocloud.example");
            }
            else if (ev == EventEnum.SimStore2020SupportMaterial)
            {
                string scenarioFileName = ObsaVex.SessionManager.get().ScenarioFilePath;
                var scenario = SimStore.SimStore2020.SimStore2020Manager.Get().FindScenarioByPath(scenarioFileName);

                if (scenario != null)
                {
                    // open the launch URL in browser.
                    try
                    {
                        String launchURL = SimStore.SimStore2020.Constants.SUPPORTMATERIAL_URL + scenario._id;
                        var req = WebRequest.CreateHttp(launchURL);
                        req.Timeout = 1000;
                        req.ReadWriteTimeout = 1000;
                        var resp = (HttpWebResponse)req.GetResponse();
                        if (resp != null && resp.ContentLength < 1)//When no internet, it will return StatusCode 200.
                        {
                            return;//No further code, nothing else should happen.
                        }
                        resp.Close();
                        System.Diagnostics.Process.Start(launchURL);
                        return;
                    }
                    catch
                    {
                        ElteNoPublic.Tools.Log.Info("No internet when checking support material");
                    }
                }

                if(!String.IsNullOrEmpty(scenarioFileName))
                {
                    _simstore2020SupportMaterial = new SimStore2020_SupportMaterial(scenarioFileName);
                    _simstore2020SupportMaterial._viewModel.LoadSimStoreSupportMaterial();
                    _simstore2020SupportMaterial.Show();
                }
                else if (isPatientCaseMode)
                {
                    scenarioFileName = ObsaVex.SessionManager.get().GetCurrentPatientID();
                    _simstore2020SupportMaterial = new SimStore2020_SupportMaterial(scenarioFileName);
                    _simstore2020SupportMaterial._viewModel.LoadSimStoreSupportMaterial();
                    _simstore2020SupportMaterial.Show();
                }
            }
            else if (ev == EventEnum.EFMEditor)
            {
                CtgInstructorMonitor_VM.ShowEFMEditor();
            }
            else if (ev == EventEnum.Help)
            {
                HelpLib.ShowHelp();
            }
            else if (ev == EventEnum.About)
            {
                HelpLib.ShowAbout();
            }
            else if (ev == EventEnum.LicenseManager)
            {
                LicenseLib.LicenseManager.OpenLicenseManagerApplication(false, false);
            }
            else if (ev == EventEnum.TogglePaused)
            {
                TogglePaused();
            }
            else if (ev == EventEnum.LoadScenarioLayout)
            {
                LoadScenarioLayout();
            }
            else if (ev == EventEnum.BackToLastLayout)
            {
                BackToLastLayout();
            }
            else if (ev == EventEnum.ResetLayout)
            {
                layoutManager.LoadFactoryLayout();
            }
            else if (ev == EventEnum.SaveLayout)
            {
                SaveNamedUserLayout();
            }
            else if (ev == EventEnum.BrowseUserLayouts)
            {
                BrowseLayouts(false);
            }
            else if (ev == EventEnum.BrowseFactoryLayouts)
            {
                BrowseLayouts(true);
            }
            else if (ev == EventEnum.AddComment)
            {
                AddComment(null);
            }
            else if (ev == EventEnum.EndSession)
            {
                OnEndSession();
            }
            else if (ev == EventEnum.FastForward)
            {
                if (pauseEvent != null && pauseEvent.paramValue == false)
                {
                    Global.SessionLib.FastForward();
                }
            }
            else if (ev == EventEnum.StartOrResume)
            {
                StartOrResume();
            }
            else if (ev == EventEnum.EditingBeforeStarting)
            {
                EditingBeforeStarting = true;
            }
            else if (ev == EventEnum.Pause)
            {
                Pause();
            }
            else if (ev == EventEnum.ShowDisabledMessages)
            {
                ShowDisabledMessages();
            }
            else if (ev == EventEnum.DefaultEventView)
            {
                IsDynamicEventView = false;
            }
            else if (ev == EventEnum.DynamicEventView)
            {
                IsDynamicEventView = true;
            }
            else if (ev == EventEnum.ToggleDynamicEventView)
            {
                IsDynamicEventView = !IsDynamicEventView;
            }
            else if (ev == EventEnum.ScenarioUnpacked)
            {
                ObsaVex.SessionManager.get().loadScenarioResources();
                layoutManager.CheckForScenarioLayout();
                LanguageUpdated();
                paneManager.ScenarioUnpacked();
            }
            else if (ev == EventEnum.DebriefingFailed)
            {
                StartupLib.GetDebriefingSystem(); // Trigger update of call, which in turn will make it run on the Main GUI thread
                ObsaVex.SessionManager.get().RevertToLastSessionSavedTime();

                ICustomMessageDialog md = CustomMessageDialog.Create("DebriefingFailed", true);
                md.Icon = System.Drawing.SystemIcons.Warning;
                if (Zalrevel.Startup.StartupLib.IsLocalDebriefing == true)
                {
                    md.SetupButtons("", Properties.Resources.DebriefingFailed_Local, Properties.Resources.Debriefing_LocalFallbackRestart_Text, Properties.Resources.DebriefingMissing_LocalFallback_Tooltip, Properties.Resources.Debriefing_Retry_Debrief_Text, Properties.Resources.Debriefing_Retry_Debrief_Tooltip, "", "", "", "");
                }
                else
                {
                    md.SetupButtons("", Properties.Resources.DebriefingFailed, Properties.Resources.Debriefing_LocalFallback_Text, Properties.Resources.DebriefingMissing_LocalFallback_Tooltip, Properties.Resources.Debriefing_Retry_Debrief_Text, Properties.Resources.Debriefing_Retry_Debrief_Tooltip, "", "", "", "");
                }

                var dr = md.ShowDialog();
                if (dr.HasValue && dr.Value)
                {
                    if (md.DialogResult == CustomDialogResult.Button1)
                    {
                        if (Zalrevel.Startup.StartupLib.IsLocalDebriefing == true)
                        {
                            ElteNoPublic.Tools.Tools.TryKillLocalServer("SimViewer");
                        }
                        LaunchLocalDebriefingSystem(true);
                        debriefEvent.TriggerEvent(null, null);
                    }
                    else if (md.DialogResult == CustomDialogResult.Button2)
                    {
                        debriefEvent.TriggerEvent(null,null);
                    }
                    else if (!haveShownStartNewSessionWindowAfterDebrief)
                    {
                        haveShownStartNewSessionWindowAfterDebrief = true;
                        OnStartSession(EventEnum.StartNewSession, true);
                    }
                }
            }
            else if (ev == EventEnum.DebriefingMissing)
            {
                StartupLib.GetDebriefingSystem(); // Trigger update of call, which in turn will make it run on the Main GUI thread
                if (debriefEvent != null && debriefEvent.paramValue == false)
                {
                    msgDlgLostDebrief = CustomMessageDialog.Create("DebriefingMissing", true);
                    msgDlgLostDebrief.Icon = System.Drawing.SystemIcons.Warning;
                    if (Zalrevel.Startup.StartupLib.IsLocalDebriefing == true)
                    {
                        msgDlgLostDebrief.SetupButtons("", Properties.Resources.DebriefingMissing_Local, Properties.Resources.Debriefing_LocalFallbackRestart_Text, Properties.Resources.DebriefingMissing_LocalFallback_Tooltip, Properties.Resources.Debriefing_Retry_Text, Properties.Resources.DebriefingMissing_Retry_Tooltip, "", "", "", "");
                    }
                    else
                    {
                        msgDlgLostDebrief.SetupButtons("", Properties.Resources.DebriefingMissing, Properties.Resources.Debriefing_LocalFallback_Text, Properties.Resources.DebriefingMissing_LocalFallback_Tooltip, Properties.Resources.Debriefing_Retry_Text, Properties.Resources.DebriefingMissing_Retry_Tooltip, "", "", "", "");
                    }

                    msgDlgLostDebrief.Show(
                        (buttonPressed) =>
                        {
                            msgDlgLostDebrief = null;
                            if (buttonPressed == CustomDialogResult.Button1)
                            {
                                if (Zalrevel.Startup.StartupLib.IsLocalDebriefing == true)
                                {
                                    ElteNoPublic.Tools.Tools.TryKillLocalServer("SimViewer");
                                }
                                LaunchLocalDebriefingSystem(true);
                            }
                        }
                    );
                }
            }
            else if (ev == EventEnum.DebriefingConnectionRestored)
            {
                StartupLib.GetDebriefingSystem(); // Trigger update of call, which in turn will make it run on the Main GUI thread
                if (msgDlgLostDebrief != null)
                {
                    msgDlgLostDebrief.Close();
                }
            }
            else if (ev == EventEnum.TimerWindow)
            {
				if (timerDialog == null || timerDialog.IsClosed)
                {
                    timerDialog = new Dialogs.TimerDialog(_lleapSimulationEventHubHandlerService);
                }
                timerDialog.Show();
                try
                {
                    Window mw = Application.Current.MainWindow;
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                    {
                        var p = mw.PointToScreen(Mouse.GetPosition(mw));
                        timerDialog.Left = p.X * 96.0 / g.DpiX;
                        timerDialog.Top = p.Y * 96.0 / g.DpiY - timerDialog.Height;
                    }
                }
                catch
                {
                    // not all that important, just put anywhere
                }
            }
        }

        private void HandlePauseResume(PauseResumeEnum ev)
        {
            if (ev == PauseResumeEnum.Pause)
            {
                Pause();
            }
            else if (ev == PauseResumeEnum.Resume)
            {
                StartOrResume();
            }
        }

        static void AskLaunchLocalDebriefingSystem()
        {
            var dialogResult = System.Windows.Forms.MessageBox.Show(Properties.Resources.LaunchLocalSessionViewerText, Properties.Resources.LaunchLocalSessionViewerTitle, System.Windows.Forms.MessageBoxButtons.OKCancel);
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                LaunchLocalDebriefingSystem(false);
            }
        }

        static bool LaunchLocalDebriefingSystem(bool triggerGotoDebrief = true)
        {
            Log.Info("Launch local debriefing system");
            bool success = false;
            for (int i = 0; i < 5; i++)
            {
                success = NetClientLib.NetClientManager.sGet().SetDebriefingSystem(NetDataLib.HostNameInfo.GetBonjourAndAliveDataName(), false);
                if (success) break;
                System.Threading.Thread.Sleep(1000);
            }

            if (success)
            {
                StartupLib.SelectDebriefSystem(new Debriefing() { IsEnabled = true, CanConnect = true, Name = NetDataLib.HostNameInfo.GetBonjourAndAliveDataName().ToUpperInvariant(), Hostname = NetDataLib.HostNameInfo.GetBonjourAndAliveDataName() ?? "", Address = "", IsManual = true, Type = DebriefingType.SimViewServer, Comment = "" }, true);
                Log.Info("Launch local debriefing system succeeded: {0}", NetDataLib.HostNameInfo.GetBonjourAndAliveDataName());

                if (triggerGotoDebrief)
                {
                    ObsaVex.Messenger.Publish(EventEnum.GotoDebriefViewer);
                }
            }
            else
            {
                Log.Info("Launch local debriefing system failed: {0}", NetDataLib.HostNameInfo.GetBonjourAndAliveDataName());
                System.Windows.Forms.MessageBox.Show(null, Properties.Resources.LocalDebriefingSystemCannotBeLaunched, "", System.Windows.Forms.MessageBoxButtons.OK);
            }

            return success;
        }

        public void OnResize(int left, int top, int width, int height)
        {
            _clientLeft = left;
            _clientTop = top;
            _clientWidth = width;
            _clientHeight = height;
            MoveStartOrEditDialog();
        }

        void MoveStartOrEditDialog()
        {
            if (startOrEditDialog != null)
            {
                startOrEditDialog.Left = _clientLeft;
                startOrEditDialog.Top = _clientTop;
                startOrEditDialog.Width = _clientWidth;
                startOrEditDialog.Height = _clientHeight;
                startOrEditDialog.Show();
            }
        }

        public void UpdateGUILock()
        {
            paneManager.UpdateGUILock(ManikinCapabilitiesModel.get().GetHwFeatureGroups());
        }
        bool _collectedSessionFiles = false;

        private enum UpdateExecutionModeReasonEnum
        {
            StartNewSession,
            LoadSavedSession,
            RestartScenario,
            RestartPatient,
            PauseSimulation,
            StartSimulation,
            CurrentSessionDescriptor,
            Reconnect,
            SessionReady,
            LostConnectionLinkbox,
            LostConnectionSimMan3G,
        }
    }
}
