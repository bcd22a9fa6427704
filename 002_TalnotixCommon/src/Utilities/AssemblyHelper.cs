using System.Diagnostics;
using System.Reflection;


namespace Talnotix.Common.Utilities;

public static class AssemblyHelper
{
    public static string GetFullVersionString()
    {
        // The version comes from the file that holds this assembly, not from the running
        // executable.
        return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
    }

    public static int GetRevision()
    {
        // Despite the method name, this returns the build part of the file version.
        return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileBuildPart;
    }
}
