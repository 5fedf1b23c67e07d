/*
 * Shows a dialog, owned by the main window and placed at the given bounds, that lets the
 * instructor start the session or keep editing first. The constructor binds four named parameters
 * through ParameterLib.Assign, each with a change callback. The callbacks raise PropertyChanged
 * for the computed Visibility and Message properties so WPF bindings re-read them. When the pause
 * parameter reads false, the dialog closes itself. Start publishes StartOrResume before closing,
 * while Close closes first and then publishes EditingBeforeStarting; both then force the
 * application to the foreground.
 */
using InstructorApplication.Properties;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Zalrevel.ScenarioFileLib;
using Zalrevel.Startup;
using ElteNoPublic.Base.Windows;
using ObsaVex;
using Lleap.EventHub.Handler.Services;
using LleapEventHubHandler = Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using NetParamLibCS;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using UnifiedTools;

namespace InstructorApplication.Dialogs
{
    /// <summary>
    /// Interaction logic for StartOrEditSessionDialog.xaml
    /// </summary>
    public partial class StartOrEditSessionDialog : LleapBaseWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ParameterDocEventBool _paused;
        private ParameterDocValue<bool> _clientConfigReady;
        private ParameterDocEventBool _autoMode;
        private ParameterDocValue<string> _manualParameterSettingAllowed;

        /// <summary>
        /// While true, StartPauseChanged ignores a false pause value; it is true only while the
        /// constructor assigns the parameters.
        /// </summary>
        bool skipClosing;

        public StartOrEditSessionDialog(int left, int top, int w, int h, LleapEventHubHandler.LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            InitializeComponent();

            StartupLib.ClearZoombieWindows();

            // Any exception here is swallowed, so some parameter fields may stay null; every
            // property getter below checks for null and falls back to a fixed result.
            try
            {

                Owner = Application.Current.MainWindow;
                Left = left;
                Top = top;
                Width = w;
                Height = h;

                skipClosing = true;
                ParameterLib.Assign(out _paused, "Pause Simulation", StartPauseChanged);
                ParameterLib.Assign<bool>(out _clientConfigReady, "ClientConfigReady", ConfigReadyChanged);
                ParameterLib.Assign<string>(out _manualParameterSettingAllowed, "SAPS_ManualParameterSettingAllowed", ManualSettingChanged);
                ParameterLib.Assign(out _autoMode, "Enable automatic mode", AutoModeChanged);

                skipClosing = false;
            }
            catch
            {
            }
        }

        private void StartPauseChanged()
        {
            try
            {
                // Reacts to the current value, not the transition: any callback while the pause
                // parameter is false closes the window, then the process is brought to the front.
                if (!_paused.paramValue)
                    if (!skipClosing)
                    {
                        this.Close();
                        UnifiedTools.WindowHelper.ForceAppForeground(Process.GetCurrentProcess());
                    }
            }
            catch
            {
            }
        }

        private void ConfigReadyChanged()
        {
            // Copying the event to a local lets the null check and the calls use the same handler
            // list; Message and both button properties depend on ClientConfigReady.
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h.Invoke(this, new PropertyChangedEventArgs("Message"));
                h.Invoke(this, new PropertyChangedEventArgs("ButtonsEnabled"));
                h.Invoke(this, new PropertyChangedEventArgs("ButtonsNotEnabled"));
                h.Invoke(this, new PropertyChangedEventArgs("EditButtonVisible"));
            }
        }

        private void ManualSettingChanged()
        {
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h.Invoke(this, new PropertyChangedEventArgs("EditButtonVisible"));
            }
        }

        private void AutoModeChanged()
        {
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h.Invoke(this, new PropertyChangedEventArgs("EditButtonVisible"));
            }
        }

        /// <summary>
        /// Visible when the client configuration is ready or this client is the master, so
        /// ready=false on a non-master gives Collapsed; Collapsed if the parameter was never
        /// assigned.
        /// </summary>
        public Visibility ButtonsEnabled
        {
            get
            {
                if (_clientConfigReady == null)
                    return Visibility.Collapsed;
                if (_clientConfigReady.paramValue == false)
                    if (SessionManager.get().isMasterClient() == false)
                        return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible only on a non-master client whose configuration is not ready, which is exactly
        /// when ButtonsEnabled is Collapsed with an assigned parameter; both are Collapsed if it is
        /// unassigned.
        /// </summary>
        public Visibility ButtonsNotEnabled
        {
            get
            {
                if (_clientConfigReady == null)
                    return Visibility.Collapsed;

                if (SessionManager.get().isMasterClient())
                    return Visibility.Collapsed;
                if (_clientConfigReady.paramValue == false)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility EditButtonVisible
        {
            get
            {
                // Unlike the other properties, a missing parameter makes this button Visible.
                if (_manualParameterSettingAllowed == null
                ||  _autoMode == null)
                    return Visibility.Visible;

                // Hidden only when manual setting is not YES and automatic mode is off; for
                // example, manual setting NO with auto mode on stays Visible.
                if (_manualParameterSettingAllowed.paramValue != Enumerations.YesNoMaybeEnumToString(Enumerations.YesNoMaybeEnum.YES) 
                 && _autoMode.paramValue == false)
                    return Visibility.Collapsed ;

                return Visibility.Visible;
            }
        }

        public string Message
        {
            get
            {
                if (_clientConfigReady == null)
                    return "";

                // Non-master clients waiting for configuration get the wait text; the master gets
                // the normal text even before configuration is ready.
                if ((_clientConfigReady.paramValue == false)
                && (SessionManager.get().isMasterClient() == false))
                    return CultureConverter.translate("StartOrEditWaitConfigText");
                return CultureConverter.translate("StartOrEditText");
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            // Closing before publishing differs from Start_Click, which publishes StartOrResume
            // while the dialog is still open.
            Close();
            Messenger.Publish(EventEnum.EditingBeforeStarting);

            UnifiedTools.WindowHelper.ForceAppForeground(Process.GetCurrentProcess());
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            Messenger.Publish(EventEnum.StartOrResume);
            Close();

            UnifiedTools.WindowHelper.ForceAppForeground(Process.GetCurrentProcess());
        }
    }
}
