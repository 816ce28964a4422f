/*
 * Wraps a LitJson value so that a missing key, indexing a non-object, or a JSON null gives C# null
 * instead of an exception. Wrap is the one way a LitJson value becomes a wrapper; ToObject and the
 * indexer both go through it.
 */
namespace AlvaNia.Json
{
    /// <summary>
    /// A parsed JSON value (LitJson underneath). A missing key or a JSON null reads as null.
    /// </summary>
    public class JsonData
    {
        private LitJson.JsonData _data;

        private JsonData(LitJson.JsonData data)
        {
            _data = data;
        }

        internal static JsonData Wrap(LitJson.JsonData data)
        {
            return data == null ? null : new JsonData(data);
        }

        public static JsonData ToJsonObject(string json)
        {
            return JsonMapper.ToObject(json);
        }

        public JsonData this[string prop_name]
        {
            get
            {
                // HasKey is false for arrays and scalars, so indexing those also yields null.
                return HasKey(prop_name) ? Wrap(_data[prop_name]) : null;
            }
        }

        public bool HasKey(string key)
        {
            return _data.IsObject && _data.ContainsKey(key);
        }

        public static explicit operator int(JsonData data)
        {
            // A null wrapper from a missing key throws NullReferenceException here, while the
            // string cast returns null.
            return (int)data._data;
        }

        public static explicit operator string(JsonData data)
        {
            return data == null ? null : (string)data._data;
        }

        public override string ToString()
        {
            return _data.ToString();
        }
    }
}
