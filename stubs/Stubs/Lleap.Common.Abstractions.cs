// Stand-in for Lleap.Common.Abstractions (the registry access of the maker's common library). Working replacement
// (logic): it hands out the machine's registry hive as Microsoft.Win32 has it.
using Microsoft.Win32;

namespace Lleap.Common.Abstractions
{
    public static class RegistryAccessor
    {
        public static RegistryKey LocalMachine
        {
            get { return Registry.LocalMachine; }
        }
    }
}
