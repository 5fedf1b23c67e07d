/*
 * Publishes batches of log elements through Messenger, together with a reset flag. It also
 * provides a base view model that exposes the shared SessionResources for binding.
 */
using System;
using System.Collections.Generic;

using ObsaVex;
using Lleap.Ui.Base.Bases;
using SapsCommonResources;

namespace FensaRel.LogView
{
    public class LogEventNotification
    {
        public List<LogElementBase_VM> Events { get; private set; }

        public Boolean Reset { get; private set; }

        /// <summary>
        /// Null or empty lists publish nothing. Subscribers receive a copy, so later changes to the
        /// caller's list do not reach them.
        /// </summary>
        internal static void Notify(List<LogElementBase_VM> list, Boolean reset)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }

            Messenger.Publish<LogEventNotification>(new LogEventNotification
                                                                 {
                                                                     Events = new List<LogElementBase_VM>(list),
                                                                     Reset = reset
                                                                 }
                                                    );
        }
    }

    [Serializable]
    public class LogBase_VM : PropertyChangedBase
    {
        public SessionResources Resources
        {
            get { return SessionResources.Get(); }
            // The assigned value is ignored; setting only raises change notification so bindings
            // re-read the resources.
            set { NotifyPropertyChanged(() => Resources); }
        }

        public LogBase_VM()
        {
        }
    }
}
