using System.Configuration;
using System.Globalization;

namespace Talnotix.Common.Windows
{
    /// <summary>
    /// Reads the application settings (appSettings of the program's config file).
    /// </summary>
    public static class ConfigurationHelper
    {
        /// <summary>
        /// The setting, or null when it is not set.
        /// </summary>
        public static string ReadString(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// The setting as a whole number, or the default when it is not set or not a number.
        /// </summary>
        public static int ReadOrDefault(string key, int defaultValue)
        {
            return int.TryParse(ReadString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }
    }
}
