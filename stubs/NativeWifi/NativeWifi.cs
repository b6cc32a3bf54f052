// Stand-in for NativeWifi, the managed WLAN API (a device), which does not exist here.
// It reports the networks listed in the text file named by the environment variable ITASK_WLAN,
// one line each: SSID,signal quality,connected (or anything else for a network not connected).
// With ITASK_WLAN unset there is no interface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NativeWifi
{
    public class Wlan
    {
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            Disconnected = 4
        }

        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            None = 0,
            Connected = 1
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
            public uint wlanSignalQuality;
            public WlanAvailableNetworkFlags flags;
        }
    }

    public class WlanClient
    {
        public class WlanInterface
        {
            private Wlan.WlanAvailableNetwork[] networks;

            internal WlanInterface(Wlan.WlanAvailableNetwork[] networks)
            {
                this.networks = networks;
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get
                {
                    foreach (Wlan.WlanAvailableNetwork network in networks)
                    {
                        if (network.flags == Wlan.WlanAvailableNetworkFlags.Connected) return Wlan.WlanInterfaceState.Connected;
                    }
                    return Wlan.WlanInterfaceState.Disconnected;
                }
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
            {
                return networks;
            }
        }

        private WlanInterface[] interfaces = new WlanInterface[0];

        public WlanClient()
        {
            string path = Environment.GetEnvironmentVariable("ITASK_WLAN");
            if (string.IsNullOrEmpty(path)) return;
            List<Wlan.WlanAvailableNetwork> networks = new List<Wlan.WlanAvailableNetwork>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(',');
                if (parts.Length < 2) continue;
                Wlan.WlanAvailableNetwork network = new Wlan.WlanAvailableNetwork();
                network.dot11Ssid.SSID = Encoding.UTF8.GetBytes(parts[0].Trim());
                network.dot11Ssid.SSIDLength = (uint)network.dot11Ssid.SSID.Length;
                network.wlanSignalQuality = uint.Parse(parts[1].Trim());
                network.flags = (parts.Length > 2 && "connected".Equals(parts[2].Trim())) ? Wlan.WlanAvailableNetworkFlags.Connected : Wlan.WlanAvailableNetworkFlags.None;
                networks.Add(network);
            }
            interfaces = new WlanInterface[] { new WlanInterface(networks.ToArray()) };
        }

        public WlanInterface[] Interfaces
        {
            get { return interfaces; }
        }
    }
}
