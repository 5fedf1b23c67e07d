/*
 * Shows the probe setup view model as the window's own data context and hides the title bar's
 * system menu. Either button closes the window, and only OK passes the chosen entry on first.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Lleap.Ui.Base.Bases.Windows;

namespace FensaRel
{
    public partial class SpO2MonitorProbeSetupWizardWindow : LleapBaseWindow
    {
        [DllImport("user32.dll")]
        private static extern UInt32 GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, UInt32 dwNewLong);

        const int GWL_STYLE = -16;
        const UInt32 WS_SYSMENU = 0x00080000;

        /// <summary>
        /// The window handle exists only once the source is initialized, so the style is changed
        /// here. Clearing WS_SYSMENU removes the title bar close button, leaving Cancel and OK as
        /// the ways out.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            base.OnSourceInitialized(e);
        }

        // Constructor
        public SpO2MonitorProbeSetupWizardWindow()
        {
            InitializeComponent();
            DataContext = new SpO2MonitorProbeSetupWizardViewModel();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            (DataContext as SpO2MonitorProbeSetupWizardViewModel).OK();
            // Closes only after OK has run, so the result handlers fire while the window is still
            // open.
            this.Close();
        }
    }
}
