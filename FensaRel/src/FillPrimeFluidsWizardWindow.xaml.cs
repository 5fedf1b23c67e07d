/*
 * Wizard window for filling and priming fluids, whose view model is created in the constructor.
 * The window's system menu is removed once its native handle exists, and the cancel button aborts
 * the operation before closing.
 */
using Lleap.Ui.Base.Bases.Windows;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace FensaRel
{
    public partial class FillPrimeFluidsWizardWindow : LleapBaseWindow
    {
        const int GWL_STYLE = -16;
        const uint WS_SYSMENU = 0x80000;

        [DllImport("user32.dll")]
        static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        protected override void OnSourceInitialized(EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Clearing the WS_SYSMENU bit from the style hides the title bar's system menu and
            // close button, leaving the cancel button as the way out.
            SetWindowLong(hwnd, GWL_STYLE, (uint)(GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU));

            base.OnSourceInitialized(e);
        }

        public FillPrimeFluidsWizardWindow()
        {
            InitializeComponent();
            DataContext = new FillPrimeFluidsWizardViewModel();
        }

        public void IncrementIndex()
        {
            (DataContext as FillPrimeFluidsWizardViewModel).SetIndex();
        }

        private void CencelButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            (DataContext as FillPrimeFluidsWizardViewModel).AbortOperation();
            Close();
        }
    }
}
