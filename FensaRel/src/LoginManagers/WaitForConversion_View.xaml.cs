/*
 * Code-behind for a user control that only initializes its XAML-defined components and sets no
 * data context of its own.
 */
using System.Windows.Controls;

namespace FensaRel.LoginManagers
{
    /// <summary>
    /// Interaction logic for WaitForConversion_View.xaml
    /// </summary>
    public partial class WaitForConversion_View : Lleap.Ui.Base.Bases.UserControls.LleapBaseSpecialIotUserControl
    {
        public WaitForConversion_View()
        {
            InitializeComponent();
        }
    }
}
