/*
 * Hosts the connection status view, binds it at run time to the connection status view model held
 * by Manikin_PC_StatusManager.Instance, and re-raises that view model's NeedAttention events with
 * this control as the sender.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FensaRel.Manikin_PC_Status
{
    /// <summary>
    /// Interaction logic for ConnectionsStatus.xaml
    /// </summary>
    public partial class ConnectionsStatus : UserControl, INeedAttentionInterface
    {
        public event NeedAttentionHandler NeedAttention;

        public ConnectionsStatus()
        {
            InitializeComponent();


            #region Data Binding
            // Skipped in the designer, so design-time rendering does not bind to the live manager.
            if (!DesignerProperties.GetIsInDesignMode(this))
                DataContext = Manikin_PC_StatusManager.Instance.connectionStatus_ViewModel;
            #endregion

            Manikin_PC_StatusManager.Instance.connectionStatus_ViewModel.NeedAttention += needAttention;

        }

        protected void needAttention(object sender, NeedAttentionArgs e)
        {
            if (NeedAttention != null)
                NeedAttention(this, e);
        }
    }
}
