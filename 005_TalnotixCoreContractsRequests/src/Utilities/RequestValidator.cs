using System;
using System.IO;
using System.Linq;

namespace Talnotix.Core.Contracts.Utilities
{
    /// <summary>
    /// The checks of the request classes; each throws <see cref="ArgumentException"/> on a value the Core API refuses.
    /// </summary>
    public static class RequestValidator
    {
        /// <summary>
        /// The longest name of a folder or file.
        /// </summary>
        public const int MaximumNameLength = 255;

        /// <summary>
        /// The longest description.
        /// </summary>
        public const int MaximumDescriptionLength = 1024;

        private static readonly char[] s_InvalidNameChars =
            Enumerable.Range(0, 32).Select(c => (char)c).Concat(new[] { '"', '<', '>', '|', ':', '*', '?', '\\', '/' }).ToArray();

        /// <summary>
        /// The earliest time a file can carry (the start of the Windows file time).
        /// </summary>
        private static readonly DateTime s_EarliestFileTime = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static void ValidateId(string id, string name)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("The " + name + " is empty.", name);
        }

        public static void ValidateFileId(string fileId) => ValidateId(fileId, nameof(fileId));

        public static void ValidateVersionId(string versionId) => ValidateId(versionId, nameof(versionId));

        public static void ValidateFolderId(string folderId) => ValidateId(folderId, nameof(folderId));

        /// <summary>
        /// A file name; null passes where it may be left out.
        /// </summary>
        public static void ValidateFileName(string fileName, bool allowNull)
        {
            if (fileName != null || !allowNull)
                ValidateFileSystemEntryName(fileName);
        }

        /// <summary>
        /// A folder name; null passes where it may be left out.
        /// </summary>
        public static void ValidateFolderName(string folderName, bool allowNull)
        {
            if (folderName != null || !allowNull)
                ValidateFileSystemEntryName(folderName);
        }

        /// <summary>
        /// A name the drive can hold: not empty, at most 255 characters, none that Windows refuses in a name, not "."
        /// or "..", and not ending in a space or a dot.
        /// </summary>
        public static void ValidateFileSystemEntryName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("The name is empty.", nameof(name));
            if (name.Length > MaximumNameLength)
                throw new ArgumentException("The name is longer than " + MaximumNameLength + " characters.", nameof(name));
            if (name.IndexOfAny(s_InvalidNameChars) >= 0)
                throw new ArgumentException("The name holds a character that is not allowed.", nameof(name));
            if (name == "." || name == ".." || name.EndsWith(" ", StringComparison.Ordinal) || name.EndsWith(".", StringComparison.Ordinal))
                throw new ArgumentException("The name may not end in a space or a dot.", nameof(name));
        }

        public static void ValidateFilePosition(long position)
        {
            if (position < 0)
                throw new ArgumentException("The position or length is negative.", nameof(position));
        }

        /// <summary>
        /// Parts are numbered from 1.
        /// </summary>
        public static void ValidatePartNumber(int partNumber)
        {
            if (partNumber < 1)
                throw new ArgumentException("Part numbers start at 1.", nameof(partNumber));
        }

        public static void ValidateStream(Stream stream)
        {
            if (stream == null || !stream.CanRead)
                throw new ArgumentException("The stream is missing or cannot be read.", nameof(stream));
        }

        /// <summary>
        /// A part or log holds at least one byte.
        /// </summary>
        public static void ValidateStreamLength(long streamLength)
        {
            if (streamLength <= 0)
                throw new ArgumentException("The stream is empty.", nameof(streamLength));
        }

        /// <summary>
        /// An MD5 is 16 bytes; none may be given.
        /// </summary>
        public static void ValidateStreamMd5(byte[] streamMd5)
        {
            if (streamMd5 != null && streamMd5.Length != 16)
                throw new ArgumentException("An MD5 checksum has 16 bytes.", nameof(streamMd5));
        }

        public static void ValidateDescription(string description)
        {
            if (description != null && description.Length > MaximumDescriptionLength)
                throw new ArgumentException("The description is longer than " + MaximumDescriptionLength + " characters.", nameof(description));
        }

        /// <summary>
        /// A time a file can carry; DateTime.MinValue stands for "not set" and passes.
        /// </summary>
        public static void ValidateDateTime(DateTime dateTime)
        {
            if (dateTime != DateTime.MinValue && dateTime < s_EarliestFileTime)
                throw new ArgumentException("The time is earlier than 1601.", nameof(dateTime));
        }
    }
}
