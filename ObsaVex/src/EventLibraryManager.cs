using System.Collections.Generic;
using Zalrevel.ScenarioFileLib;

namespace ObsaVex
{
    /// <summary>
    /// The event library of the running session; it gives the units of the event values for the
    /// session resources.
    /// </summary>
    public class EventLibraryManager
    {
        private static EventLibraryManager mInstance;

        public static EventLibraryManager Get()
        {
            if (mInstance == null)
                mInstance = new EventLibraryManager();
            return mInstance;
        }

        private readonly Dictionary<string, string> eventValueUnits = new Dictionary<string, string>();

        /// <summary>Every event item of the running scenario's events view, as last loaded.</summary>
        public List<AnyViewItemType> StandardEventTypeList { get; } = new List<AnyViewItemType>();

        /// <summary>
        /// Loads the events of the events view the simulator sent: every view item of every category (and the
        /// units of its number events) becomes known to the session.
        /// </summary>
        public void LoadScenarioEvents(string eventsViewXml)
        {
            EventViewType view = new EventViewType();
            view.FromXml(eventsViewXml);
            StandardEventTypeList.Clear();
            if (view.Categories == null)
                return;
            foreach (CategoryType category in view.Categories.CategoryCol)
                foreach (ViewItemsType items in category.ViewItemsCol)
                    foreach (AnyViewItemType item in items.ViewItemCol)
                    {
                        StandardEventTypeList.Add(item);
                        if (item.IntEvent != null && item.IntEvent.IsValidUnit)
                            eventValueUnits[item.IntEvent.Id] = item.IntEvent.Unit;
                        if (item.DoubleEvent != null && item.DoubleEvent.IsValidUnit)
                            eventValueUnits[item.DoubleEvent.Id] = item.DoubleEvent.Unit;
                    }
        }

        /// <summary>Unit per event value id.</summary>
        public IDictionary<string, string> GetEventValueUnits()
        {
            return eventValueUnits;
        }
    }
}
