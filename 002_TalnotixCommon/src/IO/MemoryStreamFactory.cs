using System.IO;

namespace Talnotix.Common.IO
{
    /// <summary>
    /// Creates the memory streams that buffer uploads; the tag names the buffer's use.
    /// </summary>
    public static class MemoryStreamFactory
    {
        public static MemoryStream Create(string tag)
        {
            return new MemoryStream();
        }
    }
}
