/*
 * Code-behind for the enum event view; when loaded, it passes itself and the numbers 400 and 600
 * to the shared ValueEvent_View_Helper, and it holds no other logic.
 */
using ObsaVex;
using Lleap.Ui.Base;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Bases.UserControls;
using Lleap.Ui.Base.Tools;
using NetRpcLib;
using SapsCommonResources;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.EventViews
{
    /// <summary>
    /// Interaction logic for ValueEvent_Enum_View.xaml
    /// </summary>
    public partial class ValueEvent_Enum_View : LleapBaseUserControl
    {
        public ValueEvent_Enum_View()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ValueEvent_View_Helper.UserControl_Loaded(this, 400, 600);
        }
    }
}
