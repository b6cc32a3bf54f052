/*
 * Reads the AC and battery state through kernel32 GetSystemPowerStatus into SYSTEM_POWER_STATUS,
 * whose fields follow the Win32 layout in order so it can be passed by ref. Each method makes its
 * own call and returns an empty string if the call throws.
 */
using System.Runtime.InteropServices;

namespace itask {
    class Power {

        private struct SYSTEM_POWER_STATUS {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport( "kernel32", EntryPoint = "GetSystemPowerStatus" )]
        private static extern void GetSystemPowerStatus( ref SYSTEM_POWER_STATUS lpSystemPowerStatus );

        public static string getChargeState() {
            string res = "";
            try {
                SYSTEM_POWER_STATUS status = new SYSTEM_POWER_STATUS();
                GetSystemPowerStatus( ref status );
                // Only 1 and 0 are mapped; any other value, such as 255 for unknown status in
                // Win32, leaves the result empty.
                switch( status.ACLineStatus ) {
                    case 1:
                        res = "on";
                        break;
                    case 0:
                        res = "off";
                        break;
                }
            } catch { }
            return res;
        }

        public static string getPercent() {
            string res = "";
            try {
                SYSTEM_POWER_STATUS status = new SYSTEM_POWER_STATUS();
                GetSystemPowerStatus( ref status );
                // Converted to decimal text as is, so the Win32 unknown value 255 comes back as
                // "255", not as empty.
                res = status.BatteryLifePercent + "";
            } catch { }
            return res;
        }
    }
}
