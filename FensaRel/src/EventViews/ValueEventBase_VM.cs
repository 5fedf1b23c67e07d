/*
 * Holds one event view model as Event for a view to bind to, and raises a change notification only
 * when a different value is assigned.
 */
using Zalrevel.ScenarioFileLib;
using LiquidTechnologies.Runtime;
using NetClientLib;
using NetParamLibCS;
using SapsCommonResources;
using System.Xml.Schema;

namespace FensaRel.EventViews
{
    public class ValueEventBase_VM : Base_VM
    {
        #region Properties and Commands ===================================
        //======================================================================
        //    Properties
        //======================================================================
        private ValueEvent_VM _event;
        /// <summary>
        /// Assigning the same value again raises no notification.
        /// </summary>
        public ValueEvent_VM Event
        {
            get { return _event; }
            set
            {
                if (_event != value)
                {
                    _event = value;
                    NotifyPropertyChanged<ValueEvent_VM>(() => Event);
                }
            }
        }
        #endregion // Properties and Commands
    }
}
