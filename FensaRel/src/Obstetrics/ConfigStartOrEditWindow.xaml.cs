/*
 * Hosts a configuration dialog bound to a ConfigStartOrEditViewModel. The dialog closes itself
 * when the model raises CloseEvent and calls the caller's callback once it has closed. After the
 * native window handle exists, it clears the WS_SYSMENU style bit, which removes the title bar's
 * system menu and caption buttons. The Closing handler detaches from the model's event.
 */
using Lleap.Ui.Base.Bases.Windows;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace FensaRel.Obstetrics
{
    /// <summary>
    /// Interaction logic for ConfigStartOrEdit.xaml
    /// </summary>
    public partial class ConfigStartOrEditWindow : LleapBaseWindow
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("User32.dll")]
        private static extern IntPtr DestroyMenu(IntPtr hWnd);


        private IntPtr _windowHandle;
        private IntPtr menuHandle;

        public ConfigStartOrEditWindow(ConfigStartOrEditViewModel model, Action closeCallback, Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            this.InitializeComponent();
            // The native handle only exists from SourceInitialized onward, so the style change is
            // deferred until then.
            this.SourceInitialized += MainWindow_SourceInitialized;
            model.CloseEvent += Model_CloseEvent;
            this.DataContext = model;

            this.Closed += (object e, System.EventArgs a) =>
            {
                // A null callback is allowed and simply skipped.
                if (closeCallback != null)
                    closeCallback();

                if (menuHandle != IntPtr.Zero)
                    DestroyMenu(menuHandle);
            };
        }

        private void Model_CloseEvent()
        {
            this.Close();
        }


        private void MainWindow_SourceInitialized(object sender, System.EventArgs e)
        {
            _windowHandle = new WindowInteropHelper(this).Handle;
            HideAllButtons();
        }

        protected void HideAllButtons()
        {
            int currentStyle = GetWindowLong(_windowHandle, GWL_STYLE);

            // The AND NOT clears only the system-menu bit and keeps every other style bit.
            SetWindowLong(_windowHandle, GWL_STYLE, (currentStyle & ~WS_SYSMENU));
        }

        private void ConfigurationWindow_Closing(object sender, CancelEventArgs e)
        {
            // If DataContext no longer holds the model, no unsubscription happens.
            if (this.DataContext is ConfigStartOrEditViewModel model)
                model.CloseEvent -= Model_CloseEvent;
        }
    }
}
