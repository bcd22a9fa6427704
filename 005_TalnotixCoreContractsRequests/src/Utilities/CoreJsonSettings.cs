using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talnotix.Common.Utilities;
using Talnotix.Core.Contracts.Model.Io;

namespace Talnotix.Core.Contracts.Utilities
{
    /// <summary>
    /// The JSON settings of the Core API: the common REST settings, reading an <see cref="IFileSystemEntry"/> as a
    /// folder when its attributes hold Directory and as a file otherwise.
    /// </summary>
    public static class CoreJsonSettings
    {
        public static readonly JsonSerializerSettings RestSettings = CreateRestSettings();

        private static JsonSerializerSettings CreateRestSettings()
        {
            var settings = JsonHelper.CloneJsonSerializerSettings(JsonHelper.RestSettings);
            settings.Converters.Add(new FileSystemEntryConverter());
            return settings;
        }

        private sealed class FileSystemEntryConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(IFileSystemEntry);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                var json = JObject.Load(reader);
                var attributes = json.GetValue("attributes", StringComparison.OrdinalIgnoreCase)?.ToObject<FileAttributes>(serializer) ?? 0;
                var entry = (attributes & FileAttributes.Directory) != 0 ? (IFileSystemEntry)new FolderEntry() : new FileEntry();
                serializer.Populate(json.CreateReader(), entry);
                return entry;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
