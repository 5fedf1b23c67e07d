/*
 * Window for QCPR feedback. The constructor wires a feedback view model to the window and separate
 * live and history view models to its two controls. Startup must be called afterwards to create
 * the parameter mirrors.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.Windows;
using FensaRel.ManualDefib;
using Lleap.Ui.Base;
using ObsaVex;
using System.Windows.Interop;
using FensaRel.QCPR;

namespace FensaRel.ManualDefib
{
    /// <summary>
    /// Interaction logic for QCPRFeedbackWindow.xaml
    /// </summary>
    public partial class QCPRFeedbackWindow : LleapBaseWindow
    {
        QCPRFeedbackViewModel _viewModel;

        public QCPRFeedbackWindow(LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            InitializeComponent();
            
            _viewModel = new QCPRFeedbackViewModel();

            LiveControl.DataContext = new QCPRLiveViewModel();
            HistoryControl.DataContext = new QCPRHistoryViewModel();

            DataContext = _viewModel;

            Deactivated += Window_Deactivated;
        }

        /// <summary>
        /// This will keep the application window visible even if wwe show an OS messagebox
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            var window = (Window)sender;
            // Turning Topmost on and then off raises the window above others once without leaving
            // it pinned on top.
            window.Topmost = true;
            window.Topmost = false;
        }

        public void Startup()
        {
            // Until this runs, the score list is empty and both state flags read false.
            _viewModel.SetupParameters();
        }
    }
}
