namespace Talnotix.Core.Contracts.Model.Search
{
    /// <summary>
    /// Which folders a search looks in; the default sends no filter.
    /// </summary>
    public enum SearchFolderScope
    {
        Default
    }

    /// <summary>
    /// What a search looks at; the default sends no filter.
    /// </summary>
    public enum SearchScope
    {
        Default
    }

    /// <summary>
    /// How found files are sorted; the default sends no filter.
    /// </summary>
    public enum SearchSortType
    {
        Default
    }

    /// <summary>
    /// The sort direction; the default sends no filter.
    /// </summary>
    public enum SearchSortOrder
    {
        Default
    }
}
