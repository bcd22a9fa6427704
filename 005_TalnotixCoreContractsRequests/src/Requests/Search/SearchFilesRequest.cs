using System;
using Talnotix.Core.Contracts.Model.Search;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Search
{
    public class SearchFilesRequest
    {
        public string Keyword { get; set; }

        public SearchFolderScope FolderScope { get; set; }

        public SearchScope Scope { get; set; }

        public SearchSortType SortType { get; set; }

        public SearchSortOrder SortOrder { get; set; }

        public int? Skip { get; set; }

        public int? Take { get; set; }

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(Keyword))
                throw new ArgumentException("The keyword is empty.", nameof(Keyword));
        }
    }
}
