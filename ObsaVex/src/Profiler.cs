/*
 * Counts named events in one shared dictionary while Enabled is true, and exposes the counts
 * either as an array or as a single line of text. Report is the only method that adds or
 * increments entries, and Clear removes them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaVex
{
    public static class Profiler
    {
        /// <summary>
        /// Every method locks this dictionary itself, so all readers and writers share that one
        /// lock.
        /// </summary>
        static Dictionary<String, ProfileEntry> entries = new Dictionary<string, ProfileEntry>();

        public static ProfileEntry[] GetEntries()
        {
            lock (entries)
            {
                // ToArray copies references, so the returned objects are the same entries that
                // later Report calls keep incrementing.
                return entries.Values.ToArray();
            }
        }

        public static void Clear()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }

        public static string GetDescription()
        {
            lock (entries)
            {
                List<String> lines = new List<string>();
                foreach (var entry in entries.Values)
                {
                    lines.Add(entry.ToString());
                }
                // Entries are joined by two spaces, e.g. "Load(1,3)  Draw(4,10)".
                return String.Join("  ", lines.ToArray());
            }
        }

        public static bool Enabled { get; set; }

        public static void Report(String name)
        {
            // While profiling is off, a report is dropped without taking the lock.
            if (!Enabled) return;

            lock (entries)
            {
                ProfileEntry entry;
                if (entries.TryGetValue(name, out entry))
                {
                    entry.Count++;
                    return;
                }

                entry = new ProfileEntry();
                entry.Name = name;
                entry.Count = 1;
                // ThreadId records the thread of the first report for a name. Later reports from
                // other threads only raise Count.
                entry.ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                entries.Add(name, entry);
            }
        }

    }
}
