/*
 * Maps a remote path to a folder id, given the local and remote root paths.
 */
namespace Talnotix.Tools.DataTransfer
{
    interface IFolderIdMap
    {
        string GetFolderId(string remotePath, string localRoot, string remoteRoot, System.Threading.CancellationToken cancellationToken);
    }
}
