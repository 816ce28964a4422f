/*
 * Connection status event whose static strings name the connect, reconnect, fail, timeout and
 * disconnect types. Each Init sets the type and returns the same instance. Only the two-argument
 * form writes message; the single-argument form leaves any earlier message in place.
 */
namespace AlvaNia.Events
{
    public class NetStatusEvent : Event
    {
        public static string EVENT_CONNECTION_SUCCEED = "event_connection_succeed";

        public static string EVENT_RECONNECTION_SUCCEED = "event_reconnection_succeed";
        public static string EVENT_CONNECTION_FAIL = "event_connection_fail";
        public static string EVENT_CONNECTION_TIMEOUT = "event_connection_timeout";
        public static string EVENT_DISCONNECT = "event_disconnect";

        public string message;

        public NetStatusEvent()
        {

        }

        public NetStatusEvent Init(string type)
        {
            this.type = type;
            return this;
        }

        public NetStatusEvent Init(string type, string msg)
        {
            this.type = type;
            this.message = msg;
            return this;
        }
    }
}
