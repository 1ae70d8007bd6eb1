using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Helper
{
    /// <summary>
    /// IPv4 addresses and masks of this machine's network adapters.
    /// </summary>
    public static class IPStuff
    {
        /// <summary>
        /// The IPv4 addresses of the Ethernet and wireless adapters that are up; loopback is left
        /// out.
        /// </summary>
        public static List<IPAddress> GetMyIPAddresses()
        {
            List<IPAddress> lIPs = new List<IPAddress>();
            foreach (UnicastIPAddressInformation address in GetUpAddresses())
            {
                lIPs.Add(address.Address);
            }
            return lIPs;
        }

        /// <summary>
        /// The IPv4 mask of the adapter that holds the address, or null when no adapter does.
        /// </summary>
        public static IPAddress GetSubnetMask(IPAddress address)
        {
            foreach (UnicastIPAddressInformation unicast in GetUpAddresses())
            {
                if (unicast.Address.Equals(address))
                {
                    return unicast.IPv4Mask;
                }
            }
            return null;
        }

        /// <summary>
        /// The address with every bit outside the mask set, e.g. 10.1.2.3 / 255.255.255.0 gives
        /// 10.1.2.255.
        /// </summary>
        public static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] bAddress = address.GetAddressBytes();
            byte[] bMask = subnetMask.GetAddressBytes();
            for (int i = 0; i < bAddress.Length; i++)
            {
                bAddress[i] = (byte)(bAddress[i] | ~bMask[i]);
            }
            return new IPAddress(bAddress);
        }

        private static List<UnicastIPAddressInformation> GetUpAddresses()
        {
            List<UnicastIPAddressInformation> lAddresses = new List<UnicastIPAddressInformation>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up ||
                    (adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
                     adapter.NetworkInterfaceType != NetworkInterfaceType.Wireless80211))
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        lAddresses.Add(unicast);
                    }
                }
            }
            return lAddresses;
        }
    }
}
