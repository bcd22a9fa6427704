/*
 * Sets the ISO date converter to a caller-chosen pattern; the constants give second or millisecond
 * precision, each ending in a literal Z.
 */
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;

namespace Talnotix.Common.Utilities
{
    public class JsonDateTimeConverter : IsoDateTimeConverter
    {
        public const string Iso8601SecondFormat = "yyyy-MM-ddTHH:mm:ssZ";
        public const string Iso8601MillisecondFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        public JsonDateTimeConverter(string dateTimeFormat)
        {
            DateTimeFormat = dateTimeFormat;
        }
    }
}
