// Stand-in for NetDataLib (data and network side of the simulator link): the address check FensaRel's
// connection status uses. Working replacement (logic): a name or address is local when it is "localhost",
// this machine's name, a loopback address or one of this machine's addresses.
using System;
using System.Linq;
using System.Net;

namespace NetDataLib
{
    public static partial class NetworkTools
    {
        public static bool IsLocalNameOrIP(string nameOrIP)
        {
            if (string.IsNullOrEmpty(nameOrIP))
                return false;
            if (string.Equals(nameOrIP, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(nameOrIP, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                return true;
            IPAddress address;
            if (!IPAddress.TryParse(nameOrIP, out address))
                return false;
            if (IPAddress.IsLoopback(address))
                return true;
            try
            {
                return Dns.GetHostAddresses(Dns.GetHostName()).Contains(address);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }
    }
}
