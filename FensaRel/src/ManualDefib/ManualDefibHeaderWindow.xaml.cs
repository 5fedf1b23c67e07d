/*
 * Hosts the header view model for two defib managers and forwards the owner's layout and volume
 * requests to it. UpdateSize sets the AED mode before applying the width, and ShowVolumes runs the
 * view model's volume command.
 */
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.ManualDefib
{
    /// <summary>
    /// Interaction logic for ManualDefibHeaderWindow
    /// </summary>
    public partial class ManualDefibHeaderWindow : Lleap.Ui.Base.Bases.Windows.LleapBaseWindow
    {
        private ManualDefibHeaderViewModel _viewModel;
        private DefibManager _manager1;
        private DefibManager _manager2;

        /// <summary>
        /// This constructor alone leaves _viewModel unset, so ShowVolumes and UpdateSize need the
        /// three-argument constructor.
        /// </summary>
        public ManualDefibHeaderWindow(LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            InitializeComponent();
            Deactivated += Window_Deactivated;
        }

        void Window_Deactivated(object sender, EventArgs e)
        {
            // Turning Topmost on and then off raises the window above others once without pinning
            // it there.
            var window = (Window)sender;
            window.Topmost = true;
            window.Topmost = false;
        }

        public ManualDefibHeaderWindow(DefibManager manager1, DefibManager manager2, LleapEventHubHandlerService lleapEventHubHandlerService) : this(lleapEventHubHandlerService)
        {
            _manager1 = manager1;
            _manager2 = manager2;

            _viewModel = new ManualDefibHeaderViewModel(manager1, manager2, this);
            DataContext = _viewModel;
        }

        public void ShowVolumes()
        {
            _viewModel.SetAlarmVolumeCommand.Execute(null);
        }

        public override void Startup()
        {
            
        }

        /// <summary>
        /// The mode is set before the width because SetWidth reads it to choose the column split.
        /// </summary>
        public void UpdateSize(double panelWidth, bool aedMode = false)
        {
            _viewModel.SetAEDMode(aedMode);
            _viewModel.SetWidth(panelWidth);
        }

        public override void SetupParameters()
        {
        }
    }
}
