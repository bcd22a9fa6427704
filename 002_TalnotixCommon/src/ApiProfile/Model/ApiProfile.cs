using System;

namespace Talnotix.Common.ApiProfile.Model
{
    /// <summary>
    /// The common part of an API profile (.rest): which profile it is, and its settings.
    /// </summary>
    public class ApiProfile
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime? Modified { get; set; }

        public long? Revision { get; set; }

        public ApiProfileSettings Settings { get; set; }
    }

    /// <summary>
    /// The settings of a profile.
    /// </summary>
    public class ApiProfileSettings
    {
        public bool? ForceWebBasedSso { get; set; }

        public ProxyCredentials Proxy { get; set; }
    }
}
