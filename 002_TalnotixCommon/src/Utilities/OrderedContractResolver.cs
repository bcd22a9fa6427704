/*
 * Sorts each type's serialized properties by resolved name, using the default culture-sensitive
 * string comparison; names keep their declared casing.
 */
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Talnotix.Common.Utilities
{
    public class OrderedContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName).ToList();
        }
    }
}
