using MessagePack;

namespace AlvaNia.Net
{
    /// <summary>
    /// Message bodies to and from msgpack bytes (MessagePackObject, MessagePackObjectDictionary).
    /// </summary>
    public static class MsgPackSerializeHelp
    {
        public static byte[] Serialize<T>(T obj)
        {
            return MessagePackSerializer.Serialize(obj);
        }

        public static T Deserialize<T>(byte[] data)
        {
            return MessagePackSerializer.Deserialize<T>(data);
        }
    }
}
