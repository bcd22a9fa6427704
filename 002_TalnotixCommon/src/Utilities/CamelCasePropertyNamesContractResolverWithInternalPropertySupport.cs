/*
 * Extends camel-case JSON naming so that deserialization can also set properties whose setter is
 * not public.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Talnotix.Common.Utilities
{
    public class CamelCasePropertyNamesContractResolverWithInternalPropertySupport :
        CamelCasePropertyNamesContractResolver
    {
        [
            SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
                Justification = "Normal library code.")]
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Only members the base resolver marked read-only are revisited; GetSetMethod(true)
            // also returns non-public setters, so any setter makes a property writable, while
            // fields and getter-only properties keep the base result.
            if (!property.Writable)
            {
                var propertyInfo = member as PropertyInfo;
                if (propertyInfo != null)
                {
                    var hasPrivateSetter = propertyInfo.GetSetMethod(true) != null;
                    property.Writable = hasPrivateSetter;
                }
            }
            return property;
        }
    }
}
