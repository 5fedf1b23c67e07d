// Stand-in for MDNSServices (the maker's mDNS service discovery, network). Plain stand-in: the served package
// Makaretu.Dns.Multicast 0.27.0 does not restore for net48 (its dependency SimpleBase 3.0.0 is netstandard2.1
// only), so no discovery is made here and every service list stays empty; the caller then keeps the host it
// was given or the one its configuration names.
using System.Collections.Generic;
using System.Net;

namespace MDNSServices
{
    public class MDNSServiceItemLocation
    {
        public IPAddress IPAddress { get; set; }
    }

    public class MDNSServiceItem
    {
        public List<MDNSServiceItemLocation> Addresses { get; } = new List<MDNSServiceItemLocation>();
    }

    public class MDNSService
    {
        public Dictionary<string, MDNSServiceItem> ServiceList { get; } = new Dictionary<string, MDNSServiceItem>();
    }

    public static class MDNSServiceFactory
    {
        public static MDNSService CreateService(List<string> serviceTypes)
        {
            return new MDNSService();
        }
    }
}
