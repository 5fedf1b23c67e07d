/*
 * Bindable pair of a guided attachment's display name and image path, both starting as empty
 * strings; each setter raises PropertyChanged with the matching property name so bound views
 * refresh.
 */
using ElteNoPublic.Resources;
using System.ComponentModel;

namespace FensaRel.SimStore2020SupportMaterial
{
    public class GuidedAttachement : INotifyPropertyChanged
    {
        public string GuidedAttachmentName
        {
            get { return _guidedAttachmentName; }
            set { _guidedAttachmentName = value; NotifyPropertyChanged("GuidedAttachmentName"); }
        }
        private string _guidedAttachmentName = string.Empty;

        public string GuidedAttachmentImagePath
        {
            get { return _guidedAttachmentImagePath; }
            set { _guidedAttachmentImagePath = value; NotifyPropertyChanged("GuidedAttachmentImagePath"); }
        }
        private string _guidedAttachmentImagePath = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no one has subscribed, so the setters work before any binding exists.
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
