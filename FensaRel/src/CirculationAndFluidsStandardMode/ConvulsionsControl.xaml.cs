using System.Windows.Controls;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.CirculationAndFluidsStandardMode
{
    /// <summary>
    /// Control for configuring convulsions/seizure settings in a scenario.
    /// </summary>
    public partial class ConvulsionsControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConvulsionsControl()
        {
            InitializeComponent();
            // The view model is built with a null argument; the parent must call SetupParameters
            // and UpdateGUIFromCapabilities before the control shows real settings.
            DataContext = new ConvulsionsControlViewModel(null);

            // Make the control tabbable
            IsTabStop = true;
        }

        /// <summary>
        /// Sets up the parameters of the view model when the parent UserControl is loaded.
        /// </summary>
        public void SetupParameters()
        {
            (DataContext as ConvulsionsControlViewModel)?.SetupParameters();
        }

        /// <summary>
        /// Updates the GUI based on the current manikin's capabilities 
        /// </summary>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            (DataContext as ConvulsionsControlViewModel)?.UpdateGUIFromCapabilities(manikin);
        }
    }
}
