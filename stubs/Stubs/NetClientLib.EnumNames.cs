// Stand-in for NetClientLib (more of the simulator link): the value names of the server's enum parameters
// (e.g. "breathingDirection": none, inhaling, exhaling). Plain stand-in (server): the server declares the
// names, so the stand-in knows those a caller declares; any other value reads as its number.
using System.Collections.Generic;
using System.Globalization;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        internal static readonly Dictionary<string, string[]> EnumNames = new Dictionary<string, string[]>();

        /// <summary>Declares the value names of a server enum parameter, as the server's parameter list does.</summary>
        public static void DeclareEnumParameter(string name, params string[] valueNames)
        {
            lock (EnumNames) { EnumNames[name] = valueNames; }
        }
    }

    internal partial class ServerMirrorParameter
    {
        private static string EnumValueName(string name, int value)
        {
            string[] names;
            lock (NetClientManager.EnumNames)
            {
                if (NetClientManager.EnumNames.TryGetValue(name, out names) && value >= 0 && value < names.Length)
                    return names[value];
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
