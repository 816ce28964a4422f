// Stand-in for JsonFx's JsonReader/JsonWriter over Newtonsoft.Json. Like JsonFx, the writer leaves out read-only properties.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value);
		}
	}

	public class JsonWriter
	{
		static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { ContractResolver = new WritableOnly() };

		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, _settings);
		}

		sealed class WritableOnly : DefaultContractResolver
		{
			protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
			{
				return base.CreateProperties(type, memberSerialization).Where(p => p.Writable).ToList();
			}
		}
	}
}
