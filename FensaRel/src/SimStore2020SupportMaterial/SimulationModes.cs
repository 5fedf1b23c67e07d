/*
 * Describes one simulation mode for binding with a name, an image, a link and a flag for whether
 * that link is available; the name, image and flag setters notify bound views by property name.
 */
using System.ComponentModel;

namespace FensaRel.SimStore2020SupportMaterial
{
    public class SimulationModes : INotifyPropertyChanged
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
            // No notification is raised here, so a changed Link reaches bindings only when they
            // next read it.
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
