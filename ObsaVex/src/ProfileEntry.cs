/*
 * Holds one named counter and the thread that created it, printed as Name(ThreadId,Count).
 */
using System;

namespace ObsaVex
{
    public class ProfileEntry
    {
        public String Name { get; set; }
        public int ThreadId { get; set; }
        public int Count { get; set; }
        public override string ToString()
        {
            return string.Format("{0}({1},{2})", Name, ThreadId, Count);
        }
    }
}
