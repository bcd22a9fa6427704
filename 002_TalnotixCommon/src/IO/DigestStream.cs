using System;
using System.IO;
using System.Security.Cryptography;

namespace Talnotix.Common.IO
{
    /// <summary>
    /// The hash a <see cref="DigestStream"/> computes.
    /// </summary>
    public enum DigestStreamType
    {
        Md5
    }

    /// <summary>
    /// Passes another stream through and hashes what is read; <see cref="HashBytes"/> is the hash of all bytes read.
    /// </summary>
    public class DigestStream : WrappingReadOnlyStream
    {
        private readonly IncrementalHash m_Hash;
        private byte[] m_HashBytes;

        public DigestStream(Stream stream, DigestStreamType type, bool leaveOpen)
            : base(stream, leaveOpen)
        {
            m_Hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
        }

        /// <summary>
        /// The hash of the bytes read so far; reading ends once it is taken.
        /// </summary>
        public byte[] HashBytes => m_HashBytes ?? (m_HashBytes = m_Hash.GetHashAndReset());

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (m_HashBytes != null)
                throw new InvalidOperationException("The hash is already taken.");
            var read = BaseStream.Read(buffer, offset, count);
            m_Hash.AppendData(buffer, offset, read);
            Position += read;
            return read;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Hash.Dispose();
            base.Dispose(disposing);
        }
    }
}
