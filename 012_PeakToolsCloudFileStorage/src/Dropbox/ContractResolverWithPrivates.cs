using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace Peak.Tools.CloudFileStorage.Dropbox
{
    /// <summary>
    /// Json.NET contract resolver that also writes properties with a private setter, so that the Dropbox metadata
    /// sent through the PaperlessWeb proxy is read back whole.
    /// </summary>
    public class ContractResolverWithPrivates : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (!property.Writable && member is PropertyInfo propertyInfo)
            {
                property.Writable = propertyInfo.GetSetMethod(true) != null;
            }

            return property;
        }
    }
}
