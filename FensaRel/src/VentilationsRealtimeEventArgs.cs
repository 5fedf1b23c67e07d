/*
 * Event data carrying one integer level, fixed at construction.
 */
using System;

namespace FensaRel
{
    public class VentilationsRealtimeEventArgs : EventArgs
    {
        public readonly int level;

        public VentilationsRealtimeEventArgs(int level)
        {
            this.level = level;
        }
    }

}
