/*
 * Code-behind for a XAML user control. Its constructor only loads the markup through
 * InitializeComponent, so all content and bindings live in the XAML.
 */
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.LoginManagers
{
    /// <summary>
    /// Interaction logic for PhysiologicalPatientCaseInfoView.xaml
    /// </summary>
    public partial class PhysiologicalPatientCaseInfoView : LleapBaseSpecialIotUserControl
    {
        public PhysiologicalPatientCaseInfoView()
        {
            this.InitializeComponent();
        }
    }
}
