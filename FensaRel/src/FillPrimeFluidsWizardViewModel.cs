/*
 * Runs a four-page wizard whose position is SelectedIndex (0 to 3), raising change notifications
 * so bound views refresh the step text and button visibility. The constructor starts on page 0,
 * gets the secretion service and initializes it. Moving to page 2 saves the current sweat amount
 * and sets sweat to 100. Moving to page 3 writes the saved amount back. AbortOperation writes the
 * saved amount back only while the 100 setting is still flagged as applied.
 */
using System;
using System.ComponentModel;
using Lleap.Ui.Base.Tools;
using Properties = FensaRel.Properties;
using SimulatorService;

namespace FensaRel
{
    class FillPrimeFluidsWizardViewModel : INotifyPropertyChanged
    {
        private readonly SecretionService secretionService;

        /// <summary>
        /// Shows the step one-based: index 0 displays as 1, and index 3 as 4.
        /// </summary>
        public string StepsText { get { return string.Format( Properties.Resources.PrimeFluids_StepsValue, SelectedIndex + 1); } }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }
        public string PrimeFluidsPage1_Title { get { return Properties.Resources.PrimeFluids_Page1_Title; } }
        public string PrimeFluidsPage1_Header { get { return Properties.Resources.PrimeFluids_Page1_Header; } }
        public string PrimeFluidsPage1_Body_Step1 { get { return Properties.Resources.PrimeFluids_Page1_Body_Step1; } }
        public string PrimeFluidsPage1_Body_Step2 { get { return Properties.Resources.PrimeFluids_Page1_Body_Step2; } }
        public string PrimeFluidsPage1_Body_Step3 { get { return Properties.Resources.PrimeFluids_Page1_Body_Step3; } }
        public string PrimeFluidsPage1_Body_Step4 { get { return Properties.Resources.PrimeFluids_Page1_Body_Step4; } }
        public string PrimeFluidsPage1_Body_Step5 { get { return Properties.Resources.PrimeFluids_Page1_Body_Step5; } }

        public string PrimeFluidsPage2_Title { get { return Properties.Resources.PrimeFluids_Page2_Title; } }
        public string PrimeFluidsPage2_Header { get { return Properties.Resources.PrimeFluids_Page2_Header; } }
        public string PrimeFluidsPage2_Body { get { return Properties.Resources.PrimeFluids_Page2_Body; } }

        public string PrimeFluidsPage3_Title { get { return Properties.Resources.PrimeFluids_Page3_Title; } }

        public string PrimeFluidsPage4_Title { get { return Properties.Resources.PrimeFluids_Page4_Title; } }
        public string PrimeFluidsPage4_Header { get { return Properties.Resources.PrimeFluids_Page4_Header; } }

        public bool FinishButtonVisiblity
        {
            // Page 3 is the last page. Finish shows only there, and NextCancelButtonVisibility is
            // its inverse, so one set of buttons is always visible.
            get { return SelectedIndex == 3; }
        }

        public bool NextCancelButtonVisibility
        {
            get { return !(SelectedIndex == 3); }
        }

        public FillPrimeFluidsWizardViewModel()
        {
            this.SelectedIndex = 0;
            this.secretionService = SimulatorServiceFactory.Instance.GetService<SecretionService>();
            SetupParameters();
        }

        public void SetupParameters()
        {
            this.secretionService.Initialize();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public System.Windows.Input.ICommand NextCommand
        {
            get
            {
                // A new RelayCommand wrapping Next is built on every read of this property.
                return new RelayCommand(o => Next(), null);
            }
        }
        public void Next()
        {
            // The increment goes through the setter, so SelectedIndex is notified first. The
            // branches then act on the new value; for example, moving from 1 to 2 saves the sweat
            // amount and sets it to 100.
            this.SelectedIndex += 1;
            if (selectedIndex == 2)
            {
                try
                {
                    // The value is saved before it is overwritten, so leaving page 2 or aborting
                    // can write it back.
                    this.previousSweatAmount = secretionService.SweatAmount;
                    this.secretionService.SetSecretionValues(sweatAmount: 100 );
                    // The flag is set only if SetSecretionValues returned without throwing, so
                    // AbortOperation restores only a setting that was actually applied.
                    isValveOnFull = true;
                }
                catch (Exception)
                {
                }
            }
            else if (selectedIndex == 3)
            {
                try
                {
                    this.secretionService.SetSecretionValues(sweatAmount: this.previousSweatAmount);
                    isValveOnFull = false;
                }
                catch (Exception)
                {
                }
            }
            // These getters are derived from SelectedIndex and have no setters of their own, so
            // their notifications have to be raised here after the index changes.
            this.OnPropertyChanged("FinishButtonVisiblity");
            this.OnPropertyChanged("NextCancelButtonVisibility");
            this.OnPropertyChanged("StepsText");
        }

        /// <summary>
        /// Moves from the first page to the second page only. Any other page is left as it is, and
        /// unlike Next this changes no sweat setting.
        /// </summary>
        public void SetIndex()
        {
            if (SelectedIndex == 0)
            {
                SelectedIndex = 1;
            }
        }

        int selectedIndex;
        bool isValveOnFull;
        int previousSweatAmount;

        public void AbortOperation()
        {
            // Once page 3 has restored the amount, the flag is false and nothing is sent again.
            if (isValveOnFull)
            {
                try
                {
                    this.secretionService.SetSecretionValues(sweatAmount: this.previousSweatAmount);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
