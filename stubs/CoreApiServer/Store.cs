// Stand-in for the cloud Core API (stubs/CoreApiServer): the in-memory drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Talnotix.Core.Contracts;
using Talnotix.Core.Contracts.Model.Io;

namespace Talnotix.Stubs.CoreApiServer
{
    public sealed class Store
    {
        public sealed class Folder
        {
            public string Id, ParentId, Name;
        }

        public sealed class Version
        {
            public string VersionId;
            public byte[] Content;
        }

        public sealed class File
        {
            public string Id, ParentId, Name;
            public readonly List<Version> Versions = new List<Version>();
        }

        /// <summary>
        /// An upload in parts: the new file's parent and name, or the file of the new version.
        /// </summary>
        public sealed class UploadSession
        {
            public string ParentId, FileId, ParentVersionId, Name;
            public long FileSize;
            public readonly SortedDictionary<int, byte[]> Parts = new SortedDictionary<int, byte[]>();
        }

        public readonly object SyncRoot = new object();
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> ReadOnlyPaths = new List<string>();
        public readonly Dictionary<string, Folder> Folders = new Dictionary<string, Folder>();
        public readonly Dictionary<string, File> Files = new Dictionary<string, File>();
        public readonly Dictionary<string, UploadSession> UploadSessions = new Dictionary<string, UploadSession>();
        public long MaximumFileSize = 10L * 1024 * 1024 * 1024;
        public string IgnoreFileNamePattern = @"^(desktop\.ini|thumbs\.db|~\$.*)$";

        public Store()
        {
            Folders[Constants.RootFolderId] = new Folder { Id = Constants.RootFolderId, Name = string.Empty };
        }

        /// <summary>
        /// Ids are hex GUIDs, so no id holds a route token ("s" and digits).
        /// </summary>
        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Copies a local folder tree into the root folder.
        /// </summary>
        public void Import(string directory, string parentId = Constants.RootFolderId)
        {
            foreach (var sub in Directory.GetDirectories(directory))
                Import(sub, AddFolder(parentId, Path.GetFileName(sub)).Id);
            foreach (var file in Directory.GetFiles(directory))
                AddFile(parentId, Path.GetFileName(file), System.IO.File.ReadAllBytes(file));
        }

        public bool NameTaken(string parentId, string name)
        {
            return Folders.Values.Any(f => f.ParentId == parentId && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                || Files.Values.Any(f => f.ParentId == parentId && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public Folder AddFolder(string parentId, string name)
        {
            var folder = new Folder { Id = NewId(), ParentId = parentId, Name = name };
            Folders[folder.Id] = folder;
            return folder;
        }

        public File AddFile(string parentId, string name, byte[] content)
        {
            var file = new File { Id = NewId(), ParentId = parentId, Name = name };
            AddVersion(file, content);
            Files[file.Id] = file;
            return file;
        }

        public void AddVersion(File file, byte[] content)
        {
            file.Versions.Add(new Version { VersionId = NewId(), Content = content });
        }

        /// <summary>
        /// The cloud path of a folder: its names from the root, each after a "/".
        /// </summary>
        public string PathOf(Folder folder)
        {
            var names = new List<string>();
            for (; folder.ParentId != null; folder = Folders[folder.ParentId])
                names.Insert(0, folder.Name);
            return "/" + string.Join("/", names);
        }

        /// <summary>
        /// Folders under a read-only path may be read only; all others may also be changed and deleted.
        /// </summary>
        public FolderAccess AccessOf(Folder folder)
        {
            var path = PathOf(folder);
            return ReadOnlyPaths.Any(p => path == p || path.StartsWith(p.TrimEnd('/') + "/", StringComparison.Ordinal))
                ? FolderAccess.Read
                : FolderAccess.Read | FolderAccess.Modify | FolderAccess.Delete;
        }

        public FolderEntry ToEntry(Folder folder)
        {
            return new FolderEntry { Id = folder.Id, Name = folder.Name, Path = PathOf(folder), Access = AccessOf(folder) };
        }

        public FileEntry ToEntry(File file)
        {
            return new FileEntry { Id = file.Id, Name = file.Name, Attributes = FileAttributes.Normal, CurrentVersion = new FileVersion { VersionId = file.Versions.Last().VersionId } };
        }

        public static byte[] Md5(byte[] content)
        {
            return MD5.HashData(content);
        }
    }
}
