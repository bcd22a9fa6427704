/*
 * Reads version fields from the version resource of the executing assembly's file on disk.
 */
using System.Diagnostics;
using System.Reflection;


namespace Talnotix.Common.Utilities;

public static class AssemblyHelper
{
    public static string GetFullVersionString()
    {
        return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
    }

    public static int GetRevision()
    {
        // FilePrivatePart is the fourth file version number, e.g. 7 for 1.2.3.7.
        return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FilePrivatePart;
    }
}
