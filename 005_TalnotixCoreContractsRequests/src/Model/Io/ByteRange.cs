namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// A range of bytes; To -1 reads to the end where the call allows it.
    /// </summary>
    public class ByteRange
    {
        public long From { get; set; }

        public long To { get; set; }
    }
}
