/*
 * Builds the shared Json.NET settings used for REST payloads and offers helpers around them. One
 * private factory produces the base settings, and three static fields expose variants of it:
 * indented, compact, and compact with name-sorted properties. Each variant is a separate object,
 * so changing one leaves the others alone, but every caller shares each variant;
 * CloneJsonSerializerSettings gives a copy that can be changed locally. A request extension asks
 * the server for verbose OData JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Talnotix.Common.Utilities
{
    public static class JsonHelper
    {
        /// <summary>
        /// Static fields initialize in the order written, and reading .Value in the public fields
        /// builds the settings at type initialization; each Lazy field must stay above the public
        /// field that reads it, or .Value is called on null.
        /// </summary>
        private static readonly Lazy<JsonSerializerSettings> _indentedRestSettings =
            new Lazy<JsonSerializerSettings>(() =>
            {
                var settings = JsonHelper.CreateRestSettings();
                settings.Formatting = Formatting.Indented;
                return settings;
            });

        public static readonly JsonSerializerSettings IndentedRestSettings = _indentedRestSettings.Value;

        private static readonly Lazy<JsonSerializerSettings> _restSettings = new Lazy<JsonSerializerSettings>(
            () =>
            {
                var settings = JsonHelper.CreateRestSettings();
                settings.Formatting = Formatting.None;
                return settings;
            });

        public static readonly JsonSerializerSettings RestSettings = _restSettings.Value;

        private static readonly Lazy<JsonSerializerSettings> _orderedRestSettings = new Lazy<JsonSerializerSettings>(
            () =>
            {
                var settings = JsonHelper.CreateRestSettings();
                settings.Formatting = Formatting.None;
                // Replaces the camel-case resolver: OrderedContractResolver derives from
                // DefaultContractResolver, so these settings write property names as declared,
                // sorted by name.
                settings.ContractResolver = new OrderedContractResolver();
                return settings;
            });

        public static readonly JsonSerializerSettings RestSettingsWithOrderedSerialization =
            _orderedRestSettings.Value;

        public const string VerboseJsonFormat = "application/json;odata=verbose";

        /// <summary>
        /// Each call returns a new instance: enums written as their names, nulls omitted, dates
        /// converted to UTC and written with milliseconds, and types with only a non-public
        /// parameterless constructor can still be created.
        /// </summary>
        private static JsonSerializerSettings CreateRestSettings()
        {
            return new JsonSerializerSettings
            {
                Converters =
                {
                    new StringEnumConverter()
                },
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                NullValueHandling = NullValueHandling.Ignore,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ"
            };
        }

        /// <summary>
        /// Copies each listed setting; Converters gets a new list, so adding a converter to the
        /// copy leaves the source unchanged, while the contract resolver, binder, error handler and
        /// other objects are shared by reference.
        /// </summary>
        public static JsonSerializerSettings CloneJsonSerializerSettings(JsonSerializerSettings settings)
        {
            return new JsonSerializerSettings
            {
                Binder = settings.Binder,
                CheckAdditionalContent = settings.CheckAdditionalContent,
                ConstructorHandling = settings.ConstructorHandling,
                Context = settings.Context,
                ContractResolver = settings.ContractResolver,
                Culture = settings.Culture,
                DateFormatHandling = settings.DateFormatHandling,
                DateFormatString = settings.DateFormatString,
                DateParseHandling = settings.DateParseHandling,
                DateTimeZoneHandling = settings.DateTimeZoneHandling,
                DefaultValueHandling = settings.DefaultValueHandling,
                FloatFormatHandling = settings.FloatFormatHandling,
                FloatParseHandling = settings.FloatParseHandling,
                Formatting = settings.Formatting,
                MaxDepth = settings.MaxDepth,
                MetadataPropertyHandling = settings.MetadataPropertyHandling,
                MissingMemberHandling = settings.MissingMemberHandling,
                NullValueHandling = settings.NullValueHandling,
                ObjectCreationHandling = settings.ObjectCreationHandling,
                PreserveReferencesHandling = settings.PreserveReferencesHandling,
                ReferenceLoopHandling = settings.ReferenceLoopHandling,
                ReferenceResolverProvider = settings.ReferenceResolverProvider,
                StringEscapeHandling = settings.StringEscapeHandling,
                TypeNameAssemblyFormat = settings.TypeNameAssemblyFormat,
                TypeNameHandling = settings.TypeNameHandling,
                Converters = new List<JsonConverter>(settings.Converters),
                EqualityComparer = settings.EqualityComparer,
                Error = settings.Error,
                TraceWriter = settings.TraceWriter
            };
        }

        /// <summary>
        /// Extension method returning the same message for chaining; Headers.Add appends, so
        /// calling it twice sends the value twice.
        /// </summary>
        public static HttpRequestMessage AcceptVerboseJson(this HttpRequestMessage message)
        {
            message.Headers.Add("Accept", VerboseJsonFormat);
            return message;
        }
    }
}
