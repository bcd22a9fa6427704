using System.IO;
using System.Linq;
using System.Reflection;

namespace Talnotix.Tests
{
    /// <summary>Where the repository and the build output of the programs under test are.</summary>
    internal static class TestPaths
    {
        private static string Metadata(string key)
        {
            return typeof(TestPaths).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        }

        public static string RepositoryRoot => Metadata("RepositoryRoot");

        public static string Output(string part, string framework)
        {
            return Path.Combine(RepositoryRoot, part, "bin", Metadata("Configuration"), framework);
        }

        public static string NewTempDirectory()
        {
            var path = Path.Combine(Path.GetTempPath(), "talnotix-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
