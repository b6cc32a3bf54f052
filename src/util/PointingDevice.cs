/*
 * Counts the pointing devices reported by WMI whose DeviceID contains a USB-style vendor and
 * product id pair. Devices without such a pair in their DeviceID are not counted.
 */
using System.Management;
using System.Windows.Forms;

namespace itask.util
{
    class PointingDevice
    {
        public static int count() {
            int ret = 0;
            // The searcher, the collection and each object are disposed before the count returns.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PointingDevice"))
            using (ManagementObjectCollection moc = searcher.Get())
            {
                if (null != moc) {
                    foreach (ManagementObject mo in moc) {
                        // Concatenating with "" turns a null DeviceID into "", which then fails
                        // the match.
                        string deviceId = mo["DeviceID"] + "";
                        mo.Dispose();
                        // "VID_1A2B&PID_3C4D" matches. The match is case-sensitive, so lower-case
                        // hex digits fail it.
                        if (System.Text.RegularExpressions.Regex.Match(deviceId, "VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}").Success) {
                            ret++;
                        }
                    }
                }
            }
            return ret;
        }
    }
}
