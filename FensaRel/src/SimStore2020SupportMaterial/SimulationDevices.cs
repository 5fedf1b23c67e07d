/*
 * Describes one simulation device for binding: a name, an image, a link and whether the link is
 * available. Name, Image and IsLinkAvailable raise PropertyChanged with their own names when set,
 * so bound views refresh.
 */
using System.ComponentModel;

namespace FensaRel.SimStore2020SupportMaterial
{
    public class SimulationDevices : INotifyPropertyChanged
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

        public string Link
        {
            get { return _link; }
            // Link is stored without a change notification, so bindings see a new value only when
            // they next read the property.
            set { _link = value; }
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
