/*
 * Describes one piece of additional simulation equipment for binding: a name, an image, a link and
 * whether that link is available. Each setter stores the value and raises PropertyChanged with the
 * property's own name, which WPF bindings use to refresh.
 */
using Zalrevel.ScenarioFile;
using System.ComponentModel;

namespace FensaRel.SimStore2020SupportMaterial
{
    public class AdditionalSimulationEquipment : INotifyPropertyChanged
    {
        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("Name"); }
        }
        private string _name = string.Empty;

        public string Image
        {
            get { return _image; }
            set { _image = value; NotifyPropertyChanged("Image"); }
        }
        private string _image = string.Empty;

        public string AddSimLink
        {
            get { return _link; }
            // AddSimLink is backed by _link, but the notification carries the property name, since
            // bindings listen by property name.
            set { _link = value; NotifyPropertyChanged("AddSimLink"); }
        }
        private string _link = string.Empty;

        private bool _isLinkAvailable;
        public bool IsLinkAvailable
        {
            get { return _isLinkAvailable; }
            set { _isLinkAvailable = value; NotifyPropertyChanged("IsLinkAvailable"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
