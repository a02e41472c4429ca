/*
 * Lists the machine's network adapters that support IPv4. Each adapter is reduced to a
 * description, a dash-separated MAC string, a dotted IPv4 string and its interface type.
 * GetValidNetworkInfos builds one object per adapter through the setters and drops any adapter
 * missing one of the three strings. It then sorts the rest by interface type and, within a type,
 * by description. Adapters whose IP properties cannot be read are reported on standard error and
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TorviVio
{
    class NetadapterInfo
    {
        private string adapterDescr;
        private string macAddress;
        private string ipAddress;
        private NetworkInterfaceType adapterType;

        /// <summary>
        /// The MAC and IP start empty, so an adapter stays invalid until both setters have written
        /// non-empty text.
        /// </summary>
        public NetadapterInfo(string descr)
        {
            adapterDescr = descr;
            macAddress = "";
            ipAddress = "";
        }

        public bool IsValid
        {
            get { return adapterDescr != "" && macAddress != "" && ipAddress != ""; }
        }

        public string AdapterDescription
        {
            get { return adapterDescr; }
        }
        public string MacAddress
        {
            get { return macAddress; }
        }
        public string IPAddress
        {
            get { return ipAddress; }
        }

        /// <summary>
        /// Writes bytes as two-digit uppercase hex joined by dashes, so 0x0A,0x1B gives "0A-1B".
        /// An empty address leaves the string empty, which makes the adapter invalid.
        /// </summary>
        public void setMacAddress(PhysicalAddress physicalAddr)
        {
            byte[] phyBytes = physicalAddr.GetAddressBytes();
            StringBuilder macAddrBuilder = new StringBuilder();
            foreach (byte b in phyBytes)
            {
                if (macAddrBuilder.Length == 0)
                {
                    macAddrBuilder.AppendFormat("{0:X2}", b);
                }
                else
                {
                    macAddrBuilder.AppendFormat("-{0:X2}", b);
                }
            }
            macAddress = macAddrBuilder.ToString();
        }
        public void setIpAddress(IPAddress addr)
        {
            byte[] ipBytes = addr.GetAddressBytes();
            StringBuilder ipAddrBuilder = new StringBuilder();
            foreach (byte b in ipBytes)
            {
                if (ipAddrBuilder.Length == 0)
                {
                    ipAddrBuilder.AppendFormat("{0}", b);
                }
                else
                {
                    ipAddrBuilder.AppendFormat(".{0}", b);
                }
            }
            ipAddress = ipAddrBuilder.ToString();
        }
        public void setAdapterType(NetworkInterfaceType type)
        {
            adapterType = type;
        }

        /// <summary>
        /// Orders first by the numeric value of NetworkInterfaceType, so Ethernet (6) sorts before
        /// Wireless80211 (71). Adapters of equal type fall back to a culture-sensitive comparison
        /// of their descriptions.
        /// </summary>
        private static Comparison<NetadapterInfo> s_adapterComparison = (NetadapterInfo x, NetadapterInfo y) =>
        {
            if (x.adapterType != y.adapterType)
            {
                return x.adapterType >= y.adapterType ? 1 : -1;
            }
            return x.adapterDescr.CompareTo(y.adapterDescr);
        };

        /// <summary>
        /// Returns adapters that support IPv4 and have a description, a MAC and a DNS-eligible,
        /// non-transient unicast IPv4 address, sorted by type and description.
        /// </summary>
        public static List<NetadapterInfo> GetValidNetworkInfos()
        {
            List<NetadapterInfo> result = new List<NetadapterInfo>();

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in networkInterfaces)
            {
                // Adapters without IPv4 support are never added, and nothing is logged for them.
                if (adapter.Supports(NetworkInterfaceComponent.IPv4))
                {
                    NetadapterInfo adapterInfo = new NetadapterInfo(adapter.Description);
                    adapterInfo.setAdapterType(adapter.NetworkInterfaceType);
                    adapterInfo.setMacAddress(adapter.GetPhysicalAddress());
                    // ipv4Info
                    IPInterfaceProperties adapterProp = adapter.GetIPProperties();
                    if (adapterProp != null)
                    {
                        IPv4InterfaceProperties ipv4Prop = adapterProp.GetIPv4Properties();
                        // An adapter without IPv4 properties is logged and skipped before the
                        // validity check.
                        if (ipv4Prop == null)
                        {
                            Console.Error.WriteLine("!!! {0} has no GetIPv4Properties", adapterInfo.AdapterDescription);
                            continue;
                        }
                        var unicastAddr = adapterProp.UnicastAddresses;
                        if (unicastAddr.Count > 0)
                        {
                            foreach (var addr in unicastAddr)
                            {
                                // Each qualifying IPv4 address overwrites the last, so the final one
                                // in enumeration order is kept.
                                if (addr.IsDnsEligible && !addr.IsTransient && addr.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    adapterInfo.setIpAddress(addr.Address);
                                }
                            }
                        }
                    }
                    else
                    {
                        Console.Error.WriteLine("!!! {0} has no GetIPProperties", adapterInfo.AdapterDescription);
                        continue;
                    }
                    // An adapter with no qualifying unicast address keeps an empty IP and is
                    // dropped here. So is an adapter whose physical address has no bytes.
                    if (adapterInfo.IsValid)
                    {
                        result.Add(adapterInfo);
                    }
                }
            }

            // sort & return
            result.Sort(s_adapterComparison);
            return result;
        }
    }
}
