/*
 * Hosts the circulation and fluids status view and hands all of its work to a view model, which it
 * creates, sets as the binding context and gives the two child controls. Its public methods only
 * forward to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel
{
    public partial class CirculationAndFluidsStatus : LleapBaseUserControl
    {
        private readonly CirculationAndFluidsStatusViewModel _viewModel;

        public CirculationAndFluidsStatus()
        {
            InitializeComponent();

            _viewModel = new CirculationAndFluidsStatusViewModel();
            DataContext = _viewModel;

            // The view model pushes pulse, heart-rate, pause and secretion values into these two
            // controls only after this call, so it must follow InitializeComponent.
            _viewModel.SetControls(circulation, fluids);

            IsTabStop = true;
        }

        public void SetupParameters()
        {
            _viewModel.SetupParameters();
        }

        public void SetPaused(bool paused)
        {
            _viewModel.SetPaused(paused);
        }

        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            _viewModel.UpdateGUIFromCapabilities(manikin);
        }
    }
}
