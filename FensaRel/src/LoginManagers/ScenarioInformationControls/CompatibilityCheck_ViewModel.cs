/*
 * A change-notifying view model holding the text and severity shown by the compatibility check
 * view. Each property stores its value in a field and raises PropertyChanged under its own name
 * through NotifyPropertyChanged. ScenarioInfo and CompatibilityWarning skip the event when the new
 * value equals the old one, while Header, Intro and IsSevere raise it on every assignment.
 */
using System.ComponentModel;





using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;



using Zalrevel.ScenarioFileLib;

namespace FensaRel.LoginManagers.ScenarioInformationControls

{
    public class CompatibilityCheck_ViewModel : INotifyPropertyChanged

    {
        /// <summary>
        /// Starts as a fresh ScenarioInfo rather than null; only the ScenarioInfo property below
        /// reads it.
        /// </summary>
        protected ScenarioInfo _ScenarioInfo = new ScenarioInfo();
        public ScenarioInfo ScenarioInfo
        {
            get
            {
                return this._ScenarioInfo;
            }
            set
            {
                // == compares by whatever equality ScenarioInfo defines, which is reference
                // equality by default; CompatibilityWarning compares strings by value.
                if (_ScenarioInfo == value) return;
                _ScenarioInfo = value;
                NotifyPropertyChanged("ScenarioInfo");
                
            }
        }
        protected string compatibilityWarning = string.Empty;
        public string CompatibilityWarning
        {
            get
            {
                return this.compatibilityWarning;
            }
            set
            {
                if (compatibilityWarning == value) return;
                compatibilityWarning = value;
                NotifyPropertyChanged("CompatibilityWarning");
            }
        }
        private string header = string.Empty;
        public string Header
        {
            get
            {
                return this.header;
            }
            set
            {
                this.header = value;
                NotifyPropertyChanged("Header");
            }
        }

        private string intro = string.Empty;
        public string Intro
        {
            get
            {
                return this.intro;
            }
            set
            {
                this.intro = value;
                NotifyPropertyChanged("Intro");
            }
        }
        protected bool isSevere = false;
        public bool IsSevere
        {
            get
            {
                return this.isSevere;
            }
            set
            {
                this.isSevere = value;
                NotifyPropertyChanged("IsSevere");
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and nothing is raised; listeners are called
        /// synchronously on the thread that set the property.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }
}
