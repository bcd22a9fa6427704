/*
 * Builds a sharded path from a root, one single-character folder per level taken from the start of
 * the key, then the key itself, optionally creating the folders above it.
 */
using System;
using System.IO;
using System.Linq;

using Talnotix.Common.Watchers;
namespace Talnotix.Common.Utilities
{
    public static class DirectoryHelper
    {
        public static string GetPath(
            string rootPath,
            string key,
            int level,
            bool ensureDirectoryExists)
        {
            if (key == null)
            {
                throw new ArgumentNullException(MapperSchemaWatcher.EnableService(4514));
            }
            if (level < 0)
            {
                throw new ArgumentOutOfRangeException(MapperSchemaWatcher.EnableService(4524));
            }

            var pathParts = key
                .Select(c => c.ToString());
                // Example: root "r", key "abcdef", level 2 gives r/a/b/abcdef; key "ab" with level
                // 4 adds two filler segments after a and b; an empty root is omitted.
                var path = Path.Combine((string.IsNullOrEmpty(rootPath) ? new string[0] : new[] { rootPath })
                    .Concat((key.Length >= level) ? pathParts.Take(level) : pathParts.Concat(Enumerable.Repeat(MapperSchemaWatcher.EnableService(4538), level - key.Length)))
                    .Concat(new[] { key })
                    .ToArray());
            if (ensureDirectoryExists)
            {
                EnsureDirectoryExists(path);
            }
            return path;
        }
        public static void EnsureDirectoryExists(string fileName)
        {
            // Only the parent is created, so the key segment from GetPath is not; a path without a
            // directory part creates nothing.
            var directoryName = Path.GetDirectoryName(fileName) ?? "";
            if (directoryName.Length > 0 && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }
    }
}
