// Stand-in for the JsonNet.PrivateSettersContractResolvers package, which no registry here serves.
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonNet.PrivateSettersContractResolvers
{
	// a Newtonsoft resolver that also writes properties with private setters
	public class PrivateSetterContractResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			if (!property.Writable && member is PropertyInfo info)
			{
				property.Writable = info.GetSetMethod(true) != null;
			}
			return property;
		}
	}
}
