/*
 * Hosts a wizard view model as the window's DataContext and closes the window when the view model
 * raises RequestCloseEvent. The static Show builds and shows a non-modal window in one call.
 */
using System.Windows;
using ElteNoPublic.Base.Windows;

namespace FensaRel.ConfigWizard
{
    public partial class ConfigWizardWindow : LleapBaseWindow
    {
        public ConfigWizardWindow(ConfigWizardViewModel viewmodel)
        {
            DataContext = viewmodel;
            viewmodel.RequestCloseEvent += Viewmodel_RequestCloseEvent;

            InitializeComponent();
        }

        private void Viewmodel_RequestCloseEvent()
        {
            this.Close();
        }

        public static void Show(ConfigWizardViewModel viewmodel)
        {
            ConfigWizardWindow window = new ConfigWizardWindow(viewmodel);
            window.Show();
        }
    }
}
