/*
 * Bindable pair of a scenario progression attachment's name and link, both starting empty; setting
 * either raises PropertyChanged with that property's name.
 */
using ElteNoPublic.Resources;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.SimStore2020SupportMaterial
{
    public class ScenarioProgressionAttachement : INotifyPropertyChanged
    {
        public string ScenarioProgressionAttachmentName
        {
            get { return _ScenarioProgressionAttachmentName; }
            // The string passed on must match the property name exactly, case included, or
            // bindings to it will not update.
            set { _ScenarioProgressionAttachmentName = value;  NotifyPropertyChanged("ScenarioProgressionAttachmentName"); }
        }
        private string _ScenarioProgressionAttachmentName = string.Empty;

        public string ScenarioProgressionAttachmentLink
        {
            get { return _ScenarioProgressionAttachmentLink; }
            set { _ScenarioProgressionAttachmentLink = value; NotifyPropertyChanged("ScenarioProgressionAttachmentLink"); }
        }
        private string _ScenarioProgressionAttachmentLink = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a listener is attached, so values can be set before the
        /// object is bound.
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
