namespace Talnotix.Core.Contracts
{
    public static class Constants
    {
        /// <summary>
        /// The id of the root folder of the drive.
        /// </summary>
        public const string RootFolderId = "root";
    }
}
