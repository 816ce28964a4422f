/*
 * Wraps one network message made of a command number, a stamp and a MessagePack body. Init turns
 * the body into nested dictionaries, arrays and scalars and keeps it only as a JSON string. The
 * body property parses that string into JsonData on first read and caches the result. isError and
 * errMsg read through that cached object.
 */
using AlvaNia.Net;
using System.Collections.Generic;
using MsgPack;
using AlvaNia.Json;

namespace AlvaNia.Events
{
    public class NetDataEvent : Event
    {
        private JsonData _body;
        private int _stamp;
        private int _cmd;
        public NetDataEvent()
        {

        }
        public string body_str = string.Empty;
        public NetDataEvent Init(int cmd, int stamp, byte[] body)
        {
            // The event type is the command written as four uppercase hex digits, so listeners
            // register under strings like that: cmd 258 gives "0102".
            this.type = cmd.ToString("X4");
            this._cmd = cmd;
            this._stamp = stamp;
            if (body == null)
            {
                // A missing body is stored as "{}", and the cache is cleared so the next read of
                // body parses that string.
                body_str = "{}";
                _body = null;
            }
            else
            {
                MessagePackObject m_body = MsgPackSerializeHelp.Deserialize<MessagePackObject>(body);

                // The as-cast gives null when the top-level MessagePack value is not a map.
                Dictionary<string, object> bodyObj = Convert(m_body) as Dictionary<string, object>;

                body_str = JsonMapper.ToJson(bodyObj);
            }
            return this;
        }

        public int cmd
        {
            get { return _cmd; }
        }

        public int stamp
        {
            get { return _stamp; }
        }

        public JsonData body
        {
            get
            {
                if (_body == null)
                {
                    _body = JsonData.ToJsonObject(body_str);
                }
                return _body;
            }
        }

        public bool isError
        {
            get
            {
                // Reading body first runs the lazy parse, which is why _body can be used directly
                // after that check.
                return body != null ? _body.HasKey("errMsg") : false;
            }
        }

        public string errMsg
        {
            get
            {
                return isError ? _body["errMsg"].ToString() : null;
            }
        }

        /// <summary>
        /// Works recursively: arrays and lists become object[], maps become Dictionary&lt;string,
        /// object&gt; with each key converted by its ToString, and every other value goes through
        /// ToObject.
        /// </summary>
        public object Convert(MessagePackObject ob)
        {
            if (ob.IsArray || ob.IsList)
            {
                IList<MessagePackObject> mList = ob.AsList();
                List<object> list = new List<object>();
                for (int i = 0; i < mList.Count; i++)
                {
                    list.Add(Convert(mList[i]));
                }
                return list.ToArray();

            }
            else if (ob.IsMap || ob.IsDictionary)
            {
                MessagePackObjectDictionary mDictionary = ob.AsDictionary();
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                foreach (var item in mDictionary)
                {
                    // Two keys that give the same string make Dictionary.Add throw.
                    dictionary.Add(item.Key.ToString(), Convert(item.Value));
                }
                return dictionary;
            }
            else // normal types
            {
                return ob.ToObject();
            }
        }

        public override void Clear()
        {
            this.type = null;
            this._body = null;
            this.body_str = null;
        }
    }
}
