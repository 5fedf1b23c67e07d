/*
 * Holds the main window's view state for data binding: full-screen mode, the GUI lock, layout
 * editing, and header, menu and scenario-layout visibility, each raising change notifications. Hub
 * events from the Messenger toggle full screen and layout mode. Setting IsFullScreen applies the
 * change to Application.Current.MainWindow through SetFullScreen. LoadSettings and SaveSettings
 * move window and full-screen state to and from the application Settings, so the main window must
 * exist before LoadSettings runs. GUI-lock changes are pushed to a MainViewModel in the window's
 * DataContext, or deferred until one is set.
 */
using ElteNoPublic.Tools;
using Lleap.EventHub.Handler;
using Lleap.EventHub.Main;
using Microsoft.Win32;
using NetClientLib;
using NetRpcLib;
using NetRpcLib.Sessions;
using SapsCommonResources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ObsaVex;
using System.Windows.Threading;
using InstructorApplication.Properties;

namespace InstructorApplication
{
    class MainWindowLib : PropertyChangedBase
    {
        /// <summary>
        /// Static because SetFullScreen is static; it records whether the window was maximized when
        /// full screen was entered, so leaving full screen restores Maximized rather than Normal.
        /// </summary>
        static bool wasMaximized;
        public MainWindowLib()
        {
            Messenger.Subscribe<EventEnum>( HandleEvents );
        }
        void HandleEvents( EventEnum ev )
        {
            // Going through the property setters runs their guards, window updates and
            // notifications. ExitFullScreen acts only while full screen is on and the main window
            // is active, so it is ignored while another window has focus.
            if( ev == EventEnum.ToggleFullScreen )
                IsFullScreen = !IsFullScreen;
            else if( ev == EventEnum.ToogleAllowLayout )
                AllowLayout = !AllowLayout;
            else if( ev == EventEnum.ExitFullScreen && IsFullScreen && Application.Current.MainWindow.IsActive )
                IsFullScreen = false;
        }

        /// <summary>
        /// Toggles full screen.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="enable"> True to enable </param>
        static void SetFullScreen( Window window, bool enable )
        {
            if( enable )
            {
                window.WindowStyle = WindowStyle.None;

                // An already maximized window is dropped to Normal and maximized again below, so
                // it re-maximizes with no border; wasMaximized keeps the earlier state for the
                // restore branch.
                if( window.WindowState == WindowState.Maximized )
                {
                    window.WindowState = WindowState.Normal;
                    wasMaximized = true;
                }
                else
                    wasMaximized = false;

                window.WindowState = WindowState.Maximized;
            }
            else
            {
                // Restores the standard border and the maximized or normal state captured on
                // entry; wasMaximized stays false until full screen has been entered once.
                window.WindowStyle = WindowStyle.SingleBorderWindow;
                if( wasMaximized )
                    window.WindowState = WindowState.Maximized;
                else
                    window.WindowState = WindowState.Normal;
            }
        }
		
		public bool IsPaused
		{
			get { return _isPaused; }
			set { _isPaused = value; NotifyPropertyChanged("IsPaused"); }
		}		
		
        public bool IsFullScreen
        {
            get { return isFullScreen; }
            set
            {
                // Without this guard a second enable would run SetFullScreen on the already
                // maximized full-screen window, setting wasMaximized to true even if the window
                // was normal before.
                if( isFullScreen == value )
                {
                    return;
                }
                isFullScreen = value;
                SetFullScreen( Application.Current.MainWindow, isFullScreen );
                NotifyPropertyChanged(() => IsFullScreen );
            }
        }

        bool isFullScreen;

        /// <summary>
        /// Set once the DataContextChanged handler is attached, so repeated IsGUILocked sets before
        /// a MainViewModel exists add only one handler.
        /// </summary>
        bool contextDependencySet;

        /// <summary>
        /// Runs on every later DataContext change of the main window and pushes the current lock
        /// state into the new MainViewModel.
        /// </summary>
        void MainContextSet( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( Application.Current.MainWindow.DataContext != null && Application.Current.MainWindow.DataContext is MainViewModel )
                ( Application.Current.MainWindow.DataContext as MainViewModel ).UpdateGUILock();
        }

        public bool IsGUILocked
        {
            get { return _isGUILocked; }
            set
            {
                // Feedback is logged only while unlocking is allowed; the value is stored and
                // propagated either way.
                if( IsUnlockingGUIAllowed )
                {
                    if( !value )
                        NetClientManager.sGet().logInstructorFeedback( "ExecutionMessage_UserUnlockedGUI", new LogArgument[ 0 ] );
                    else
                        NetClientManager.sGet().logInstructorFeedback( "ExecutionMessage_UserLockedGUI", new LogArgument[ 0 ] );
                }

                _isGUILocked = value;
                NotifyPropertyChanged(() => IsGUILocked);
                // If no MainViewModel is the DataContext yet, the update is deferred to
                // MainContextSet, which runs when the context changes.
                if( Application.Current.MainWindow.DataContext != null && Application.Current.MainWindow.DataContext is MainViewModel )
                    ( Application.Current.MainWindow.DataContext as MainViewModel ).UpdateGUILock();
                else if( !contextDependencySet )
                {
                    contextDependencySet = true;
                    Application.Current.MainWindow.DataContextChanged += MainContextSet;
                }
            }
        }
		private bool _isPaused;
        bool _isGUILocked;

        public bool IsUnlockingGUIAllowed
        {
            get { return _isUnlockingGUIAllowed; }
            set
            {
                _isUnlockingGUIAllowed = value;
                NotifyPropertyChanged( () => IsUnlockingGUIAllowed );
            }
        }

        bool _isUnlockingGUIAllowed = true;

        public bool AllowLayout
        {
            get { return allowLayout; }
            set
            {
                if( allowLayout == value )
                {
                    return;
                }
                allowLayout = value;
                // Header visibility follows layout mode, and the IsHeaderVisible setter also
                // announces CanFloat.
                IsHeaderVisible = allowLayout ? Visibility.Visible : Visibility.Collapsed;
                NotifyPropertyChanged( () => AllowLayout );
            }
        }

        bool allowLayout;

        public Visibility IsMenuVisible
        {
            get { return isMenuVisible; }
            set
            {
                if( isMenuVisible != value )
                {
                    isMenuVisible = value;
                    NotifyPropertyChanged( () => IsMenuVisible );
                }
            }
        }

        Visibility isMenuVisible;

        public Visibility IsHeaderVisible
        {
            get { return isHeaderVisible; }
            set
            {
                if( isHeaderVisible != value )
                {
                    isHeaderVisible = value;
                    NotifyPropertyChanged( () => IsHeaderVisible );
                    // CanFloat is derived from isHeaderVisible, so it must be re-announced here
                    // for bindings to refresh.
                    NotifyPropertyChanged( () => CanFloat );
                }
            }
        }

        Visibility isHeaderVisible = Visibility.Collapsed;

        public string ScenarioLayoutName
        {
            // The getter returns the raw name plus a translated postfix, while the setter compares
            // and stores only the raw name; setting "Ward" reads back as "Ward " followed by the
            // postfix text.
            get { return scenarioLayoutName + " " + Translator.gettextTranslate( "LayoutAddedFromScenarioPostfix", false ); }
            set
            {
                if( scenarioLayoutName != value )
                {
                    scenarioLayoutName = value;
                    // An empty name hides the scenario layout entry; any non-empty name shows it.
                    IsScenarioLayoutVisible = scenarioLayoutName.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                    NotifyPropertyChanged( () => ScenarioLayoutName );
                }
            }
        }

        string scenarioLayoutName;

        public Visibility IsScenarioLayoutVisible
        {
            get { return isScenarioLayoutVisible; }
            set
            {
                if( isScenarioLayoutVisible != value )
                {
                    isScenarioLayoutVisible = value;
                    NotifyPropertyChanged( () => IsScenarioLayoutVisible );
                }
            }
        }
        Visibility isScenarioLayoutVisible = Visibility.Collapsed;

        public bool CanFloat
        {
            get { return isHeaderVisible == Visibility.Visible; }
        }

        public void LoadSettings()
        {
            // The window state is restored before IsFullScreen is set, so SetFullScreen sees a
            // saved maximized state and records it in wasMaximized.
            Application.Current.MainWindow.WindowState = Settings.Default.IsMaximized ? WindowState.Maximized : WindowState.Normal;
            // On the first start only, a screen 1366 pixels wide or narrower forces full screen
            // and skips the saved IsFullScreen value; a 1280-wide screen goes full screen, while a
            // 1920-wide one uses the setting.
            if( !Settings.Default.HasBeenStartedBefore )
            {
                var screen = System.Windows.Forms.Screen.FromHandle( new WindowInteropHelper( Application.Current.MainWindow ).Handle );
                if( screen != null && screen.Bounds.Width <= 1366 )
                {
                    IsFullScreen = true;
                    return;
                }
            }
            IsFullScreen = Settings.Default.IsFullScreen;
        }

        public void SaveSettings()
        {
           // In full screen SetFullScreen has left the window Maximized, so IsMaximized is saved
           // as true in that case.
           Settings.Default.IsMaximized = Application.Current.MainWindow.WindowState==WindowState.Maximized;
           Settings.Default.IsFullScreen = IsFullScreen;
           // Marks the first run as done, so the small-screen rule in LoadSettings applies only
           // before the first save.
           Settings.Default.HasBeenStartedBefore = true;
        }

        const int ProfileTimerIntervalSeconds = 60;
        DispatcherTimer profileTimer;

        /// <summary>
        /// Reports and then clears the profiler, so each trace covers only the time since the
        /// previous tick; the period named in the message comes from ProfileTimerIntervalSeconds.
        /// </summary>
        void ProfileTimerTick( object sender, EventArgs args )
        {
            Profiler.Report( "profiler" );
            var description = Profiler.GetDescription();
            Profiler.Clear();
            NetDataLib.ClientWarningManager.@get().reportTrace( $"Profiler reports the last {ProfileTimerIntervalSeconds} seconds: {description}" );
        }

        public void WriteInitialLog()
        {
            Log.Info( "Application Version: " + AssemblyInfo.GetAssemblyInfo( AssemblyInfoEnum.Version ) );
            Log.Info( "Application BuildDate: " + AssemblyInfo.GetAssemblyInfo( AssemblyInfoEnum.BuildDate ) );
        }
    }
}
