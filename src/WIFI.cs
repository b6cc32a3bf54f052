/*
 * Reads wireless state through the NativeWifi WlanClient wrapper. It reports whether any interface
 * is connected, the SSID and signal quality of connected networks, and the SSIDs of all visible
 * networks. Each method opens its own client and swallows any exception, so a failure yields false
 * or a string holding whatever was gathered before it. States and flags are matched by their enum
 * names as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace itask
{
    internal class WIFI
    {
        public static bool isOn()
        {
            bool on = false;

            try
            {
                NativeWifi.WlanClient client = new NativeWifi.WlanClient();

                foreach (NativeWifi.WlanClient.WlanInterface wlanInterfance in client.Interfaces)
                {
                    // The interface state enum is turned into its name and compared with
                    // "Connected"; the first connected interface ends the search.
                    if ("Connected".Equals(wlanInterfance.InterfaceState + ""))
                    {
                        on = true;

                        break;
                    }
                }
            }
            catch { }

            return on;
        }

        public static string info()
        {
            List<string> info = new List<string>();

            try
            {
                NativeWifi.WlanClient client = new NativeWifi.WlanClient();

                foreach (NativeWifi.WlanClient.WlanInterface wlanInterfance in client.Interfaces)
                {
                    NativeWifi.Wlan.WlanAvailableNetwork[] availableNetworks = wlanInterfance.GetAvailableNetworkList(0);

                    foreach (NativeWifi.Wlan.WlanAvailableNetwork rawAvailableNetwork in availableNetworks)
                    {
                        // A flags enum turns into comma-separated names, so Contains finds
                        // Connected among the other flags that are set.
                        if (!(rawAvailableNetwork.flags + "").Contains("Connected")) continue;

                        NativeWifi.Wlan.Dot11Ssid rawSSID = rawAvailableNetwork.dot11Ssid;
                        // The SSID buffer has a fixed size, so only the first SSIDLength bytes are
                        // decoded.
                        string ssid = System.Text.Encoding.UTF8.GetString(rawSSID.SSID, 0, (int)rawSSID.SSIDLength);
                        info.Add(ssid);
                        // Result lines alternate between SSID and quality, one pair for each
                        // connected network.
                        info.Add(rawAvailableNetwork.wlanSignalQuality + "");
                    }
                }
            }
            catch { }

            // Yields an empty string when nothing is connected or the client failed before adding
            // anything.
            return string.Join("\n", info.ToArray());
        }

        public static string scan()
        {
            List<string> info = new List<string>();

            try
            {
                NativeWifi.WlanClient client = new NativeWifi.WlanClient();

                foreach (NativeWifi.WlanClient.WlanInterface wlanInterfance in client.Interfaces)
                {
                    NativeWifi.Wlan.WlanAvailableNetwork[] availableNetworks = wlanInterfance.GetAvailableNetworkList(0);

                    foreach (NativeWifi.Wlan.WlanAvailableNetwork rawAvailableNetwork in availableNetworks)
                    {
                        NativeWifi.Wlan.Dot11Ssid rawSSID = rawAvailableNetwork.dot11Ssid;
                        string ssid = System.Text.Encoding.UTF8.GetString(rawSSID.SSID, 0, (int)rawSSID.SSIDLength);
                        // Networks with an empty SSID are left out. Names are not deduplicated, so
                        // a network seen on two interfaces appears twice.
                        if (ssid.Length > 0) info.Add(ssid);
                    }
                }
            }
            catch { }

            return string.Join("\n", info.ToArray());
        }
    }
}
