using System.Collections.Generic;

namespace CtgStreaming
{
    /// <summary>
    /// A curve that can be read as samples at fixed steps. double.MaxValue marks "no data".
    /// </summary>
    public abstract class ICurveBuffer
    {
        /// <summary>Samples at from, from + dt, ... up to, not including, to.</summary>
        public abstract List<double> GetSamplesArray(int from, int to, int dt);
    }
}
