/*
 * Shows a non-modal dialog for editing a transition time and curve type, centered on the mouse
 * pointer. CreateDialog builds the view with the shared event hub service instance, attaches a
 * SetStateTransitionDialog_ViewModel that receives the current values and the okCallback, sets the
 * owner and shows it. Once the content has rendered, the window moves so its middle sits under the
 * cursor.
 */
using System;
using System.Windows;
using Lleap.Ui.Base.Bases.Windows;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using FensaRel.ThemeView.ViewModels;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.ThemeView.Views
{
    public partial class SetTransitionDialog_View : LleapBaseWindow
    {
        public SetTransitionDialog_View(LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            InitializeComponent();
        }

        public static void CreateDialog(Window owner, string aTransitionTime, TrendCurveEnum aTransitionType, Action<SetStateTransitionDialog_ViewModel> okCallback)
        {
            SetTransitionDialog_View view = new SetTransitionDialog_View(Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService.Instance(null));
            var vm = new SetStateTransitionDialog_ViewModel(view, aTransitionTime, aTransitionType, okCallback);
            view.Owner = owner;
            view.DataContext = vm;
            // Show returns at once rather than waiting for the dialog, so the caller gets no
            // result here; okCallback is handed to the view model instead.
            view.Show();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Placement waits until rendering because ActualWidth and ActualHeight are known only
            // after layout.
            MoveMiddleOfWindowToMousePosition();
        }

        private void MoveMiddleOfWindowToMousePosition()
        {
            // The Windows Forms cursor position is in device pixels, so it is converted to WPF
            // units first; at 150% scaling a cursor at 300 device pixels maps to 200 units.
            System.Windows.Media.Matrix toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            var mouse = toDevice.Transform(GetMousePosition());
            Left = mouse.X - this.ActualWidth / 2;
            Top = mouse.Y - this.ActualHeight / 2;
        }

        public System.Windows.Point GetMousePosition()
        {
            var point = System.Windows.Forms.Control.MousePosition;
            return new System.Windows.Point(point.X, point.Y);
        }
    }
}
