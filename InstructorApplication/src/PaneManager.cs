/*
 * Builds the instructor window's panes and then passes session events on to them. Setup fills the
 * panes list and tags each pane with the session modes it supports. Most pane objects are created
 * once and reused on later calls. GetPanes filters that list by mode, by the QCPR switch and by
 * manikin support. InitializeControls connects supported panes to the network client and to the
 * startup callbacks. The update, pause, language and session methods then forward either to every
 * pane of a given interface or to specific fields, which Setup must have filled first.
 */
namespace InstructorApplication
{
    using FensaRel;
    using FensaRel.LogView;
    using FensaRel.PRIVIVIK;
    using Zalrevel.Events.Models;
    using Zalrevel.ManikinCapabilitiesHelper;
    using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
    using Zalrevel.Startup;
    using ElteNo;
    using InstructorApplication.Panes;
    using ElteNoPublic.Tools;
    using ObsaVex;
    using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
    using NetClientLib;
    using NetParamLibCS;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq.Expressions;
    using System.Windows.Forms;
    using ElteNoPublic;

    class PaneManager : PropertyChangedBase
    {
        /// <summary>
        /// Master list of every registered pane, in the order Setup added it. That order is also
        /// the order of GetPanes results and of initialization. AddBaseControl keeps at most one
        /// entry per ContentId.
        /// </summary>
        List<PaneBase> panes = new List<PaneBase>();
        
        // these are for easy referencing. they are redundant with panes (which contains them all).

        readonly LleapEventHubHandlerService _lleapEventHubHandlerService;

        /// <summary>
        /// Created on the first Setup only and kept across later Setup calls, so the PatientMonitor
        /// property returns the same object each time.
        /// </summary>
        PatientMonitorPane patientMonitor = null;

        /// <summary>
        /// Set to true only by InitializeControls, and nothing here sets it back to false. It is
        /// set before the loop, so it is already true if a pane throws during initialization.
        /// </summary>
        bool isInitialized = false;

        SessionControlPane sessionControlPane;
        SessionLogPane sessionLogPane;
        PredictionPane predictionPane;

        WarningManager warning;
        CommonActionsList commonActionsList;
        SoundControl soundControl;
	    QCPRHistoryPane qcprHistoryPane;
		QCPRLivePane qcprLivePane;
        CtgMonitorPane ctgMonitorControl;
        EventsViewPane eventsViewPane;
        ObstetricsViewPane obstetricsViewPane;
        CtgOptionsPane ctgOptionsPane;

        AutoModeEyeControl autoModeEyeControl;

        ManikinEventRegistration manikinEventRegistration;

        LocalPCStatusPane localPCStatus;
        ManikinStatusPane  manikinStatus;
        ConnectionsStatusPane connectionsStatus;

        ManualModeEyeControl manualModeEyeControl;

        ElteNo.CirculationAndFluidsStatus circulationAndFluidsStatus;

        CommentControl commentControl;
        TrendsControl trendsControl;

        ModelControlContainer modelControlContainer;

        AirwayBreathingPane airwayBreathing;

        CirculationFluidsPane circulation_Fluids;
        CirculationBleedingPane circulation_Bleeding;
        ConvulsionsPane convulsionsPane;
        FluidsPane fluidsPane;

        ElteNo.AirwayStatus airwayStatus;
        ThemeControlPane themeControlPane;

        // this is needed so we can see when the language is updated
        System.Globalization.CultureInfo _lastLanguage = new System.Globalization.CultureInfo("zu");
        
        public PaneManager(LleapEventHubHandlerService lleapEventHubHandlerService)
        {
            _lleapEventHubHandlerService = lleapEventHubHandlerService;
        }

        public LogElements_VM GetLogModel()
        {
            // Returns null until Setup has created the session log pane.
            return sessionLogPane?.GetViewModel();
        }

        /// <summary>
        /// Selects the panes to show for a session. Any pane whose flags include QCPR is dropped
        /// while QCPR is disabled, whatever the mode. If isPatientCaseMode is true it wins over
        /// isRQIDMode. For example, a pane tagged PatientCase|Scenario|QCPR is dropped when
        /// QCPRDisabled is set. With QCPR enabled, that same pane appears in all three modes.
        /// </summary>
        public List<PaneBase> GetPanes(
            bool isPatientCaseMode, 
            ManikinNameEnum manikinType, 
            bool isRQIDMode,
            List<SimulatorFeaturesEnum> features)
        {
            List<PaneBase> retVal = new List<PaneBase>();

            foreach (PaneBase pane in panes)
            {
               if ((pane.Supported & SessionModeEnum.QCPR) == SessionModeEnum.QCPR && PerformanceManager.Instance.QCPRDisabled)
                {
                    continue;
                }
                
                if (isPatientCaseMode)
                {
                    if ((pane.Supported & SessionModeEnum.PatientCase) == SessionModeEnum.PatientCase && pane.IsManikinSupported(manikinType, features))
                    {
                        retVal.Add(pane);
                    }
                }
                else if (isRQIDMode)
                {
                    // RQID mode also accepts Scenario panes. A Scenario-only pane such as the
                    // wrapped trends control appears here, but a PatientCase-only pane does not.
                    if (((pane.Supported & SessionModeEnum.RQID) == SessionModeEnum.RQID || 
                        ((pane.Supported & SessionModeEnum.Scenario) == SessionModeEnum.Scenario)) && 
                        pane.IsManikinSupported(manikinType, features))
                    {
                        retVal.Add(pane);
                    }
                }
                else
                {
                    if ((pane.Supported & SessionModeEnum.Scenario) == SessionModeEnum.Scenario && pane.IsManikinSupported(manikinType, features))
                    {
                        retVal.Add(pane);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Strips the control's bevel, gradient and display style so it draws flat inside a pane.
        /// Each call returns a new wrapper around the same control, so restrictions set on one
        /// wrapper do not carry over to the next Setup.
        /// </summary>
        PaneBase Wrap(GenericUserControl control)
        {
            control.PaintBevel = false;
            control.PaintGradient = false;
            control.DisplayStyle = GenericUserControl.DisplayStyleEnum.NONE;

            return new GenericUserControlPane(control);
        }

        /// <summary>
        /// Registers a pane with its supported session modes unless a pane with the same ContentId
        /// is already in the list. In that case the new pane is ignored and the existing entry
        /// keeps its own Supported flags. For example, a plugin reusing a built-in pane's ContentId
        /// is silently skipped.
        /// </summary>
        void AddBaseControl(PaneBase pane, SessionModeEnum supported)
        {
            // check for double adding
            foreach (PaneBase p in panes)
            {
                if (p.ContentId == pane.ContentId)
                {
                    return;
                }
            }

            pane.Supported = supported;
            panes.Add(pane);
        }

        public PatientMonitorPane PatientMonitor
        {
            get { return patientMonitor; }
        }

        public void Setup(Form parent)
        {
            // Clearing first lets Setup run again without duplicates. Panes kept in fields are
            // reused, while the panes created inline below are new objects on each call.
            panes.Clear();

            if (warning == null)
            {
                // Created only once. InitializeWarningManager and GetWarningManager rely on this
                // field being set here.
                warning = new WarningManager(_lleapEventHubHandlerService, showOverlay => System.Windows.Application.Current?.MainWindow);
            }

            // Unlike most panes, the prediction pane is recreated on every Setup call.
            predictionPane = new PredictionPane(parent, _lleapEventHubHandlerService);
            AddBaseControl(predictionPane, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (patientMonitor == null)
            {
                patientMonitor = new PatientMonitorPane(parent);
            }
            AddBaseControl(patientMonitor, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (qcprHistoryPane == null)
            {
                qcprHistoryPane = new QCPRHistoryPane();
				// Restrictions on the QCPR panes are applied only when the pane is first created
				// and stay on that object for later Setup calls.
				qcprHistoryPane.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            }
            if (qcprLivePane == null)
            {
                qcprLivePane = new QCPRLivePane();
				qcprLivePane.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            }
            AddBaseControl(qcprHistoryPane, SessionModeEnum.PatientCase | SessionModeEnum.Scenario | SessionModeEnum.QCPR);
            AddBaseControl(qcprLivePane, SessionModeEnum.PatientCase | SessionModeEnum.Scenario | SessionModeEnum.QCPR);

            if (manikinEventRegistration == null)
            {
                manikinEventRegistration = new ManikinEventRegistration(parent);
                // The Name is the key under which InitializeControls registers a wrapped control
                // with the NetClientManager, so each wrapped control here gets one.
                manikinEventRegistration.Name = "ManikinEventRegistration";
                // Pressing space in an empty search box publishes a TogglePaused event instead of
                // typing a space.
                manikinEventRegistration.AddSpacePressedInEmptySearchBoxEventHandler((o, e) =>
                {
                    Messenger.Publish(EventEnum.TogglePaused);
                });
                manikinEventRegistration.ResetControl();
            }
            AddBaseControl(Wrap(manikinEventRegistration), SessionModeEnum.PatientCase);

            if (trendsControl == null)
            {
                trendsControl = new TrendsControl(parent);
                trendsControl.Name = "Trends";
            }
            AddBaseControl(Wrap(trendsControl), SessionModeEnum.Scenario);

            if (sessionLogPane == null)
            {
                sessionLogPane = new SessionLogPane();
            }
            AddBaseControl(sessionLogPane, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (commentControl == null)
            {
                commentControl = new CommentControl(parent);
                commentControl.Name = "Comments";
            }
            AddBaseControl(Wrap(commentControl), SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (modelControlContainer == null)
            {
                modelControlContainer = new ModelControlContainer(parent);
                modelControlContainer.Name = "ModelControl";
            }
            AddBaseControl(Wrap(modelControlContainer), SessionModeEnum.PatientCase);

            if (localPCStatus == null)
            {
                localPCStatus = new LocalPCStatusPane();
            }
            AddBaseControl(localPCStatus, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (manikinStatus == null)
            {
                manikinStatus = new ManikinStatusPane();
            }
            AddBaseControl(manikinStatus, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (connectionsStatus == null)
            {
                connectionsStatus = new ConnectionsStatusPane();
            }
            AddBaseControl(connectionsStatus, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (commonActionsList == null)
            {
                commonActionsList = new CommonActionsList(parent);

                commonActionsList.Name = "CommonActions";

                commonActionsList.GradientColorEnd = System.Drawing.Color.FromArgb(208, 208, 208);
                commonActionsList.GradientColorStart = System.Drawing.Color.FromArgb(241, 241, 241);

                commonActionsList.PaintGradient = true;

                commonActionsList.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                commonActionsList.Dock = System.Windows.Forms.DockStyle.Fill;
                commonActionsList.Location = new System.Drawing.Point(0, 0);
                commonActionsList.OriginalControl = null;
                commonActionsList.TabIndex = 0;
                commonActionsList.IsTabbed = false;
            }
            AddBaseControl(Wrap(commonActionsList), SessionModeEnum.PatientCase);

            if (eventsViewPane == null)
            {
                eventsViewPane = new EventsViewPane();
                eventsViewPane.PropertyChanged += eventsViewPane_PropertyChanged;
            }
            AddBaseControl(eventsViewPane, SessionModeEnum.Scenario);

            if (airwayStatus == null)
            {
                airwayStatus = new ElteNo.AirwayStatus(parent);
                airwayStatus.Name = "AirwayStatus";
            }
            // Restrictions are set on the new wrapper, not on the control, so they are reapplied
            // to the fresh wrapper on each Setup.
            PaneBase airwayStatusPane = Wrap(airwayStatus);
            airwayStatusPane.RestrictManikin(ManikinNameEnum.SimBaby, false);
            airwayStatusPane.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            AddBaseControl(airwayStatusPane, SessionModeEnum.PatientCase);

            if (soundControl == null)
            {
                soundControl = new SoundControl(parent);
                soundControl.Name = "SoundControl";
            }
            PaneBase wrappedSoundControlPane = Wrap(soundControl);
            wrappedSoundControlPane.RestrictManikin(ManikinNameEnum.SimBaby, false);
            wrappedSoundControlPane.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            AddBaseControl(wrappedSoundControlPane, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (manualModeEyeControl == null)
            {
                manualModeEyeControl = new ManualModeEyeControl(parent);
                manualModeEyeControl.Name = "Eyes";
            }
            PaneBase manualModeEyeControlPane = Wrap(manualModeEyeControl);
            // AllowNotRestrictedManikins is called before the manikin restrictions. The same order
            // is used for the circulation, convulsions, fluids and maternal panes below.
            manualModeEyeControlPane.AllowNotRestrictedManikins(true);
            manualModeEyeControlPane.RestrictManikin(ManikinNameEnum.SimBaby, false);
            manualModeEyeControlPane.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            AddBaseControl(manualModeEyeControlPane, SessionModeEnum.Scenario);
            
            if (circulation_Fluids == null)
            {
                circulation_Fluids = new CirculationFluidsPane();
                // These restrictions sit inside the null check, so they are applied once to the
                // pane object and persist across later Setup calls.
                circulation_Fluids.AllowNotRestrictedManikins(true);
                circulation_Fluids.RestrictManikin(ManikinNameEnum.SimBaby, false);
                circulation_Fluids.RestrictManikin(ManikinNameEnum.SimMan3G, false);
                circulation_Fluids.RestrictManikin(ManikinNameEnum.SimNewB, true);
                circulation_Fluids.RestrictManikin(ManikinNameEnum.IOWoman, true);
                circulation_Fluids.RestrictManikin(ManikinNameEnum.IOWomanBuddy, true);
                circulation_Fluids.RestrictManikin(ManikinNameEnum.IOWomanLightest, true);
                circulation_Fluids.RestrictManikin(ManikinNameEnum.IOWomanDark, true);
                circulation_Fluids.RestrictFeature(SimulatorFeaturesEnum.NotDefined, false);
            }
            AddBaseControl(circulation_Fluids, SessionModeEnum.Scenario);

            if (circulation_Bleeding == null)
            {
                circulation_Bleeding = new CirculationBleedingPane();
                circulation_Bleeding.AllowNotRestrictedManikins(false);
                circulation_Bleeding.RestrictManikin(ManikinNameEnum.SimNewB, true);
                circulation_Bleeding.RestrictManikin(ManikinNameEnum.IOWoman, true);
                circulation_Bleeding.RestrictManikin(ManikinNameEnum.IOWomanBuddy, true);
                circulation_Bleeding.RestrictManikin(ManikinNameEnum.IOWomanLightest, true);
                circulation_Bleeding.RestrictManikin(ManikinNameEnum.IOWomanDark, true);
                circulation_Bleeding.RestrictFeature(SimulatorFeaturesEnum.NotDefined, true);
            }
            AddBaseControl(circulation_Bleeding, SessionModeEnum.Scenario);


            if (convulsionsPane == null)
            {
                convulsionsPane = new ConvulsionsPane();
                convulsionsPane.AllowNotRestrictedManikins(false);
                convulsionsPane.RestrictManikin(ManikinNameEnum.SimNewB, true);
                convulsionsPane.RestrictManikin(ManikinNameEnum.IOWoman, true);
                convulsionsPane.RestrictManikin(ManikinNameEnum.IOWomanBuddy, true);
                convulsionsPane.RestrictManikin(ManikinNameEnum.IOWomanLightest, true);
                convulsionsPane.RestrictManikin(ManikinNameEnum.IOWomanDark, true);
                convulsionsPane.RestrictFeature(SimulatorFeaturesEnum.NotDefined, true);
            }
            AddBaseControl(convulsionsPane, SessionModeEnum.Scenario);
            

            if (fluidsPane == null)
            {
                fluidsPane = new FluidsPane();
                fluidsPane.AllowNotRestrictedManikins(false);
                fluidsPane.RestrictManikin(ManikinNameEnum.SimNewB, true);
                fluidsPane.RestrictManikin(ManikinNameEnum.IOWoman, true);
                fluidsPane.RestrictManikin(ManikinNameEnum.IOWomanBuddy, true);
                fluidsPane.RestrictManikin(ManikinNameEnum.IOWomanLightest, true);
                fluidsPane.RestrictManikin(ManikinNameEnum.IOWomanDark, true);
                fluidsPane.RestrictFeature(SimulatorFeaturesEnum.NotDefined, true);
            }
            AddBaseControl(fluidsPane, SessionModeEnum.Scenario);

            if (airwayBreathing == null)
            {
                airwayBreathing = new AirwayBreathingPane();
                // Sound events from this pane go to airwayBreathing_SoundEvent, which reaches the
                // sound and eye controls held in this class.
                airwayBreathing.SoundEvent += airwayBreathing_SoundEvent;
                airwayBreathing.RestrictManikin(ManikinNameEnum.SimBaby, false);
                airwayBreathing.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            }
            AddBaseControl(airwayBreathing, SessionModeEnum.Scenario);
            

            // only for maternal monitor...
            if (ctgMonitorControl == null)
            {
                ctgMonitorControl = new CtgMonitorPane();
            }
            // This pane is added directly, not wrapped, and its restrictions are set outside the
            // null check. They are applied again to the same object on every Setup.
            PaneBase ctgMonitorControlPane = ctgMonitorControl;
            ctgMonitorControlPane.AllowNotRestrictedManikins(false);
            ctgMonitorControlPane.RestrictManikin(ManikinNameEnum.MEMO, true);
            ctgMonitorControlPane.RestrictManikin(ManikinNameEnum.Victoria, true);
            ctgMonitorControlPane.RestrictFeature(SimulatorFeaturesEnum.MaternalMonitor, true);
            AddBaseControl(ctgMonitorControlPane, SessionModeEnum.Scenario);

            if (autoModeEyeControl == null)
            {
                autoModeEyeControl = new AutoModeEyeControl(parent);
                autoModeEyeControl.Name = "AutoModeEyes";
            }
            PaneBase autoModeEyeControlPane = Wrap(autoModeEyeControl);
            autoModeEyeControlPane.RestrictManikin(ManikinNameEnum.SimBaby, false);
            autoModeEyeControlPane.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            AddBaseControl(autoModeEyeControlPane, SessionModeEnum.PatientCase);

            if (circulationAndFluidsStatus == null)
            {
                circulationAndFluidsStatus = new ElteNo.CirculationAndFluidsStatus(parent);
                circulationAndFluidsStatus.Name = "AutoCirculationFluids";
            }
            PaneBase circulationAndFluidsStatusPane = Wrap(circulationAndFluidsStatus);
            circulationAndFluidsStatusPane.RestrictManikin(ManikinNameEnum.SimBaby, false);
            circulationAndFluidsStatusPane.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            AddBaseControl(circulationAndFluidsStatusPane, SessionModeEnum.PatientCase);

            if (sessionControlPane == null)
            {
                sessionControlPane = new SessionControlPane();
            }
            AddBaseControl(sessionControlPane, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            // These three panes are new objects each Setup. Their ContentIds keep them from
            // appearing twice, because the list was cleared above.
            AddBaseControl(new StatusBarPane(), SessionModeEnum.PatientCase | SessionModeEnum.Scenario);
            AddBaseControl(new CardiacControlsPane(), SessionModeEnum.Scenario);
            AddBaseControl(new MonitorButtonsPane(_lleapEventHubHandlerService), SessionModeEnum.PatientCase | SessionModeEnum.Scenario);

            if (themeControlPane == null)
            {
                themeControlPane = new ThemeControlPane();
            }
            AddBaseControl(themeControlPane, SessionModeEnum.Scenario);

            // The state pane is built around the theme control pane, so the theme pane must be
            // created first.
            StatePane statePane = new StatePane(themeControlPane);
            statePane.RestrictManikin(ManikinNameEnum.SimBaby, false);
            statePane.RestrictManikin(ManikinNameEnum.SimMan3G, false);
            AddBaseControl(statePane, SessionModeEnum.Scenario);

            if (obstetricsViewPane == null)
            {
                // The obstetrics pane takes the sound control, which is created earlier in this
                // method.
                obstetricsViewPane = new ObstetricsViewPane(soundControl);
                obstetricsViewPane.PropertyChanged += obstetricsViewPane_PropertyChanged;
                obstetricsViewPane.AllowNotRestrictedManikins(false);
                obstetricsViewPane.RestrictManikin(ManikinNameEnum.Victoria, true);
            }
            AddBaseControl(obstetricsViewPane, SessionModeEnum.Scenario);

            if (ctgOptionsPane == null)
            {
                ctgOptionsPane = new CtgOptionsPane();
                ctgOptionsPane.PropertyChanged += ctgOptionsPane_PropertyChanged;
                ctgOptionsPane.AllowNotRestrictedManikins(false);
                ctgOptionsPane.RestrictManikin(ManikinNameEnum.MEMO, true);
                ctgOptionsPane.RestrictManikin(ManikinNameEnum.Victoria, true);
                ctgOptionsPane.RestrictFeature(SimulatorFeaturesEnum.MaternalMonitor, true);
            }
            AddBaseControl(ctgOptionsPane, SessionModeEnum.Scenario);

            // for PRIVIVIK
            AddBaseControl(new GenericWPFUserControlPane(new InstructorDisplayView(), "PRIVIVIKInstructorDisplay"), SessionModeEnum.RQID);


            // Plugins are loaded again on each Setup and added last. A plugin that shares a
            // ContentId with a built-in pane is dropped by AddBaseControl.
            Global.PluginManager.Load();
            foreach (PluginPane pane in Global.PluginManager.Plugins)
            {
                AddBaseControl(pane, SessionModeEnum.PatientCase | SessionModeEnum.Scenario);
            }
        }

        /// <summary>
        /// Forwards a sound name from the airway pane to the sound control. ToLower makes the
        /// sneeze check case-insensitive, so a name containing "Sneeze" also shuts the eyes. A null
        /// name still goes to PlayPauseMedia but skips the eye check.
        /// </summary>
        void airwayBreathing_SoundEvent(string obj)
        {
            if (soundControl != null)
            {
                soundControl.PlayPauseMedia(obj, true);
            }

            // cause the sim to shut its eyes when it sneezes!
            if (manualModeEyeControl != null && obj != null && obj.ToLower().Contains("sneeze"))
            {
                manualModeEyeControl.ShutEyes(1500, 400);
            }
        }

        public void InitializeWarningManager()
        {
            // Setup creates the warning manager, so calling this before Setup throws a
            // NullReferenceException.
            warning.SetupParameters();
        }

        public WarningManager GetWarningManager()
        {
            return warning;
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        /// <summary>
        /// Connects every pane that supports the current manikin. Each supported pane is registered
        /// for later connection and parameter callbacks and is also given the current client right
        /// away. Unsupported panes are skipped entirely, and panes that are neither wrapped
        /// controls nor IParameterContainer get nothing.
        /// </summary>
        public void InitializeControls(INetClient netClient, List<SimulatorFeaturesEnum> features)
        {
            isInitialized = true;
            NetClientManager ncm = NetClientManager.sGet();

            foreach (PaneBase pane in panes)
            {
                // Processes pending window messages between panes so the UI keeps repainting
                // during a long initialization. It also means other UI handlers can run in the
                // middle of this loop.
                System.Windows.Forms.Application.DoEvents();

                GenericUserControlPane wrapped = pane as GenericUserControlPane;
                IParameterContainer container = pane as IParameterContainer;

                if (pane.IsManikinSupported(SessionManager.get().ManikinType, features))
                {
                    // The wrapper check comes first, so a GenericUserControlPane is always handled
                    // through its inner control, even if it also implements IParameterContainer.
                    if (wrapped != null)
                    {
                        GenericUserControl guc = wrapped.GUC;


                        // Registered under the Name set in Setup.
                        ncm.AddComponent(guc.Name, guc);

                        // Adding the callbacks to StartupLib covers connections made later. The
                        // direct call below covers the connection that already exists.
                        StartupLib.AddConnectionEstablished(guc.ConnectionObtained);
                        StartupLib.AddParameterInitialiser(guc.SetupParameters);

                        guc.ConnectionObtained(netClient);
                    }
                    else if (container != null)
                    {
                        StartupLib.AddConnectionEstablished(container.ConnectionObtained);
                        StartupLib.AddParameterInitialiser(container.SetupParameters);
                        container.ConnectionObtained(netClient);
                    }
                }
            }
        }

        public CommonActionsList CommonActionsList
        {
            get
            {
                return commonActionsList;
            }
        }

        /// <summary>
        /// Each pane is updated inside its own try block, so one failing pane is logged and the
        /// remaining panes are still updated.
        /// </summary>
        public void UpdateGUIFromCapabilities(List<SimulatorFeaturesEnum> features)
        {
            // first do all non GUC stuff
            foreach (PaneBase pane in panes)
            {
                try
                {
                    if (pane is IParameterContainer && pane.IsManikinSupported(SessionManager.get().ManikinType, features))
                    {
                        (pane as IParameterContainer).UpdateGUIFromCapabilities();
                    }
                }
                catch (System.Exception e)
                {
                    Log.Error(e, "Error updating pane from capabilities");
                }
            }
        }

        /// <summary>
        /// There is no try block here, so an exception from one pane stops the loop and skips the
        /// panes after it.
        /// </summary>
        public void UpdateGUIDueToFeatureChange(List<SimulatorFeaturesEnum> features)
        {
            foreach (PaneBase pane in panes)
            {
                if (pane is IOptionalFeatures && pane.IsManikinSupported(SessionManager.get().ManikinType, features))
                {
                    (pane as IOptionalFeatures).UpdateGUIDueToFeatureChange();
                }
            }
        }

        public void UpdateGUILock(List<SimulatorFeaturesEnum> features)
        {
            foreach (PaneBase pane in panes)
            {
                // Only IParameterContainer panes that support the current manikin are locked or
                // unlocked, but the call goes through PaneBase.UpdateGUILock.
                if (pane is IParameterContainer && pane.IsManikinSupported(SessionManager.get().ManikinType, features))
                {
                    pane.UpdateGUILock();
                }
            }
        }
            
 

        /// <summary>
        /// Pauses specific panes through their fields rather than the list. Every field used here
        /// is dereferenced without a null check, so Setup must have run first.
        /// </summary>
        public void SetPaused(bool paused)
        {
            sessionControlPane.SetPaused(paused);
            eventsViewPane.SetPaused(paused);
            airwayBreathing.SetPaused(paused);

            airwayStatus.Paused = paused;
            manualModeEyeControl.Paused = paused;
            autoModeEyeControl.Paused = paused;

            themeControlPane.SetPaused(paused);
        }

        /// <summary>
        /// Passes the linkbox state straight through as the pause flag. Every IParameterContainer
        /// pane is paused on disconnect and unpaused when false is passed, regardless of manikin
        /// support.
        /// </summary>
        public void SetLinkboxDisconnected(bool linkboxDisconnected)
        {
            // set guis to be paused also
            foreach (PaneBase pane in panes)
            {
                if (pane is IParameterContainer)
                {
                    (pane as IParameterContainer).SetPaused(linkboxDisconnected);
                }
            }
        }

        public void PrepareToClose()
        {
            // Each pane's exceptions are swallowed, so one failing pane does not stop the others
            // or the parameter save after the loop.
            foreach (PaneBase pane in panes)
            {
                try
                {
                    IParameterContainer container = pane as IParameterContainer;
                    if (container != null)
                    {
                        container.PrepareToClose();
                    }
                }
                catch
                {
                    // nothing to do
                }
            }
            // Runs after all panes have prepared to close, so any parameters they change while
            // closing are included in the save.
            ParameterManager.sGet().SaveParameterLists();
        }

        public void LanguageUpdated()
        {
            // The two reloads below run only when the session language differs from the one last
            // seen. The stored value is updated first, so repeated calls with an unchanged
            // language skip them.
            if (SapsCommonResources.SessionResources.Get().GetSessionLanguage() != _lastLanguage)
            {
                _lastLanguage = SapsCommonResources.SessionResources.Get().GetSessionLanguage();

                // only want these updating on a new language
                eventsViewPane.LanguageUpdated();
                sessionLogPane.LanguageUpdated();
            }

            // always update the combo box options
            if (soundControl != null)
            {
                // This runs on every call, whether or not the language changed.
                soundControl.UpdateVocalSoundsList();
            }
        }

        public void SessionStarting()
        {
            // Unlike most calls into specific panes, this one is null-checked and does nothing
            // before Setup.
            if (eventsViewPane != null)
            {
                eventsViewPane.SessionStarting();
            }
        }

        public void SessionChanged(string sessionModeName)
        {
            if (commentControl != null)
            {
                // Grades are reloaded and the theme pane is told the session is ready, each only
                // if its control exists.
                commentControl.ReloadGrades();
            }

            if (themeControlPane != null)
            {
                themeControlPane.SessionReadyToStart();
            }
        }

        public void SaveTheme()
        {
            if (themeControlPane != null)
            {
                themeControlPane.SaveTheme();
            }
        }

        public void ReloadLog()
        {
            // Needs Setup to have created the session log pane.
            sessionLogPane.ReloadLog();
        }

        public void ReloadEvents()
        {
            // Needs Setup to have created the events view pane.
            eventsViewPane.ReloadEvents();
        }

        public void SetIsPatientCaseMode(bool isPatientCaseMode)
        {
        }

        public void SetDynamicEventView(bool isDynamicEventView)
        {
            // Needs Setup to have created the events view pane.
            eventsViewPane.SetDynamicEventView(isDynamicEventView);
        }

        void eventsViewPane_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays the events pane's IsVisible change as this class's own IsEventViewVisible
            // change, so listeners bound to the manager see it.
            if (e.PropertyName == "IsVisible")
            {
                NotifyPropertyChanged(() => IsEventViewVisible);
            }
        }

        void obstetricsViewPane_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void ctgOptionsPane_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void ctgPresetPane_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public void ScenarioUnpacked()
        {
            // The monitor parameters are read once, and the same array is passed to both the
            // prediction pane and the patient monitor.
            MonitorParameter[] monitorParameters = MonitorParametersReader.getMonitorParameters();
            if (predictionPane != null)
            {
                predictionPane.SetMonitorParametersChanged(monitorParameters);
            }

            if (patientMonitor != null)
            {
                patientMonitor.SetMonitorParametersChanged(monitorParameters);
            }
        }

        public bool IsEventViewVisible
        {
            get
            {
                // Reads straight from the events view pane and throws if Setup has not run.
                return eventsViewPane.IsVisible;
            }
        }
    }
}
