/*
 * Shows the setup guide view model in a window owned by the main window. The window closes or
 * hides when the view model raises its events, and can be dragged by its background. The handlers
 * added in the constructor are removed again in the Closing handler.
 */
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.Windows;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalrevel.ManikinCapabilitiesHelper;

namespace FensaRel.Obstetrics
{
    /// <summary>
    /// Interaction logic for BirthingSetupGuideWindow.xaml
    /// </summary>
    public partial class BirthingSetupGuideWindow : LleapBaseWindow
    {

        public BirthingSetupGuideWindow(BirthingSetupGuideViewModel viewModel, LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            InitializeComponent();
            // WPF keeps an owned window above its owner and closes it with the owner.
            Owner = Application.Current.MainWindow;
            viewModel.CloseEvent += ViewModel_CloseEvent;
            viewModel.HideEvent += ViewModel_HideEvent;
            this.DataContext = viewModel;
        }

        private void ViewModel_HideEvent()
        {
            Hide();
        }

        private void ViewModel_CloseEvent()
        {
            Close();
        }

        private void StartDragMove(object sender, MouseButtonEventArgs e)
        {
            var element = e.MouseDevice.Target;
            // Dragging starts only when the press lands on a plain Border, Grid or TextBlock, so
            // buttons and other controls still get their clicks.
            if (element is Border || element is Grid || element is TextBlock)
                DragMove();
        }

        /// <summary>
        /// Only the event handlers are detached here. The view model is not disposed.
        /// </summary>
        private void LleapBaseWindow_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext is BirthingSetupGuideViewModel vm)
            {
                vm.CloseEvent -= ViewModel_CloseEvent;
                vm.HideEvent -= ViewModel_HideEvent;
            }
        }
    }
}
