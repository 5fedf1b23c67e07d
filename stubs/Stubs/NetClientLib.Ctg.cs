// Stand-in for NetClientLib (more of it: the trend call the CTG value editor makes; plain stand-in of the simulator
// link). The in-memory server runs no trends: the request is only traced.
using System.Diagnostics;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>Asks the simulator to move a numeric response by delta over seconds, with a transition kind.</summary>
        public void setNumericParameter(int parameterIndex, int delta, int arg3, int arg4, int seconds, int transition)
        {
            Trace.WriteLine(string.Format("setNumericParameter {0} {1} {2} {3} {4} {5}", parameterIndex, delta, arg3, arg4, seconds, transition));
        }
    }
}
