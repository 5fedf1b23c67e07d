/*
 * Code-behind for the CTG options view that only loads its XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ElteNoPublic.Base.UserControls;
using FensaRel.Ctg;

namespace FensaRel
{
    /// <summary>
    /// Interaction logic for CtgOptionsView.xaml
    /// </summary>
    public partial class CtgOptionsView : LleapBaseSpecialIotUserControl
    {
        public CtgOptionsView()
        {
            InitializeComponent();
        }
    }
}
