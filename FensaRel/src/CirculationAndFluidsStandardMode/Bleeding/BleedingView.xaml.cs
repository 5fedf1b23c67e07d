/*
 * Hosts the bleeding panel and owns a BleedingViewModel whose lifetime is tied to the parent
 * window. On Loaded, the control subscribes to that window's Closed event; on Unloaded it
 * unsubscribes. When the window closes, the view model is disposed once. It also dims and disables
 * itself when paused, forwards the manikin type to the view model, and opens alert info on
 * request.
 */
using System;
using System.Windows;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Lleap.Ui.Base.Bases.UserControls;
using ObsaVex;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding
{
    public partial class BleedingView : LleapBaseUserControl, IBleedingViewBase
    {

        private BleedingViewModel _viewModel;

        // Window hooks for dispose
        private Window _parentWindow;
        private bool _isDisposed;

        public BleedingViewModel ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// This constructor creates no view model and loads no XAML.
        /// </summary>
        public BleedingView()
        {

        }

        public BleedingView(Action attentionAction)
        {
            _viewModel = new BleedingViewModel(this, attentionAction);
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isDisposed)
                return;

            _parentWindow = Window.GetWindow(this);
            if (_parentWindow != null)
            {
                // Removing the handler before adding it keeps repeated Loaded events from
                // subscribing twice.
                _parentWindow.Closed -= ParentWindow_Closed;
                _parentWindow.Closed += ParentWindow_Closed;
            }
        }

        /// <summary>
        /// After unloading, closing the window no longer disposes the view model; a later Loaded
        /// hooks it up again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.Closed -= ParentWindow_Closed;
                _parentWindow = null;
            }
        }

        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            DisposeViewModel();
        }

        /// <summary>
        /// The _isDisposed guard makes repeat calls do nothing, and OnLoaded checks the same flag
        /// so a disposed control never rehooks.
        /// </summary>
        private void DisposeViewModel()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            if (_parentWindow != null)
            {
                _parentWindow.Closed -= ParentWindow_Closed;
                _parentWindow = null;
            }

            _viewModel?.Dispose();
            _viewModel = null;
        }

        /// <summary>
        /// While paused, the control ignores input and is drawn at 30% opacity.
        /// </summary>
        public void SetPaused(bool paused)
        {
            this.IsEnabled = !paused;
            this.Opacity = paused ? 0.3 : 1.0;
        }

        public void UpdateGUIFromCapabilities()
      {
            ManikinNameEnum manikinType = SessionManager.get().ManikinType;

            _viewModel.UpdateGUIFromCapabilities(manikinType);
        }
        public void UpdateGUIDueToFeatureChange()
      {
        }

        /// <summary>
        /// The second alert info is shown only when the first call returns false.
        /// </summary>
        private void MoreInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (!WarningManager.Instance.ShowStateAlertInfo("{priority:0,function:1,errorCode:1}"))
                WarningManager.Instance.ShowStateAlertInfo("{priority:0,function:3,errorCode:4}");
        }

        
    }
}
