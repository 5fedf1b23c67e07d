/*
 * Code-behind for a status user control. Outside the designer it takes the shared
 * manikinStatus_ViewModel of Manikin_PC_StatusManager as its DataContext, and it re-raises that
 * view model's NeedAttention events with itself as the sender. A button handler opens the
 * blood-tank configuration dialog and, once the dialog closes, tells the manager the tank was
 * updated.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FensaRel.CirculationAndFluidsStandardMode.Bleeding;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace FensaRel.Manikin_PC_Status
{
    /// <summary>
    /// Interaction logic for ManikinStatus.xaml
    /// </summary>
    public partial class ManikinStatus : Lleap.Ui.Base.Bases.UserControls.LleapBaseUserControl, INeedAttentionInterface
    {
        public event NeedAttentionHandler NeedAttention;

        public ManikinStatus()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.DataContext = Manikin_PC_StatusManager.Instance.manikinStatus_ViewModel;
            }

            // The subscription runs in design mode too, unlike the DataContext assignment, and the
            // shared view model keeps this control reachable through the handler.
            Manikin_PC_StatusManager.Instance.manikinStatus_ViewModel.NeedAttention += needAttention;
        }

        protected void needAttention(object sender, NeedAttentionArgs e)
        {
            NeedAttention?.Invoke(this, e);
        }

        /// <summary>
        /// Opens the blood-tank window as the low-blood warning's "Update volume" does, then shows the tank's new level.
        /// </summary>
        private void BloodTankCommandButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            // ShowDialog blocks until the window closes, so BloodTankUpdated runs only after the
            // dialog is dismissed.
            new BloodTankConfigurationWindow(LleapEventHubHandlerService.Instance()).ShowDialog();
            Manikin_PC_StatusManager.Instance.BloodTankUpdated();
        }
    }
}
