using Talnotix.Core.Contracts.Model.Io;

namespace Talnotix.Core.Contracts.Utilities
{
    public static class FolderAccessExtensions
    {
        /// <summary>
        /// True when every right of <paramref name="flags"/> is granted.
        /// </summary>
        public static bool Has(this FolderAccess access, FolderAccess flags)
        {
            return (access & flags) == flags;
        }
    }
}
