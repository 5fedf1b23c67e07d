/*
 * Code-behind for the ADM setup view; it only builds the layout defined in XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Tools;

namespace FensaRel
{
    /// <summary>
    /// Interaction logic for CtgSetupADM_View.xaml
    /// </summary>
    public partial class CtgSetupADM_View : UserControl
    {
        public CtgSetupADM_View()
        {
            InitializeComponent();
        }
    }
}
