using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Talnotix.Common.Windows.Utils
{
    public static class ByteSize
    {
        private static readonly Regex s_Bandwidth = new Regex(@"^\s*(\d+(?:\.\d+)?)\s*([KMG])bps\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// A bandwidth such as "100Kbps", "10Mbps" or "1Gbps" in kilobits per second; other text throws
        /// <see cref="FormatException"/>.
        /// </summary>
        public static int Parse(string text)
        {
            var match = s_Bandwidth.Match(text ?? string.Empty);
            if (!match.Success)
                throw new FormatException("Not a bandwidth: " + text);
            var factor = char.ToUpperInvariant(match.Groups[2].Value[0]) == 'K' ? 1 : char.ToUpperInvariant(match.Groups[2].Value[0]) == 'M' ? 1000 : 1000000;
            return checked((int)(double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * factor));
        }
    }
}
