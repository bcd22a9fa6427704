namespace Talnotix.Core.Contracts.Model.Search
{
    /// <summary>
    /// The files found by a search (no member is read by the client).
    /// </summary>
    public class SearchFilesResponse
    {
    }
}
