using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Lleap.Ui.Base.Bases.UserControls;
using SapsCommonResources;

namespace FensaRel
{
    /// <summary>
    /// Interaction logic for MonitorButtonsControl.xaml
    /// </summary>
    public partial class MonitorButtonsControl : LleapBaseUserControl
    {
        /// <summary>
        /// Created once in the constructor and used as the DataContext, so every handler and
        /// binding shares this one instance.
        /// </summary>
        private readonly MonitorButtonsViewModel viewModel;

        public MonitorButtonsControl()
        {
            // InitializeComponent must run first: the named buttons used below are null until the
            // XAML has been loaded.
            this.InitializeComponent();

            // Create View Model
            this.viewModel = new MonitorButtonsViewModel();

            // Set Data Binding
            this.DataContext = this.viewModel;

            // If default is simplified chinese
            if (Translator.Locale == "zh")
            {
                // we need to change the text of the buttons to get rid of chinese font ligatures
                SetCheckBoxText(this.ECGbutton, "ECG");
                // The subscript characters are written directly so that the Chinese font does not
                // form ligatures from the label.
                SetCheckBoxText(this.SPO2button, "SpO₂");
                SetCheckBoxText(this.ABPbutton, "ABP");
                SetCheckBoxText(this.PAPbutton, "PAP");
                SetCheckBoxText(this.CO2button, "CO₂");
                SetCheckBoxText(this.CVPbutton, "CVP");
                SetCheckBoxText(this.CTGbutton, "CTG");
                SetCheckBoxText(this.TperiButton, "Tperi");
                SetCheckBoxText(this.TbloodButton, "Tblood");
            }
        }

        private static void SetCheckBoxText(CheckBox checkBox, string text)
        {
            // Only content that is a TextBlock is changed; any other content leaves the button
            // untouched.
            TextBlock textBlock = checkBox.Content as TextBlock;

            if (textBlock != null)
            {
                textBlock.Text = text;
            }
        }

        /// <summary>
        /// Sets the translations for the monitor buttons
        /// </summary>
        /// <param name="closePopupsText"></param>
        /// <param name="efmToggleText"></param>
        /// <param name="nibpText"></param>
        /// <param name="volumeText"></param>
        /// <param name="closePopupsTooltip"></param>
        /// <param name="efmToggleTooltip"></param>
        public void SetTranslations(string closePopupsText, string efmToggleText, string nibpText, string volumeText, string powerTooltip, string closePopupsTooltip, string efmToggleTooltip, string metronomeTooltip, string cprFeedbackTooltip, ResourceManager propertiesResources)
        {
            // All arguments are passed through unchanged, and the view model owns the translated
            // texts.
            this.viewModel.SetTranslations(closePopupsText, efmToggleText, nibpText, volumeText, powerTooltip, closePopupsTooltip, efmToggleTooltip, metronomeTooltip, cprFeedbackTooltip, propertiesResources);
        }

        /// <summary>
        /// Sets the alter title delegate for the PM
        /// </summary>
        /// <param name="alterTitleDelegate"></param>
        public void SetAlterTitleDelegate(Action<string> alterTitleDelegate)
        {
            // The delegate is stored as given, including null, and the view model uses it to alter
            // the title.
            this.viewModel.AlterTitleDelegate = alterTitleDelegate;
        }

        /// <summary>
        /// Initialize the monitor buttons control with current manikin parameters
        /// </summary>
        public void SetupParameters()
        {
            this.viewModel.SetupParameters();
        }

        /// <summary>
        /// Updates the GUI based on the manikin type and capabilities
        /// </summary>
        /// <param name="manikinType"></param>
        /// <param name="isConnectedToLinkBox"></param>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikinType, bool isConnectedToLinkBox)
        {
            // Update the GUI based on the manikin type and capabilities
            this.viewModel.UpdateGUIFromCapabilities(manikinType, isConnectedToLinkBox);
        }

        private void SensorToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled stops the CheckBox from receiving the mouse-down,
            // so WPF never flips IsChecked or raises Click for a left click. The view model alone
            // decides the sensor state.
            e.Handled = true;

            if (sender is ToggleButton toggleButton)
            {
                // Tag is null when it is unset or not a string, and that null is passed on to the
                // view model unchanged.
                string tag = toggleButton.Tag as string;

                // The base click handler is given fresh RoutedEventArgs because the mouse event
                // has already been marked handled and is not a click event.
                base.LocalClickEventHandler(sender, new RoutedEventArgs());

                // Handle the click through the ViewModel
                // This handles both toggle state changes and manikin communication
                viewModel.HandleSensorClick(tag);
            }
        }

        private void SensorButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void NBPButton_Click(object sender, RoutedEventArgs e)
        {
            // As in the other handlers, the base click handler runs before the view model acts on
            // the click.
            base.LocalClickEventHandler(sender, e);
            // Handle the click through the ViewModel
            // This handles both toggle state changes and manikin communication
            viewModel.HandleNbpClick();
        }

        private void SilenceAlarmsButton_Click(object sender, RoutedEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);
            viewModel.HandleToggleAlarmSilence();
        }

        private void PauseAlarmsButton_Click(object sender, RoutedEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);
            viewModel.HandleToggleAlarmPause();
        }

        private void PowerButton_Click(object sender, RoutedEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);
            viewModel.HandleTogglePower();
        }

        private void ClosePMPopupsButton_Click(object sender, RoutedEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);
            viewModel.HandleClosePmPopups();
        }

        private void EFMToggleButton_Click(object sender, RoutedEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);
            viewModel.HandleToggleEfm();
        }

        private void PMCPRFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);
            viewModel.HandleToggleCprFeedback();
        }

        private void MetronomeButton_Click(object sender, RoutedEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);
            viewModel.HandleToggleMetronome();
        }
    }
}
