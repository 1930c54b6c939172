// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using System.Collections.Generic;

namespace Apache.NMS.Util
{
    /// <summary>
    /// Message properties by name. A missing name reads as null.
    /// </summary>
    public class PrimitiveMap : IPrimitiveMap
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                object value;
                return values.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                values[key] = value;
            }
        }

        public ICollection<string> Keys => values.Keys;
    }
}
