/*
 * Byte bit flags for battery state; Unknown (255) sets all bits, so it matches every flag.
 */
using System;

namespace Talnotix.Common.Windows
{
    [Flags]
    public enum BatteryFlag : byte
    {
        Undefined = 0,
        High = 1,
        Low = 2,
        Critical = 4,
        Charging = 8,
        NoSystemBattery = 128,
        Unknown = 255
    }
}
