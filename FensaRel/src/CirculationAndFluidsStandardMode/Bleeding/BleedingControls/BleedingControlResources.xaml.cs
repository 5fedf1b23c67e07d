/*
 * Code-behind for a XAML resource dictionary; its empty constructor adds no code of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    /// <summary>
    /// Interaction logic for BleedingControlResources.xaml
    /// </summary>
    public partial class BleedingControlResources : ResourceDictionary
    {
        public BleedingControlResources()
        {
        }
    }
}
