/*
 * Byte-backed AC power connection state: 0 offline, 1 online, 255 unknown.
 */
namespace Talnotix.Common.Windows
{
    public enum ACLineStatus : byte
    {
        Offline = 0,
        Online,
        Unknown = 255
    }
}
