namespace AlvaNia.Json
{
    /// <summary>
    /// JSON text to JsonData and back, by LitJson. A null value is the text "null" both ways.
    /// </summary>
    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            if (json.Trim() == "null")
            {
                return null;
            }
            return JsonData.Wrap(LitJson.JsonMapper.ToObject(json));
        }

        public static string ToJson(object obj)
        {
            return obj == null ? "null" : LitJson.JsonMapper.ToJson(obj);
        }
    }
}
