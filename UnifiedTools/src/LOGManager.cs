/*
 * Decides which log entries are visible under a named filter. Each filter holds a main level cap
 * and per-element caps keyed by the log element's selected choice name. An item is shown when its
 * level does not exceed the larger of the two caps. LogFilterManager is a lazily created shared
 * instance that builds a basic and a detailed filter and starts with the first dictionary key
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.UnifiedLogLib;

namespace UnifiedTools
{
    /// <summary>
    /// MainDataItemFilter acts as a floor for every element's cap, while ElementDataItemFilter can
    /// raise the cap for one element name.
    /// </summary>
    public class LogFilterData
    {
        public LogFilterDataItem MainDataItemFilter { get; set; }

        public Dictionary<String, LogFilterDataItem> ElementDataItemFilter { get; set; }

        /// <summary>
        /// Every element key starts at level 1; GetFilterLevel indexes this dictionary directly, so
        /// an element name not listed here throws KeyNotFoundException.
        /// </summary>
        public LogFilterData()
        {
            MainDataItemFilter = new LogFilterDataItem(1);

            ElementDataItemFilter = new Dictionary<string, LogFilterDataItem>();
            ElementDataItemFilter.Add("InitialParameterValues", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("ParameterValues", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("Comment", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("InstructorFeedback", new LogFilterDataItem(1));            
            ElementDataItemFilter.Add("CompositeEventStart", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("event_", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("DrugEvent", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("FastForwardStart", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("FastForwardStop", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("FinalParameterValues", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("InitialUdvValues", new LogFilterDataItem(1));
            ElementDataItemFilter.Add("FinalUdvValues", new LogFilterDataItem(1));

        }

        /// <summary>
        /// Runs the default constructor first, so the element caps exist, then replaces only the
        /// main cap.
        /// </summary>
        public LogFilterData(LogFilterDataItem aMainDataItemFilter)
            :this()
        {
            MainDataItemFilter = aMainDataItemFilter;
        }
    }

    public class LogFilterDataItem
    {
        public int MaxLevel { get; set; }

        public LogFilterDataItem()
        {
        }

        public LogFilterDataItem(int aMaxLevel)
        {
            MaxLevel = aMaxLevel;
        }
    }

    /// <summary>
    /// Area for logging: attempt to encapsulate all the methods related to logging to temporary view area according to some filter
    /// called LOGManager and it must be a singleton
    /// </summary>
    public class LogFilterManager
    {
        protected static LogFilterManager instance;


        public String SelectedFilter { get; set; }

        public Dictionary<String, LogFilterData> Filters{ get; set; }

        protected LogFilterManager()
        {
            // Basic view: the main cap is 0, so most elements show levels 0 and 1 through their
            // own cap of 1, while comments, composite starts, events and drug events show levels
            // up to 5.
            LogFilterData BasicLogFilter = new LogFilterData(new LogFilterDataItem(0));
            BasicLogFilter.ElementDataItemFilter["Comment"].MaxLevel = 5;
            BasicLogFilter.ElementDataItemFilter["CompositeEventStart"].MaxLevel= 5;
            BasicLogFilter.ElementDataItemFilter["event_"].MaxLevel= 5;
            BasicLogFilter.ElementDataItemFilter["DrugEvent"].MaxLevel = 5;

            // Detailed view: a main cap of 5 outranks every element cap, so all elements show
            // levels up to 5.
            LogFilterData CompleteLogFilter = new LogFilterData(new LogFilterDataItem(5));

            Filters = new Dictionary<string, LogFilterData>();
            Filters.Add("LogFilter_BasicView", BasicLogFilter);
            Filters.Add("LogFilter_DetailedView", CompleteLogFilter);


            SelectedFilter = Filters.Keys.First();
        }

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static LogFilterManager Get()
        {
            if (instance == null)
                instance = new LogFilterManager();
            return instance;
        }

        /// <summary>
        /// Items without a valid level get 999, which exceeds every cap set here, so they are
        /// hidden.
        /// </summary>
        public bool IsLogItemShown(LogElementType logItemType)
        {            
            String raw = logItemType.LogItem.ChoiceSelectedElement;
            int level = 999;
            if (logItemType.IsValidLevel)
                level = logItemType.Level;

            return IsLogItemShown(raw, level);
        }

        public bool IsLogItemShown(String raw, int level)
        {
            int max = GetFilterLevel(raw);

            if (level > max)
                return false;

            return true;
        }

        /// <summary>
        /// Returns 1 when no filter is selected, otherwise the larger of the element cap and the
        /// main cap. Example: in the basic view "ParameterValues" gives max(1, 0) = 1 and "Comment"
        /// gives max(5, 0) = 5. An unknown filter or element name throws KeyNotFoundException.
        /// </summary>
        public int GetFilterLevel(String logItemType)
        {
            if (SelectedFilter == null)
                return 1;
            else
            {
                int localMax = Filters[SelectedFilter].ElementDataItemFilter[logItemType].MaxLevel;
                int LogMax = Filters[SelectedFilter].MainDataItemFilter.MaxLevel;
                if (localMax>LogMax)
                    return localMax;
                else
                    return LogMax;
            }
        }
    }
}
