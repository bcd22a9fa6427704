using System;
using Talnotix.Tools.DataTransfer;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Talnotix.Tools.DataTransfer.Model;
using Xunit;

namespace Talnotix.Tests.DataTransfer
{
    /// <summary>
    /// The scan of the DataTransfer tool: the disk service walks the sources, the validator judges each folder and
    /// file, as ScanViewModel joins them (a folder with a problem is reported and not descended into).
    /// </summary>
    public class ScanTests
    {
        private readonly string m_Root = TestPaths.NewTempDirectory();

        private sealed class ScanResult
        {
            public readonly List<string> Files = new List<string>();
            public readonly List<(string Path, SourceProblemType Problem)> Problems = new List<(string, SourceProblemType)>();
        }

        private string Create(string relativePath, string content = "data")
        {
            var path = Path.Combine(m_Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private string Relative(string path) => Path.GetRelativePath(m_Root, path);

        private ScanResult Scan(TalnotixValidator validator, string include = ".*", string exclude = "^$", bool useMarkers = false,
            DateTime? newerThan = null, bool includeSubdirectories = true, DiskService disk = null)
        {
            var result = new ScanResult();
            var source = new SourceDirectoryInfo(m_Root) { BaseDirectoryPath = m_Root, IncludeSubdirectories = includeSubdirectories };
            (disk ?? new DiskService(null)).ScanDirectoriesAsync(new IDirectoryInfo[] { source }, include, exclude, (folder, files, folders) =>
            {
                var folderProblem = validator.CheckIfFolderHasProblems(folder, files, folders);
                if (folderProblem.HasValue)
                {
                    result.Problems.Add((Relative(folder.FullName), folderProblem.Value));
                    return false;
                }
                foreach (var file in files)
                {
                    var fileProblem = validator.CheckIfFileHasProblems(file);
                    if (fileProblem.HasValue)
                        result.Problems.Add((Relative(file.FullName), fileProblem.Value));
                    else
                        result.Files.Add(Relative(file.FullName));
                }
                return true;
            }, useMarkers, newerThan, (folder, exception, message) => throw exception, CancellationToken.None).GetAwaiter().GetResult();
            result.Files.Sort(StringComparer.Ordinal);
            return result;
        }

        private static TalnotixValidator Validator() => new TalnotixValidator("Dest", 10L * 1024 * 1024 * 1024);

        [Fact]
        public void ScanFindsFilesByPatternAndFollowsSubfolders()
        {
            Create("a.txt");
            Create("b.doc");
            Create("skip.txt");
            Create("sub/c.txt");
            Create("sub/deeper/d.TXT");

            Assert.Equal(new[] { "a.txt", "sub/c.txt", "sub/deeper/d.TXT" }, Scan(Validator(), @"\.txt$", "^skip").Files);
            Assert.Equal(new[] { "a.txt", "b.doc", "skip.txt" }, Scan(Validator(), includeSubdirectories: false).Files);
            // A folder matching the configured exclusion is left out with all it holds.
            Assert.Equal(new[] { "a.txt", "b.doc", "skip.txt" }, Scan(Validator(), disk: new DiskService("/sub$")).Files);
        }

        [Fact]
        public void ValidatorReportsEachProblemAndSkipsProblemFolders()
        {
            var validator = Validator();
            validator.MaximumFileSize = 5;
            validator.MaximumTotalFilesCount = 5;
            validator.MaximumTotalFoldersCount = 3;
            Create("files/ok.txt", "12345");
            Create("files/large.bin", "123456");
            Create("files/bad.", "1");
            Create("files/a:b", "1");
            Create("files/" + new string('n', 250), "1");
            foreach (var i in Enumerable.Range(1, 6))
                Create("counts/many/" + i, "1");
            foreach (var i in Enumerable.Range(1, 4))
                Directory.CreateDirectory(Path.Combine(m_Root, "counts", "wide", i.ToString()));
            var deep = string.Join("/", Enumerable.Range(1, 31).Select(i => "d"));
            Create(deep + "/inside.txt", "1");

            var result = Scan(validator);

            Assert.Equal(new[] { "files/ok.txt" }, result.Files);
            Assert.Equal(new (string, SourceProblemType)[]
            {
                ("counts/many", SourceProblemType.TooManyFiles),
                ("counts/wide", SourceProblemType.TooManyFolders),
                (deep, SourceProblemType.HierarchyIsTooDeep),
                ("files/a:b", SourceProblemType.InvalidFileName),
                ("files/bad.", SourceProblemType.InvalidFileName),
                ("files/large.bin", SourceProblemType.FileIsTooLarge),
                ("files/" + new string('n', 250), SourceProblemType.LocalPathIsTooLong)
            }, result.Problems.OrderBy(p => p.Path, StringComparer.Ordinal));
            Assert.Equal("The file is larger than 0 GiB.", validator.GetProblemDescription(SourceProblemType.FileIsTooLarge));
        }

        [Fact]
        public void DateFilterKeepsOnlyFilesChangedAfterIt()
        {
            var cutoff = DateTime.UtcNow.AddHours(1);
            Create("old.txt");
            File.SetLastWriteTimeUtc(Create("new.txt"), cutoff.AddHours(1));

            Assert.Equal(new[] { "new.txt" }, Scan(Validator(), newerThan: cutoff).Files);
        }

        [Fact]
        public void MigrationMarkersSkipUnchangedFiles()
        {
            var disk = new DiskService(null);
            var same = Create("sub/same.txt", "same");
            var changed = Create("sub/changed.txt", "before");
            Create("sub/new.txt", "new");
            disk.WriteFolderMigrationMetadata(Path.Combine(m_Root, "sub"));
            disk.WriteFileMigrationMetadata(new SourceFileInfo(same));
            disk.WriteFileMigrationMetadata(new SourceFileInfo(changed));
            File.WriteAllText(changed, "changed later");

            Assert.True(disk.HasValidFolderMigrationMetadata(Path.Combine(m_Root, "sub")));
            Assert.False(disk.HasValidFolderMigrationMetadata(m_Root));
            Assert.Equal(new[] { "sub/changed.txt", "sub/new.txt" }, Scan(Validator(), useMarkers: true, disk: disk).Files);
            // Without markers in use every file goes, and the marker files themselves never do.
            Assert.Equal(new[] { "sub/changed.txt", "sub/new.txt", "sub/same.txt" }, Scan(Validator(), disk: disk).Files);
        }
    }
}
