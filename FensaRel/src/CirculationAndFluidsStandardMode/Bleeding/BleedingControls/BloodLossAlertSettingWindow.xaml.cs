/*
 * A modal window for choosing a blood-loss alert threshold. Its view model is built with two
 * callbacks, one for OK and one for Cancel; each sets DialogResult and closes the window. The
 * ShowDialog overload fills in the current volumes and rate, which rebuilds the choices, then
 * picks the selected choice and shows the window modally. After the content renders, the window is
 * moved so that its bottom-right corner sits at the mouse pointer.
 */
using System.Windows;
using System.Windows.Media;
using Lleap.Ui.Base.Bases.Windows;
using Forms = System.Windows.Forms;
using System;
using System.Linq;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    /// <summary>
    /// Interaction logic for BloodLossAlertSettingWindow.xaml
    /// </summary>
    public partial class BloodLossAlertSettingWindow : LleapBaseWindow
    {
        private BloodLossAlertSettingWindowViewModel _viewModel;

        public BloodLossAlertSettingWindowViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public BloodLossAlertSettingWindow()
        {
            _viewModel = new BloodLossAlertSettingWindowViewModel(
                () => {
                    DialogResult = true;
                    Close();
                },
                () => {
                    DialogResult = false;
                    Close();
                }
            );
            InitializeComponent();
        }

        /// <summary>
        /// The four values are set before the selection, so the choices list is already complete
        /// when alertValue is looked up. An alertValue that is not in it falls back to the first
        /// entry, which is the largest, or to -1 when the list is empty.
        /// </summary>
        public bool? ShowDialog(int filledTankVolumeMl, int bloodLoss, int bleedingRate, 
            int alertValue, int bloodLossSinceTankSetMl)
        {
            _viewModel.FilledTankVolumeMl = filledTankVolumeMl;
            _viewModel.BloodLossMl = bloodLoss;
            _viewModel.BleedingRateMlPerMin = bleedingRate;
            _viewModel.BloodLostSinceTankSetMl = bloodLossSinceTankSetMl;

            if (_viewModel.Choices.Contains(alertValue))
                _viewModel.SelectedChoice = alertValue;
            else
                _viewModel.SelectedChoice = _viewModel.Choices.Any() ? _viewModel.Choices[0] : -1;

            return ShowDialog();
        }

        /// <summary>
        /// Positioning waits until the content has rendered, when ActualWidth and ActualHeight hold
        /// the laid-out size.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            MoveBottomRightEdgeOfWindowToMousePosition();
        }

        void MoveBottomRightEdgeOfWindowToMousePosition()
        {
            // The mouse position comes in device pixels, and TransformFromDevice converts it to
            // the device-independent units used by Left and Top.
            Matrix transformToDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point Target = GetMousePosition();
            Point transformedPoint = transformToDevice.Transform(Target);

            Left = transformedPoint.X - this.ActualWidth;
            Top = transformedPoint.Y - this.ActualHeight;
        }

        public Point GetMousePosition()
        {
            var mousePosition = Forms::Control.MousePosition;
            return new Point(mousePosition.X, mousePosition.Y);
        }
    }
}
