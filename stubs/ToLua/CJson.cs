// Stand-in for the lua-cjson module that ToLua opens (OpenCJson): cjson.encode/decode between Lua values and JSON text,
// the JSON work done by Newtonsoft.Json. Arrays are tables with keys 1..n; an empty table encodes as {}; null is cjson.null.
using System;
using System.IO;
using KeraLua;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LuaInterface
{
	static class CJson
	{
		internal static int Encode(IntPtr L)
		{
			Lua l = Lua.FromIntPtr(L);
			StringWriter sw = new StringWriter();
			using (JsonTextWriter w = new JsonTextWriter(sw))
			{
				Write(l, w, 1, 0);
			}
			l.PushString(sw.ToString());
			return 1;
		}

		static void Write(Lua l, JsonWriter w, int index, int depth)
		{
			index = l.AbsIndex(index);
			l.CheckStack(4);
			switch (l.Type(index))
			{
				case LuaType.Nil: case LuaType.LightUserData: w.WriteNull(); return;
				case LuaType.Boolean: w.WriteValue(l.ToBoolean(index)); return;
				case LuaType.String: w.WriteValue(l.ToString(index, false)); return;
				case LuaType.Number:
					double d = l.ToNumber(index);
					// Whole numbers below 1e15 are written as integers. Every other double keeps
					// Newtonsoft's full round-trip digits, so 0.1+0.2 gives 0.30000000000000004.
					// lua-cjson formats numbers with 14 significant digits by default, which gives
					// 0.3.
					if (l.IsInteger(index) || (d == Math.Floor(d) && Math.Abs(d) < 1e15))
					{
						w.WriteValue((long)d);
					}
					else
					{
						w.WriteValue(d);
					}
					return;
				case LuaType.Table:
					if (depth > 1000)
					{
						throw new LuaException("Cannot serialise, excessive nesting (1001)");
					}
					long count = 0, max = 0;
					l.PushNil();
					while (l.Next(index))
					{
						count++;
						max = l.IsInteger(-2) && l.ToInteger(-2) > 0 ? Math.Max(max, l.ToInteger(-2)) : long.MaxValue;
						l.Pop(1);
					}
					// An integer-keyed table with a hole, such as {[1]=x, [3]=y}, fails max ==
					// count and is written as the object {"1":x,"3":y}. lua-cjson by default
					// writes a moderately sparse table like this as an array padded with null:
					// [x,null,y].
					if (count > 0 && max == count)
					{
						w.WriteStartArray();
						for (long i = 1; i <= count; i++)
						{
							l.RawGetInteger(index, i);
							Write(l, w, -1, depth + 1);
							l.Pop(1);
						}
						w.WriteEndArray();
						return;
					}
					w.WriteStartObject();
					l.PushNil();
					while (l.Next(index))
					{
						if (l.Type(-2) != LuaType.String && l.Type(-2) != LuaType.Number)
						{
							throw new LuaException("Cannot serialise " + l.TypeName(-2) + ": table key must be a number or string");
						}
						l.PushCopy(-2);
						w.WritePropertyName(l.ToString(-1, false));
						l.Pop(1);
						Write(l, w, -1, depth + 1);
						l.Pop(1);
					}
					w.WriteEndObject();
					return;
				default:
					throw new LuaException("Cannot serialise " + l.TypeName(index) + ": type not supported");
			}
		}

		internal static int Decode(IntPtr L)
		{
			Lua l = Lua.FromIntPtr(L);
			string text = ToLua.CheckString(L, 1);
			JsonTextReader reader = new JsonTextReader(new StringReader(text ?? "")) { DateParseHandling = DateParseHandling.None };
			Push(l, JToken.ReadFrom(reader));
			return 1;
		}

		static void Push(Lua l, JToken t)
		{
			l.CheckStack(4);
			switch (t.Type)
			{
				case JTokenType.Object:
					l.NewTable();
					foreach (JProperty p in ((JObject)t).Properties())
					{
						Push(l, p.Value);
						l.SetField(-2, p.Name);
					}
					break;
				case JTokenType.Array:
					l.NewTable();
					int i = 0;
					foreach (JToken item in (JArray)t)
					{
						Push(l, item);
						l.RawSetInteger(-2, ++i);
					}
					break;
				case JTokenType.Integer:
					object v = ((JValue)t).Value;
					if (v is long)
					{
						l.PushInteger((long)v);
					}
					else
					{
						l.PushNumber((double)t);
					}
					break;
				case JTokenType.Float: l.PushNumber((double)t); break;
				case JTokenType.Boolean: l.PushBoolean((bool)t); break;
				case JTokenType.String: l.PushString((string)t); break;
				default: l.PushLightUserData(IntPtr.Zero); break;
			}
		}
	}
}
