namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// The entries of a folder; null entries mean the listing is unchanged.
    /// </summary>
    public class EnumerationResponse
    {
        public IFileSystemEntry[] Entries { get; set; }

        public string ETag { get; set; }

        public string RootETag { get; set; }

        public string ETagGeneration { get; set; }
    }
}
