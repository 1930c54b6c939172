using System.Collections.Concurrent;
using System.Reflection;
using ApiMsg;

namespace GALLANIX.MQ.Base
{
    /// <summary>
    /// The text of a subscription type: the first declared name of its value (JOBS, not JOB).
    /// </summary>
    public class QEnumCache
    {
        private readonly ConcurrentDictionary<SubscriptionType, string> names = new ConcurrentDictionary<SubscriptionType, string>();

        private QEnumCache()
        {
        }

        public static QEnumCache Instance { get; } = new QEnumCache();

        public string GetStringForType(SubscriptionType type)
        {
            return names.GetOrAdd(type, FirstName);
        }

        private static string FirstName(SubscriptionType type)
        {
            // GetFields returns the members in the order they are declared.
            foreach (FieldInfo field in typeof(SubscriptionType).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (type.Equals(field.GetValue(null)))
                {
                    return field.Name;
                }
            }
            return type.ToString();
        }
    }
}
