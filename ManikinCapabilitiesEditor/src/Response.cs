/*
 * Holds one response's capability settings for data binding; when DependsOn is non-empty,
 * DefaultValue and SupportedValues come from per-dependency maps keyed by DependentValue instead
 * of the stored fields. Setting DependentValue raises change notifications for both derived
 * properties so bound views refresh, and TriggeredEvent notifies on its own change, while the
 * other properties raise none.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ManikinCapabilitiesEditor
{
    class Response : INotifyPropertyChanged
    {

        private string defaultValue;
        private string supportedValue;

        public string Id { get; set; }

        public string Manikin { get; set; }

        public bool CanBeSetRelative { get; set; }

        public bool ReadOnly { get; set; }

        public bool Supported { get; set; }

        public bool Optional { get; set; }

        public string DataType { get; set; }

        public string SignificantChange { get; set; }

        public string Decimals { get; set; }

        public string DefaultValue
        {
            // With a dependency, the stored default is ignored and DependentValue must be a key of
            // DependencyDefaultValueMap.
            get => HasDependency ? DependencyDefaultValueMap[DependentValue] : defaultValue;
            set => defaultValue = value;
        }

        public string SupportedValues
        {
            // Same lookup as DefaultValue, but through DependencyChoiceMap, so both maps need the
            // same keys.
            get => HasDependency ? DependencyChoiceMap[DependentValue] : supportedValue;
            set => supportedValue = value;
        }

        private string triggeredEvent;
        public string TriggeredEvent
        {
            get => triggeredEvent;
            set
            {
                triggeredEvent = value;
                OnPropertyChanged("TriggeredEvent");
            }
        }
        public string DependsOn { get; set; }
        public Dictionary<string, string> DependencyDefaultValueMap;

        public Dictionary<string, string> DependencyChoiceMap;

        private string dependentValue;

        public string DependentValue
        {
            get => dependentValue;
            set
            {
                dependentValue = value;
                // Neither backing field changes here, but both getters read DependentValue, so
                // their bindings must re-read.
                OnPropertyChanged("DefaultValue");
                OnPropertyChanged("SupportedValues");
            }
        }

        public List<string> DependencyChoices { get; set; }

        /// <summary>
        /// A null or empty DependsOn, the constructor's default, means no dependency.
        /// </summary>
        public bool HasDependency => !string.IsNullOrEmpty(DependsOn);

        public Response()
        {
            DependsOn = null;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
