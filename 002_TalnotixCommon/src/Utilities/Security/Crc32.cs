using Force.Crc32;

namespace Talnotix.Common.Utilities.Security
{
    /// <summary>
    /// CRC-32 hash algorithm (the served Crc32.NET implementation).
    /// </summary>
    public class Crc32 : Crc32Algorithm
    {
    }
}
