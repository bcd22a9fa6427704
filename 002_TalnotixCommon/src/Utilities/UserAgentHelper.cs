/*
 * Builds user-agent strings for several client kinds and parses them back into their parts. A
 * machine suffix holding OS version, bitness, installed UI culture, .NET version and current
 * culture is computed once when the class is first used and embedded in every generated string
 * except GenerateTalnotixSystemUserAgent. Most generators write "osPart;suffix;Drive;component",
 * which ParseUserAgent splits with one regex into app, system fields and component;
 * ParseSimpleUserAgent takes only the leading name/version token. Both parsers report success
 * through their return value and leave outputs null on failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Talnotix.Common.Utilities
{
    public class UserAgentHelper
    {
        /// <summary>
        /// Computed at type initialization, so a later culture change is not reflected.
        /// </summary>
        private static readonly string _osSuffix = GenerateOsSuffix();

        /// <summary>
        /// Groups: 1 is the app name up to the first '/', 2 the version up to the first ';', 3 the
        /// system fields after an optional "Windows NT " prefix, 4 the component text after
        /// ";Drive;" or ";Drive/" when present; group 3 is lazy so it stops at that marker.
        /// </summary>
        private static readonly Regex _userAgentRegex =
            new Regex(@"^\s*([^/;]+)/([^;]+);\s*(?:Windows NT\s*)?(.*?)(?:;\s*Drive[;/]\s*(.*))?\s*$",
                RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches only a leading name/version pair without whitespace or ';', e.g. "Mozilla/5.0
        /// (X11)" gives "Mozilla" and "5.0".
        /// </summary>
        private static readonly Regex _simpleUserAgentRegex =
            new Regex(@"^\s*([^/;\s]+)/([^;\s]+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Maps NT version numbers to display names for parsing; any other value, such as "6.0" or
        /// a non-Windows description, is returned as is.
        /// </summary>
        private static readonly Dictionary<string, string> _windowsVersionNames = new Dictionary<string, string>
        {
            {"6.2", "Windows 8"},
            {"6.3", "Windows 8.1"},
            {"5.2", "Windows 2003"},
            {"5.1", "Windows XP"},
            {"6.1", "Windows 7"}
        };

        /// <summary>
        /// Yields five ';'-separated fields, or six when the .NET part carries an NDP entry.
        /// Bitness is x64 for a 64-bit process on a 64-bit OS, "Wow6432Node" for a 32-bit process
        /// there, and x86 on a 32-bit OS.
        /// </summary>
        public static string GenerateOsSuffix()
        {
            return GetOsVersion() + ";" +
                (Environment.Is64BitOperatingSystem ? (Environment.Is64BitProcess ? "x64" : "Wow6432Node") : "x86") +
                ";" + CultureInfo.InstalledUICulture.Name + ";" + GetDotNetVersion() + ";" + CultureInfo.CurrentCulture.Name;
        }

        private static string GetOsVersion()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return RuntimeInformation.OSDescription;
            }
            return string.Format("Windows NT {0}.{1}", Environment.OSVersion.Version.Major,
                Environment.OSVersion.Version.Minor);
        }

        /// <summary>
        /// On Windows with the v4 Full key present the result is "CLR &lt;Version&gt;;NDP
        /// &lt;Release&gt;.0", whose inner ';' ParseUserAgent rejoins; a missing Release value
        /// leaves "NDP .0". Elsewhere, or without the key, it is "CLR " plus the runtime version.
        /// </summary>
        private static string GetDotNetVersion()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (
                    var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0\Full", false))
                {
                    if (key != null)
                    {
                        var version = key.GetValue("Version") as string;
                        var releaseVersion = (key.GetValue("Release") as int?).ToString();
                        return "CLR " + version + ";NDP " + releaseVersion + ".0";
                    }
                }
            }
            return "CLR " + Environment.Version?.ToString();
        }

        /// <summary>
        /// Puts the version straight after "Drive/", so ParseUserAgent finds no name separator and
        /// returns the version text as componentName with a null componentVersion.
        /// </summary>
        public static string GenerateDriveUIUserAgent(int majorVersion, int minorVersion, string componentVersion)
        {
            return GetDriveOsPart(majorVersion, minorVersion) + ";" + _osSuffix + ";Drive/" + componentVersion;
        }

        public static string GenerateDriveUserAgent(int majorVersion, int minorVersion, string componentVersion)
        {
            return GetDriveOsPart(majorVersion, minorVersion) + ";" + _osSuffix + ";Drive;" +
                   GetDriveComponent(componentVersion);
        }

        public static string GenerateDataTransferUserAgent(int majorVersion, int minorVersion, string componentVersion)
        {
            return GetDataTransferOsPart(majorVersion, minorVersion) + ";" + _osSuffix + ";Drive;" +
                   GetDataTransferComponent(componentVersion);
        }

        /// <summary>
        /// The component becomes "ADSyncProvisioning/1.0.&lt;componentVersion&gt;", which parses
        /// back under the name ADSyncProvisioning.
        /// </summary>
        public static string GenerateAdSyncUserAgent(int majorVersion, int minorVersion, string componentVersion)
        {
            return GetAdSyncOsPart(majorVersion, minorVersion) + ";" + _osSuffix + ";Drive;" + GetAdSyncComponent(componentVersion);
        }

        public static string GenerateDriveIntegratedSsoWebBrowserUserAgent(int majorVersion, int minorVersion, string componentVersion)
        {
            return GenerateSsoWebBrowserUserAgent(GetDriveOsPart(majorVersion, minorVersion), GetDriveComponent(componentVersion));
        }

        public static string GenerateDataTransferIntegratedSsoWebBrowserUserAgent(int majorVersion, int minorVersion, string componentVersion)
        {
            return GenerateSsoWebBrowserUserAgent(GetDataTransferOsPart(majorVersion, minorVersion), GetDataTransferComponent(componentVersion));
        }

        /// <summary>
        /// A blank or whitespace-only component name adds nothing.
        /// </summary>
        public static string GenerateTalnotixSystemUserAgent(int majorVersion, int minorVersion,
            string componentName = null)
        {
            // With a component name the result ends in a bare slash, e.g. "Talnotix/3.2;Sync/".
            return string.Format("{0}/{1}.{2}", "Talnotix", majorVersion, minorVersion) +
                   (string.IsNullOrWhiteSpace(componentName) ? "" : ";" + componentName + "/");
        }

        private static string GetDriveOsPart(int majorVersion, int minorVersion)
        {
            return string.Format("{0}/{1}.{2}", "Windows", majorVersion, minorVersion);
        }

        private static string GetDataTransferOsPart(int majorVersion, int minorVersion)
        {
            return string.Format("{0}/{1}.{2}", "windows", majorVersion, minorVersion);
        }

        private static string GetAdSyncOsPart(int majorVersion, int minorVersion)
        {
            return string.Format("{0}/{1}.{2}", "WindowsNT", majorVersion, minorVersion);
        }

        private static string GetDriveComponent(string componentVersion)
        {
            return "clr=" + componentVersion;
        }

        private static string GetDataTransferComponent(string componentVersion)
        {
            return "clr/" + componentVersion;
        }

        private static string GetAdSyncComponent(string componentVersion)
        {
            return "ADSyncProvisioning/1.0." +
                   componentVersion;
        }

        /// <summary>
        /// Starts with a token that has no '/', so neither parse method matches strings built here.
        /// </summary>
        private static string GenerateSsoWebBrowserUserAgent(string osPart, string componentPart)
        {
            return "Talnotix.SystemForWindows;" + _osSuffix + ";" + osPart + ";" + componentPart;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool ParseSimpleUserAgent(string userAgent, out string appName)
        {
            // Null, empty or whitespace input and a failed match all give false with appName null.
            if (!string.IsNullOrWhiteSpace(userAgent))
            {
                try
                {
                    var match = _simpleUserAgentRegex.Match(userAgent);
                    if (match.Success)
                    {
                        appName = match.Groups[1].Value + "/" + match.Groups[2].Value;
                        return true;
                    }
                }
                catch
                {
                }
            }
            appName = null;
            return false;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool ParseUserAgent(string userAgent, out string osVersion, out string osBits,
            out string osCultureName, out string appName, out string componentName, out string componentVersion,
            out string dotNetVersion, out string cultureName)
        {
            if (!string.IsNullOrWhiteSpace(userAgent))
            {
                // Needs at least "name/version;" at the start; the Drive component is optional.
                var match = _userAgentRegex.Match(userAgent);
                if (match.Success)
                {
                    try
                    {
                        appName = match.Groups[1].Value + "/" + match.Groups[2].Value;
                        // For the Drive example, group 3 splits into trimmed fields [6.1, x64, <ui
                        // culture>, CLR ..., NDP ..., <culture>]; fewer than three fields throws
                        // at the third read, and the catch turns that into a false result.
                        var systemInfos =
                            match.Groups[3].Value.Split(';')
                                .Select(info => info.Trim())
                                .ToArray();
                        var i = 0;
                        var osVersionString = systemInfos[i++];
                        // With the Drive example, "6.1" becomes "Windows 7".
                        if (!_windowsVersionNames.TryGetValue(osVersionString, out osVersion))
                        {
                            osVersion = osVersionString;
                        }
                        osBits = systemInfos[i++];
                        osCultureName = systemInfos[i++];
                        // The .NET and culture fields are optional and become null when absent;
                        // e.g. "App/1.0;6.1;x64;de-DE" yields null for both.
                        dotNetVersion = systemInfos.Length > i ? systemInfos[i++] : null;
                        // The .NET part built on Windows carries a second "NDP" field.
                        if (systemInfos.Length > i && systemInfos[i].StartsWith("NDP ", StringComparison.Ordinal))
                            dotNetVersion += ";" + systemInfos[i++];
                        cultureName = systemInfos.Length > i ? systemInfos[i] : null;
                        // Trim also turns whitespace-only component text into empty, which counts
                        // as no component.
                        componentName = match.Groups[4].Value.Trim();
                        if (string.IsNullOrEmpty(componentName))
                        {
                            componentName = null;
                            componentVersion = null;
                        }
                        else
                        {
                            // The component is "name/version", or "name=version" as GenerateDriveUserAgent writes it.
                            var index = componentName.IndexOfAny(new[] { '/', '=' });
                            if (index > 0)
                            {
                                var componentVersionString = componentName.Substring(index + 1);
                                componentName = componentName.Substring(0, index);
                                var lastDotIndex = componentVersionString.LastIndexOf('.');
                                componentVersion = lastDotIndex >= 0 && componentVersionString.Length - lastDotIndex > 6
                                    ? componentVersionString.Substring(0, lastDotIndex)
                                    : componentVersionString;
                            }
                            else
                            {
                                componentVersion = null;
                            }
                        }
                        return true;
                    }
                    catch
                    {
                    }
                }
            }
            // Every out parameter must be assigned before returning, and this also clears values a
            // failed parse had already set.
            cultureName =
                osVersion =
                    osBits =
                        osCultureName =
                            appName = componentName = componentVersion = dotNetVersion = osVersion = null;
            return false;
        }
    }
}
