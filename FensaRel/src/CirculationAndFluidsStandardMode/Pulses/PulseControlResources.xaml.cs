/*
 * Code-behind that loads the XAML resource dictionary for the pulse controls.
 */
using System.Windows;

namespace FensaRel.CirculationAndFluidsStandardMode.Pulses
{
    public partial class PulseControlResources : ResourceDictionary
    {
        public PulseControlResources()
        {
            InitializeComponent();
        }
    }
}
