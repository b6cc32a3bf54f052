/*
 * Defines the monitor type names as string constants, plus two fixed collections that each group a
 * subset of them.
 */
using System;
using System.Collections.Generic;

namespace itask
{
    class MonitorTypes
    {
        public const String BOOT = "BOOT";
        public const String CLIP = "CLIP";
        public const String WIFI = "WIFI";
        public const String UPS = "UPS";
        public const String TIMES = "TIMES";
        public const String TIME = "TIME";
        public const String DATE = "DATE";
        public const String RAM = "RAM";
        public const String SCREEN = "SCREEN";
        public const String BAT = "BAT";
        public const String KEYBOARD = "KEYBOARD";
        public const String KEYGUARD = "KEYGUARD";
        public const String APP = "APP";
        public const String WINDOW = "WINDOW";
        public const String MIDI = "MIDI";
        public const String DEVICE_POINTING = "DEVICE_POINTING";
        public const String VERSION = "VERSION";

        /// <summary>
        /// Backed by a plain array, so Add or Remove through ICollection throws
        /// NotSupportedException, while readonly only stops the field being reassigned.
        /// </summary>
        public static readonly ICollection<String> EVENTS = new String[] { CLIP, KEYBOARD, KEYGUARD };

        /// <summary>
        /// Contains here uses case-sensitive ordinal comparison, so "time" does not match TIME.
        /// </summary>
        public static readonly ICollection<String> TIME_EVENTS = new String[] { TIME, TIMES, DATE };
    }
}
