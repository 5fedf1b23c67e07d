/*
 * Hosts the blood tank configuration markup. It sets a fresh BloodTankConfigurationViewModel as
 * DataContext after InitializeComponent, so each instance reads the bleeding service when it is
 * built.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    /// <summary>
    /// Interaction logic for BloodTankConfigurationView.xaml
    /// </summary>
    public partial class BloodTankConfigurationView : LleapBaseSpecialIotUserControl
    {
        public BloodTankConfigurationView() : base()
        {
            InitializeComponent();
            DataContext = new BloodTankConfigurationViewModel();
        }
    }
}
