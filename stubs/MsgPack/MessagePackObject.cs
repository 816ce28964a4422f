// Stand-in for MsgPack.Cli's MessagePackObject and MessagePackObjectDictionary. The bytes are made and read by the
// MessagePack package: both types carry [MessagePackFormatter], so MessagePackSerializer.Serialize(value) and
// MessagePackSerializer.Deserialize<MessagePackObject>(bytes) work with the default options.
// Unpacked scalars: nil -> null, integers -> int (long/ulong when larger), floats -> double, str -> string, bin -> byte[].
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using MessagePack;
using MessagePack.Formatters;

namespace MsgPack
{
	[MessagePackFormatter(typeof(MessagePackObjectFormatter))]
	public struct MessagePackObject
	{
		readonly object _value;

		MessagePackObject(object value)
		{
			_value = value;
		}

		public MessagePackObject(MessagePackObjectDictionary value) : this((object)value) { }

		public static implicit operator MessagePackObject(int value)
		{
			return new MessagePackObject(value);
		}

		public static implicit operator MessagePackObject(string value)
		{
			return new MessagePackObject(value);
		}

		public bool IsArray { get { return _value is IList<MessagePackObject>; } }
		public bool IsList { get { return IsArray; } }
		public bool IsMap { get { return _value is MessagePackObjectDictionary; } }
		public bool IsDictionary { get { return IsMap; } }

		public IList<MessagePackObject> AsList()
		{
			// A non-nil value that is not an array throws InvalidCastException in this stub,
			// unlike MsgPack.Cli, which throws InvalidOperationException.
			return (IList<MessagePackObject>)_value;
		}

		public MessagePackObjectDictionary AsDictionary()
		{
			return (MessagePackObjectDictionary)_value;
		}

		public object ToObject()
		{
			return _value;
		}

		public override string ToString()
		{
			return _value == null ? "null" : Convert.ToString(_value, CultureInfo.InvariantCulture);
		}

		public override bool Equals(object obj)
		{
			return obj is MessagePackObject && Equals(_value, ((MessagePackObject)obj)._value);
		}

		public override int GetHashCode()
		{
			return _value == null ? 0 : _value.GetHashCode();
		}

		internal static void Write(ref MessagePackWriter writer, object value)
		{
			if (value == null) { writer.WriteNil(); return; }
			if (value is MessagePackObject) { Write(ref writer, ((MessagePackObject)value)._value); return; }
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean: writer.Write((bool)value); return;
				case TypeCode.String: writer.Write((string)value); return;
				case TypeCode.Single: case TypeCode.Double: writer.Write(Convert.ToDouble(value)); return;
				case TypeCode.UInt64: writer.Write((ulong)value); return;
				case TypeCode.Int32: case TypeCode.Int64: writer.Write(Convert.ToInt64(value)); return;
			}
			if (value is byte[]) { writer.Write((byte[])value); return; }
			MessagePackObjectDictionary map = value as MessagePackObjectDictionary;
			if (map != null)
			{
				writer.WriteMapHeader(map.Count);
				foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in map)
				{
					Write(ref writer, pair.Key._value);
					Write(ref writer, pair.Value._value);
				}
				return;
			}
			IList<MessagePackObject> list = (IList<MessagePackObject>)value;
			writer.WriteArrayHeader(list.Count);
			foreach (MessagePackObject item in list)
			{
				Write(ref writer, item._value);
			}
		}

		internal static MessagePackObject Read(ref MessagePackReader reader)
		{
			switch (reader.NextMessagePackType)
			{
				case MessagePackType.Nil: reader.ReadNil(); return new MessagePackObject();
				case MessagePackType.Boolean: return new MessagePackObject(reader.ReadBoolean());
				case MessagePackType.Float: return new MessagePackObject(reader.ReadDouble());
				case MessagePackType.String: return new MessagePackObject(reader.ReadString());
				case MessagePackType.Binary: return new MessagePackObject(reader.ReadBytes().Value.ToArray());
				case MessagePackType.Integer:
					if (reader.NextCode == MessagePackCode.UInt64)
					{
						ulong u = reader.ReadUInt64();
						return u > long.MaxValue ? new MessagePackObject(u) : Number((long)u);
					}
					return Number(reader.ReadInt64());
				case MessagePackType.Array:
					MessagePackObject[] items = new MessagePackObject[reader.ReadArrayHeader()];
					for (int i = 0; i < items.Length; i++)
					{
						items[i] = Read(ref reader);
					}
					return new MessagePackObject(items);
				case MessagePackType.Map:
					MessagePackObjectDictionary map = new MessagePackObjectDictionary();
					for (int i = reader.ReadMapHeader(); i > 0; i--)
					{
						MessagePackObject key = Read(ref reader);
						map.Add(key, Read(ref reader));
					}
					return new MessagePackObject(map);
				default:
					// An extension value is skipped and reads as nil in this stub, unlike
					// MsgPack.Cli, which keeps it as a MessagePackExtendedTypeObject.
					reader.Skip();
					return new MessagePackObject();
			}
		}

		static MessagePackObject Number(long n)
		{
			return n >= int.MinValue && n <= int.MaxValue ? new MessagePackObject((int)n) : new MessagePackObject(n);
		}
	}

	[MessagePackFormatter(typeof(MessagePackObjectFormatter))]
	public class MessagePackObjectDictionary : Dictionary<MessagePackObject, MessagePackObject>
	{
	}

	public sealed class MessagePackObjectFormatter : IMessagePackFormatter<MessagePackObject>, IMessagePackFormatter<MessagePackObjectDictionary>
	{
		public void Serialize(ref MessagePackWriter writer, MessagePackObject value, MessagePackSerializerOptions options)
		{
			MessagePackObject.Write(ref writer, value);
		}

		public MessagePackObject Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
		{
			return MessagePackObject.Read(ref reader);
		}

		public void Serialize(ref MessagePackWriter writer, MessagePackObjectDictionary value, MessagePackSerializerOptions options)
		{
			MessagePackObject.Write(ref writer, value);
		}

		MessagePackObjectDictionary IMessagePackFormatter<MessagePackObjectDictionary>.Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
		{
			return MessagePackObject.Read(ref reader).AsDictionary();
		}
	}
}
