/*
 * Encrypts or decrypts bytes in place with an RC4-style keystream. Reset builds the permutation
 * from the key, and each Process call continues from the indices the last call left, so the same
 * calls on a fresh instance with the same key reverse the transform.
 */
using System.Collections.Generic;
using Talnotix.Common.Utilities.Diagnostics;

namespace Talnotix.Common.Utilities.Security
{
    public class Rc4
    {
        readonly IList<byte> key;
        readonly byte[] s;
        /// <summary>
        /// Byte indices wrap modulo 256 by themselves, keeping every lookup in s in range.
        /// </summary>
        byte i;
        byte j;

        public Rc4(IList<byte> key)
        {
            this.s = new byte[256];
            this.key = key;
            this.Reset();
        }

        public Rc4(IList<byte> key, int dataSize)
        {
            this.s = new byte[256];
            this.key = key;
            this.Reset();
            // The OR with 0x0300 and the mask 0x3FF keep this count between 768 and 1023 keystream
            // bytes, which are discarded.
            var s = (ushort)((dataSize*0xEDA5B8E3 >> 3 | 0x0300) & 0x3FF);
            Process(null, s);
        }

        public void Reset()
        {
            int i;

            for (i = 0; i <= 0xFF; ++i) s[i] = (byte)i;
            this.i = this.j = 0;

            byte k, index1 = 0, index2 = 0, keyIndex = 0;
            int keyLen = key.Count;
            do
            {
                k = s[index1];
                index2 += key[keyIndex];
                index2 += k;
                s[index1] = s[index2];
                s[index2] = k;
                ++index1;
                ++keyIndex;
                if (keyIndex >= keyLen)
                    keyIndex = 0;
            }
            while (index1 != 0);
        }

        internal void Process(byte[] data, int dataSize)
        {
            int index = 0;
            // A non-null array overrides dataSize; with null data the state only advances dataSize
            // steps.
            dataSize = data != null ? data.Length : dataSize;
            while (index < dataSize)
            {
                ++i;
                var t = s[i];
                j += t;
                var si = s[j];
                s[i] = si;
                s[j] = t;

                if (data != null)
                {
                    si += t;
                    data[index] ^= s[si];
                }

                ++index;
            }
        }

        public void Process(byte[] data)
        {
            Process(data, 0);
        }
    }
}
