using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel
{
    public partial class Circulation_Fluids : LleapBaseUserControl
    {
        #region Fields

        private readonly Circulation_FluidsViewModel viewModel;

        #endregion Fields

        #region Constructors

        public Circulation_Fluids()
        {
            InitializeComponent();
            DataContext = new Circulation_FluidsViewModel();
            // This field holds the view model created just above; if DataContext is later
            // replaced, the field still points at the first instance.
            viewModel = DataContext as Circulation_FluidsViewModel;
            IsTabStop = true;
        }

        #endregion Constructors

        #region Methods

        public void SetupParameters()
        {
            viewModel.SetupParameters();
        }

        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            viewModel?.UpdateGUIFromCapabilities(manikin);
        }

        private void upperPort_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // While the thumb is dragged, ValueChanged does not send, so only one rate goes out
            // when the drag ends.
            viewModel.UpperPortDragging = true;
        }

        private void upperPort_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The flag is cleared before sending so the final value is not held back by the drag
            // check.
            viewModel.UpperPortDragging = false;
            (DataContext as Circulation_FluidsViewModel)?.SendUpperPortValue();
        }

        private void upperPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Values pushed from the server and intermediate drag steps are not sent back; clicks
            // and keyboard changes send at once.
            if (!viewModel.settingFromServer && !viewModel.UpperPortDragging)
                viewModel.SendUpperPortValue();
        }

        private void lowerPort_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            viewModel.LowerPortDragging = true;
        }
        private void lowerPort_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Same order as the upper port: clear the drag flag, then send the final rate once.
            viewModel.LowerPortDragging = false;
            viewModel.SendLowerPortValue();
        }
        private void LowerPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!viewModel.settingFromServer && !viewModel.LowerPortDragging)
                viewModel.SendLowerPortValue();
        }
        #endregion Methods
    }
}
