using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using itask.midi;
using itask.util;

namespace itask
{
    /// <summary>
    /// The monitors that the projects list. start sets the one-time globals; the main window's
    /// timer calls tick every second, which writes each monitor's global.
    /// </summary>
    class Monitors
    {
        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("winmm.dll")]
        private static extern int midiOutGetNumDevs();

        [DllImport("winmm.dll")]
        private static extern int midiOutGetDevCaps(int uDeviceID, ref MidiOutCaps lpMidiOutCaps, int cbMidiOutCaps);

        private static List<string> monitors = new List<string>();

        private static string lastClip = null;

        public static void initMonitor(XmlNode root)
        {
            XmlNode monitorsNode = root.SelectSingleNode("monitors");
            if (null == monitorsNode) return;
            foreach (XmlNode monitorNode in monitorsNode.SelectNodes("monitor"))
            {
                string kind = monitorNode.InnerText.Trim();
                if (!monitors.Contains(kind))
                {
                    monitors.Add(kind);
                }
            }
        }

        public static void start()
        {
            if (monitors.Contains(MonitorTypes.KEYGUARD))
            {
                SystemEvents.SessionSwitch += delegate (object sender, SessionSwitchEventArgs e)
                {
                    if (SessionSwitchReason.SessionLock == e.Reason) Globals.setGlobal(MonitorTypes.KEYGUARD, "lock");
                    else if (SessionSwitchReason.SessionUnlock == e.Reason) Globals.setGlobal(MonitorTypes.KEYGUARD, "unlock");
                };
            }
            if (monitors.Contains(MonitorTypes.VERSION))
            {
                Globals.setGlobal(MonitorTypes.VERSION, Application.ProductVersion);
            }
            if (monitors.Contains(MonitorTypes.BOOT))
            {
                Globals.setGlobal(MonitorTypes.BOOT, "true");
            }
        }

        public static void tick()
        {
            foreach (string kind in monitors.ToArray())
            {
                try
                {
                    read(kind);
                }
                catch (Exception e)
                {
                    Logger.Error(typeof(Monitors), "monitor[" + kind + "] failed", e);
                }
            }
        }

        private static void read(string kind)
        {
            DateTime now = DateTime.Now;
            switch (kind)
            {
                case MonitorTypes.TIME:
                    Globals.setGlobal(kind, now.ToString("HH:mm"));
                    break;
                case MonitorTypes.TIMES:
                    Globals.setGlobal(kind, now.ToString("HH:mm:ss"));
                    break;
                case MonitorTypes.DATE:
                    Globals.setGlobal(kind, now.ToString("yyyy-MM-dd"));
                    break;
                case MonitorTypes.RAM:
                    Globals.setGlobal(kind, SystemInfo.getFreeRam() + "");
                    break;
                case MonitorTypes.SCREEN:
                    Globals.setGlobal(kind, Screens.getWidth() + "x" + Screens.getHeight());
                    break;
                case MonitorTypes.BAT:
                    Globals.setGlobal(kind, Power.getPercent());
                    break;
                case MonitorTypes.UPS:
                    Globals.setGlobal(kind, Power.getChargeState());
                    break;
                case MonitorTypes.WIFI:
                    Globals.setGlobal(kind, WIFI.info());
                    break;
                case MonitorTypes.APP:
                    Globals.setGlobal(kind, Apps.listApps());
                    break;
                case MonitorTypes.WINDOW:
                    Globals.setGlobal(kind, Windows.getWindowText(Windows.getForegroundWindow()));
                    break;
                case MonitorTypes.MIDI:
                    Globals.setGlobal(kind, listMidis());
                    break;
                case MonitorTypes.DEVICE_POINTING:
                    Globals.setGlobal(kind, PointingDevice.count() + "");
                    break;
                case MonitorTypes.CLIP:
                    // Event monitors write only when the event happens.
                    string clip = Clips.getClip();
                    if (null != lastClip && !clip.Equals(lastClip))
                    {
                        Globals.setGlobal(kind, clip);
                    }
                    lastClip = clip;
                    break;
                case MonitorTypes.KEYBOARD:
                    for (int vKey = 8; vKey < 255; vKey++)
                    {
                        // The low bit: pressed since the last call.
                        if (0 != (GetAsyncKeyState(vKey) & 1))
                        {
                            Globals.setGlobal(kind, ((Keys)vKey).ToString());
                        }
                    }
                    break;
            }
        }

        private static string listMidis()
        {
            List<string> names = new List<string>();
            for (int id = 0, count = midiOutGetNumDevs(); id < count; id++)
            {
                MidiOutCaps caps = new MidiOutCaps();
                midiOutGetDevCaps(id, ref caps, Marshal.SizeOf(typeof(MidiOutCaps)));
                names.Add(caps.name);
            }
            return String.Join("\n", names.ToArray());
        }
    }
}
