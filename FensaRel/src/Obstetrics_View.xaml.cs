using System.Windows;
using System.Windows.Controls;

namespace FensaRel
{
    /// <summary>
    /// Interaction logic for Obstetrics_View.xaml
    /// </summary>
    public partial class Obstetrics_View : Lleap.Ui.Base.Bases.UserControls.LleapBaseSpecialIotUserControl
    {
        public Obstetrics_View()
        {
            InitializeComponent();
        }

        #region Handling for User interaction 

        /// <summary>
        /// Handles the Overheated More Info button click
        /// </summary>
        private void MoreInfoButtonOverheated_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The overheated warning is looked up by a structured key rather than a plain name;
            // the key string must match what WarningManager registered.
            WarningManager.Instance.ShowStateAlertInfo("{priority:1,function:2,errorCode:51}");
        }

        /// <summary>
        /// Handles the Module Missing More Info button click
        /// </summary>
        private void MoreInfoButtonModuleMissing_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WarningManager.Instance.ShowStateAlertInfo("DELIVERY_SYSTEM_MISSING");
        }

        /// <summary>
        /// Handles the Puck Missing More Info button click
        /// </summary>
        private void MoreInfoButtonPuckMissing_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WarningManager.Instance.ShowStateAlertInfo("DELIVERY_PUCK_MISSING");
        }

        /// <summary>
        /// Handles the Puck Wrong More Info button click
        /// </summary>
        private void MoreInfoButtonPuckWrong_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cephalic and breech wrong-puck alerts share one button; cephalic takes precedence,
            // and breech is shown otherwise even if it is not active.
            if (WarningManager.Instance.IsStateAlertActive("DELIVERY_PUCK_CEPHALIC_WRONG"))
            {
                WarningManager.Instance.ShowStateAlertInfo("DELIVERY_PUCK_CEPHALIC_WRONG");
                return;
            }
            WarningManager.Instance.ShowStateAlertInfo("DELIVERY_PUCK_BREECH_WRONG");
        }


        #endregion
    }
}
