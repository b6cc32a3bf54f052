/*
 * Managed layout of the Win32 MIDIOUTCAPS structure, with fields in native order and the device
 * name held inline as a string of at most 32 characters, including its terminator.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace itask.midi
{
    public struct MidiOutCaps
    {
        public Int16 mid; //厂商的ID 
        public Int16 pid; //厂商上MIDI设备的产品ID 
        public Int32 driverVersion; //驱动程序的版本 
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] //最大名称字符串长度(包含NULL结束符)。 
        public String name;
        public Int16 technology;//设备类型标识 
        public Int16 voices; //语音相关的属性，只是可使用的声音的数量（仅对内部合成设备才赋值）。 
        public Int16 notes; //同时发音的最大数量（仅对内部合成设备设备） 
        public Int16 channelMask;//可反映的各个声道的二进制掩码 
        public Int32 support; //设备支持的功能选项
    }

}
