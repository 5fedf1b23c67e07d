/*
 * Code-behind for a circulation and fluids panel that owns its view model and forwards the hosting
 * pane's calls to it. Visibility states map to view-model booleans, replayed choices pick items
 * from view-model lists, and capability updates pass straight through. The two port sliders send
 * their values through the view model. A value is sent as soon as it changes, or only once the
 * drag completes while the thumb is being dragged. No value is sent while the view model's
 * settingFromServer flag is set.
 */
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel
{
    public partial class Circulation_Fluids : LleapBaseUserControl
    {
        /// <summary>The forms of the pulse, bleeding and secretion change events the panes subscribe to.</summary>
        public delegate void PulseChangeHandler(object sender, PulseEventArgs args);
        public delegate void BleedingChangeHandler(object sender, BleedingEventArgs args);
        public delegate void SecretionsChangeHandler(object sender, SecretionsEventArgs args);

        /// <summary>
        /// Subscribed to by the hosting pane; this control sends its changes through the simulator services of its
        /// view model, so it raises none of them itself.
        /// </summary>
        public event PulseChangeHandler PulsesChanged;
        public event BleedingChangeHandler BleedingChanged;
        public event SecretionsChangeHandler SecretionsChanged;

        #region Fields

        private readonly Circulation_FluidsViewModel viewModel;

        #endregion Fields

        #region Constructors

        public Circulation_Fluids()
        {
            InitializeComponent();
            DataContext = new Circulation_FluidsViewModel();
            // viewModel and DataContext refer to the same instance, so the bindings and the calls
            // below share state; SetupParameters and the other forwarding calls rely on it being
            // set here.
            viewModel = DataContext as Circulation_FluidsViewModel;
            IsTabStop = true;
        }

        #endregion Constructors

        #region Methods

        public void SetupParameters()
        {
            viewModel.SetupParameters();
        }

        /// <summary>The sections the hosting pane shows or collapses by the manikin's capabilities.</summary>
        public ControlVisibleState BleedingControlsVisibleState
        {
            // Only Visible or Collapsed comes back, and the setter treats any state except
            // Collapsed as shown.
            get { return viewModel.BleedingBorderVisibility ? ControlVisibleState.Visible : ControlVisibleState.Collapsed; }
            set { viewModel.BleedingBorderVisibility = value != ControlVisibleState.Collapsed; }
        }

        public ControlVisibleState SecretionControlsVisibleState
        {
            get { return viewModel.SecretionsVisibility ? ControlVisibleState.Visible : ControlVisibleState.Collapsed; }
            set { viewModel.SecretionsVisibility = value != ControlVisibleState.Collapsed; }
        }

        public ControlVisibleState FontanellesControlsVisibleState
        {
            get { return viewModel.FontanelleVisibility ? ControlVisibleState.Visible : ControlVisibleState.Collapsed; }
            set { viewModel.FontanelleVisibility = value != ControlVisibleState.Collapsed; }
        }

        /// <summary>The hosting pane's replay of user choices: the choice at the index of each list, as if picked.</summary>
        public void SimulateUserChangedConvulsions(int index)
        {
            // index must be a valid position in ConvulsionTypes, or the indexer fails; the same
            // holds for the torso motion and muscle tone lists below.
            viewModel.SelectedConvulsionType = viewModel.ConvulsionTypes[index].Type;
        }

        public void SimulateUserChangedTorsoMotion(int index)
        {
            viewModel.SelectedTorsoMotion = viewModel.TorsoMotionItems[index].Value;
        }

        public void SimulateUserChangedMuscleTone(int index)
        {
            viewModel.SelectedMuscleTone = viewModel.MuscleToneItems[index].Type;
        }

        public void SimulateUserChangedFontanelle(bool full)
        {
            viewModel.FontanelleBulge = full;
        }

        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            viewModel?.UpdateGUIFromCapabilities(manikin);
        }

        private void upperPort_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Set when the drag starts so that upperPort_ValueChanged holds back sends while the
            // thumb moves.
            viewModel.UpperPortDragging = true;
        }

        private void upperPort_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Clearing the flag and then sending posts the final value once, after the
            // intermediate values were held back.
            viewModel.UpperPortDragging = false;
            (DataContext as Circulation_FluidsViewModel)?.SendUpperPortValue();
        }

        private void upperPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The binding writes UpperPortValue after this event, so the new value is taken first.
            viewModel.UpperPortValue = System.Convert.ToInt32(e.NewValue);
            // Convert.ToInt32 has rounded the double to the nearest integer, with ties going to
            // even (2.5 gives 2). A send happens only for changes outside a drag:
            // settingFromServer blocks it, and during a drag DragCompleted sends instead.
            if (!viewModel.settingFromServer && !viewModel.UpperPortDragging)
                viewModel.SendUpperPortValue();
        }

        private void lowerPort_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            viewModel.LowerPortDragging = true;
        }
        private void lowerPort_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            viewModel.LowerPortDragging = false;
            viewModel.SendLowerPortValue();
        }
        private void LowerPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same handling as the upper port: the value is stored first, then sent at once unless
            // settingFromServer is set or a drag is under way, in which case
            // lowerPort_DragCompleted sends it.
            viewModel.LowerPortValue = System.Convert.ToInt32(e.NewValue);
            if (!viewModel.settingFromServer && !viewModel.LowerPortDragging)
                viewModel.SendLowerPortValue();
        }
        #endregion Methods
    }
}
