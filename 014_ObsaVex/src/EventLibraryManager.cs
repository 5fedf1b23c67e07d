using System.Collections.Generic;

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

        /// <summary>Unit per event value id.</summary>
        public IDictionary<string, string> GetEventValueUnits()
        {
            return eventValueUnits;
        }
    }
}
