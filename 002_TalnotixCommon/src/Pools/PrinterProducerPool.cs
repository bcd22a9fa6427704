using System.IO;
using System.Security.Cryptography;

namespace Talnotix.Common.Pools
{
    /// <summary>
    /// The crypto stream the encryption extensions read and write through.
    /// </summary>
    public class PrinterProducerPool : CryptoStream
    {
        public PrinterProducerPool(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
            : base(stream, transform, mode)
        {
        }
    }
}
