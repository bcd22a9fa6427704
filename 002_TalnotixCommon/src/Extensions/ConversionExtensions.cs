using System;
using System.Text;
using Newtonsoft.Json;

namespace Talnotix.Common.Extensions
{
    /// <summary>
    /// Conversions between text, bytes, Base64 and JSON.
    /// </summary>
    public static class ConversionExtensions
    {
        public static byte[] ToUtf8(this string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static string ToUtf8String(this byte[] value)
        {
            return Encoding.UTF8.GetString(value);
        }

        public static string ToBase64(this byte[] value)
        {
            return Convert.ToBase64String(value);
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes of the text.
        /// </summary>
        public static string ToBase64(this string value)
        {
            return value.ToUtf8().ToBase64();
        }

        public static byte[] FromBase64(this string value)
        {
            return Convert.FromBase64String(value);
        }

        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static T FromJson<T>(this string json, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        /// <summary>
        /// Doubles each occurrence of the quote in the text, so that it can stand between two such quotes.
        /// </summary>
        public static string Quote(this string value, string quote)
        {
            return value?.Replace(quote, quote + quote);
        }

        /// <summary>
        /// The number of bytes in gibibytes.
        /// </summary>
        public static double ToGiB(this long bytes)
        {
            return bytes / (1024d * 1024d * 1024d);
        }
    }
}
