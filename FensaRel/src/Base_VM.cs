/*
 * Base view model that gives derived view models change-notifying session resources and events
 * view time properties, plus an overridable parameter-setup hook.
 */
using ObsaVex;
using Lleap.Ui.Base.Bases;
using SapsCommonResources;
using System.Linq.Expressions;

namespace FensaRel
{
    public class Base_VM : PropertyChangedBase
    {

        private int _eventsViewTime;
        
        public virtual void SetupParameters() { }


        public SessionResources Resources
        {
            get { return SessionResources.Get(); }
            // The getter reads SessionResources.Get() on each access; the setter keeps no value
            // and only raises the notification.
            set
            {
                NotifyPropertyChanged(() => Resources);
            }
        }

        public int EventsViewTime
        {
            get { return _eventsViewTime; }
            set
            {
                _eventsViewTime = value;
                NotifyPropertyChanged<int>(() => EventsViewTime);
            }
        }
    }
}
