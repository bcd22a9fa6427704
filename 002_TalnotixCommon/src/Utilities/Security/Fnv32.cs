using Talnotix.Common.Utilities.Diagnostics;

namespace Talnotix.Common.Utilities.Security
{
    /// <summary>
    /// FowlerNollVo Hash Implementation.
    /// </summary>
    public static class Fnv32
    {
        /// <summary>
        /// Calculates the FNV hash of an input byte array.
        /// </summary>
        /// <param name="input">A <see cref="byte"/> array.</param>
        /// <param name="offset">The index to start reading from.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>An FNV32a Hash as an unsigned integer.</returns>
        /// <remarks>This method uses the Fowler-Noll-Vo non-cryptographic hashing algorithm.</remarks>
        public static uint CalculateFnvHash(byte[] input, int offset, int count)
        {
            // FNV-1a 32-bit offset basis; each byte is XORed in before the multiply by the FNV
            // prime, which is the 1a order.
            uint hash = 0x811C9DC5;

            // offset + count must not pass the array end, or indexing throws; a count of 0 returns
            // the basis unchanged.
            for (int i = offset; i < offset + count; ++i)
            {
                hash ^= input[i];
                hash *= 0x01000193;
            }

            return hash;
        }
    }
}
