using System;

namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// What a listing holds; the default lists folders and files.
    /// </summary>
    public enum FileSystemEnumerationType
    {
        All,
        FolderOnly,
        FilesOnly
    }

    /// <summary>
    /// The rights of the session on a folder.
    /// </summary>
    [Flags]
    public enum FolderAccess
    {
        None = 0,
        Read = 1,
        Modify = 2,
        Delete = 4
    }

    /// <summary>
    /// The kind of a folder.
    /// </summary>
    public enum FolderType
    {
        Folder,
        Inbox,
        UserHomeDirectory,
        PublicDomainRoot,
        Room,
        DomainSysVol,
        UserToUserCollaborationRoot,
        PrivateDomainRoot,
        RoomsRoot
    }

    /// <summary>
    /// What is done with an edit session.
    /// </summary>
    public enum FileEditSessionAction
    {
        Start,
        Stop
    }
}
