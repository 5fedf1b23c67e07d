using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler;
using ObsaVex;
using Xceed.Wpf.AvalonDock;

namespace InstructorApplication
{
    /// <summary>
    /// The main window: the menu, whose entries publish EventEnum values through the Messenger (MainViewModel and
    /// MainWindowLib handle them), and the DockingManager that shows MainViewModel's panes (LayoutManager saves and
    /// loads its layout). WPF panes show their content, WinForms panes are hosted in a WindowsFormsHost.
    /// </summary>
    partial class MainWindow : ElteNoPublic.Base.Windows.LleapBaseWindow
    {
        public MainWindow(LleapSimulationEventHubHandlerService lleapSimulationEventHubHandlerService)
            : base(lleapSimulationEventHubHandlerService)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The docking manager that holds the panes and their layout.
        /// </summary>
        public DockingManager DockingManager
        {
            get { return dockingManager; }
        }

        /// <summary>
        /// The saved window state (maximized, full screen) is restored once the window has a handle.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Global.MainWindowLib.LoadSettings();
        }

        /// <summary>
        /// Passes the screen area of the panes to the view model, which places the start/edit session dialog over it.
        /// </summary>
        void Window_LocationOrSizeChanged(object sender, System.EventArgs e)
        {
            MainViewModel model = DataContext as MainViewModel;
            if (model == null || !dockingManager.IsLoaded)
                return;
            Point topLeft = dockingManager.PointToScreen(new Point(0, 0));
            model.OnResize((int)topLeft.X, (int)topLeft.Y, (int)dockingManager.ActualWidth, (int)dockingManager.ActualHeight);
        }

        /// <summary>
        /// A menu entry publishes its EventEnum value (its Tag); the click is reported like every other click.
        /// Clicks bubble up through the parent entries, which only pass them on.
        /// </summary>
        void EventMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null || !ReferenceEquals(e.OriginalSource, item) || !(item.Tag is EventEnum))
                return;
            LocalClickEventHandler(sender, e);
            Messenger.Publish((EventEnum)item.Tag);
        }

        /// <summary>
        /// The session-control start/stop button starts a session not started yet and ends a started one.
        /// </summary>
        void SessionStartStop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Publish(Global.SessionLib.IsStarted ? EventEnum.EndSession : EventEnum.StartOrResume);
        }

        /// <summary>
        /// The session-control pause/resume button pauses a running session and resumes a paused one.
        /// </summary>
        void SessionPauseResume_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Publish(EventEnum.TogglePaused);
        }

        /// <summary>
        /// A disabled plugin is loaded again (and taken off the disabled list); its pane is then shown.
        /// </summary>
        void DisabledPluginMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            MainViewModel model = DataContext as MainViewModel;
            string file = ((string)item.DataContext).TrimStart('_');
            LocalClickEventHandler(sender, e);
            if (model != null && Global.PluginManager.ReloadPlugin(file))
                model.ReloadPaneManagerAfterPluginReload(file);
        }

        /// <summary>
        /// Puts the WinForms control of the pane into the host of its template.
        /// </summary>
        void WinFormsPaneHost_Loaded(object sender, RoutedEventArgs e)
        {
            WindowsFormsHost host = (WindowsFormsHost)sender;
            IWinFormsPane pane = host.DataContext as IWinFormsPane;
            if (pane != null && host.Child != pane.Control)
                host.Child = pane.Control;
        }
    }
}
