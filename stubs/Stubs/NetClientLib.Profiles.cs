// Stand-in for NetClientLib (more of the simulator link): the profile reads of FensaRel's CPR performance
// model. Plain stand-in (server): the values come from the in-memory parameter store, keyed by name.
namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>The profile's default value of the named setting (0 when the server holds none).</summary>
        public double getProfileDefaultDouble(string name)
        {
            return ServerParameterStore.Get<double>(name);
        }

        /// <summary>Reads a value by name from the server store; the scope names the profile section.</summary>
        public double easyGetDouble(string name, string scope = "")
        {
            return ServerParameterStore.Get<double>(name);
        }
    }
}
