/*
 * Base event that carries a type string, which dispatchers use as the listener key; Clear sets it
 * back to null.
 */
namespace AlvaNia.Events
{
    public class Event : IClear
    {
        public string type;

        public Event()
        {
            
        }

        public Event(string type)
        {
            this.type = type;
        }

        public static string Event_Def = "event_def";

        public virtual void Clear()
        {
            type = null;
        }
    }
}
