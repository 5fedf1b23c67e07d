/*
 * Hosts the EFM history view model and closes when the view model calls CloseCallback. Each time
 * the window moves, its ScaleBox is limited to the working area of the screen the window is on.
 * The first time those limits change, the window is moved so that its previous center becomes the
 * center of the new maximum size.
 */
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.Windows;
using ElteNoPublic.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace FensaRel.Obstetrics
{
    /// <summary>
    /// Interaction logic for EFMHistoryWindow.xaml
    /// </summary>
    public partial class EFMHistoryWindow : LleapBaseWindow
    {
        /// <summary>
        /// Keeps the recentring to a single time. Later moves, even to a screen of a different
        /// size, only update the ScaleBox limits.
        /// </summary>
        bool hasPerformedInitialScaling = false;
        public EFMHistoryWindow(EFMHistory_VM viewmodel, LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            viewmodel.CloseCallback += () =>
            {
                Close();
            };
            // The data context is set before InitializeComponent, so bindings in the XAML find the
            // view model as they are created.
            DataContext = viewmodel;
            InitializeComponent();
        }

        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            var element = e.MouseDevice.Target;
            if (element is Border || element is Grid || element is TextBlock)
                DragMove();
        }
        private void LleapBaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
                // True while the ScaleBox limits do not yet match this screen, as on the first
                // move or after moving to a screen with a different working area.
                bool IsInitial = !(ScaleBox.MaxWidth == screen.WorkingArea.Width && ScaleBox.MaxHeight == screen.WorkingArea.Height);

                // The center is taken before the limits change, because it is the anchor for the
                // recentring below.
                Point center = new Point(Left + Width / 2, Top + Height / 2);
                ScaleBox.MaxWidth = screen.WorkingArea.Width;
                ScaleBox.MaxHeight = screen.WorkingArea.Height;

                if (IsInitial && !hasPerformedInitialScaling)
                {
                    hasPerformedInitialScaling = true;
                    // Example: center (960, 540) with a 1920 by 1040 working area gives Left 0 and
                    // Top 20.
                    Left = center.X - ScaleBox.MaxWidth / 2;
                    Top = center.Y - ScaleBox.MaxHeight / 2;
                }
            }
            catch (Exception exc)
            {
                // A failure to find the screen or to reposition is only logged, and the window
                // stays where it is.
                Log.Info(string.Format("Error adjusting scaling: {0}", exc));
            }
        }
    }
}
