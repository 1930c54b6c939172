using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace XmlManagedMsg
{
    /// <summary>
    /// One public field or property of a message class, as the encoder and decoder see it.
    /// A bool member named is&lt;Name&gt;Set is the flag of member Name: it is not a member here,
    /// and Name is left out of the XML while its flag is false.
    /// </summary>
    internal sealed class XmlMessageMember
    {
        private static readonly ConcurrentDictionary<Type, List<XmlMessageMember>> membersByType = new ConcurrentDictionary<Type, List<XmlMessageMember>>();

        private readonly PropertyInfo memberProperty;
        private readonly FieldInfo memberField;
        private readonly XmlMessageMember flag;

        private XmlMessageMember(MemberInfo member, XmlMessageMember flag)
        {
            memberProperty = member as PropertyInfo;
            memberField = member as FieldInfo;
            this.flag = flag;
            Name = member.Name;
            Type = memberProperty != null ? memberProperty.PropertyType : memberField.FieldType;
        }

        public string Name { get; }

        public Type Type { get; }

        public bool CanRead
        {
            get { return memberField != null || memberProperty.GetGetMethod() != null; }
        }

        public bool CanWrite
        {
            get { return memberField != null ? !memberField.IsInitOnly : memberProperty.GetSetMethod() != null; }
        }

        public object GetValue(object obj)
        {
            return memberProperty != null ? memberProperty.GetValue(obj) : memberField.GetValue(obj);
        }

        public void SetValue(object obj, object value)
        {
            if (memberProperty != null)
            {
                memberProperty.SetValue(obj, value);
            }
            else
            {
                memberField.SetValue(obj, value);
            }
        }

        /// <summary>
        /// False when the member has a flag that says it was never set.
        /// </summary>
        public bool IsSet(object obj)
        {
            return flag == null || !flag.CanRead || (bool)flag.GetValue(obj);
        }

        /// <summary>
        /// The public instance fields and properties of the type, inherited ones included,
        /// without indexers and without the is&lt;Name&gt;Set flags; found once per type.
        /// </summary>
        public static List<XmlMessageMember> GetMembers(Type type)
        {
            return membersByType.GetOrAdd(type, FindMembers);
        }

        private static List<XmlMessageMember> FindMembers(Type type)
        {
            var all = new Dictionary<string, MemberInfo>();
            IEnumerable<MemberInfo> found = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Cast<MemberInfo>()
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance));
            foreach (MemberInfo member in found)
            {
                // A member hidden with 'new' appears twice; the derived one comes first.
                if (!all.ContainsKey(member.Name))
                {
                    all.Add(member.Name, member);
                }
            }

            var members = new List<XmlMessageMember>();
            foreach (MemberInfo member in all.Values)
            {
                if (IsFlagName(member, all))
                {
                    continue;
                }

                MemberInfo flagMember;
                XmlMessageMember flag = null;
                if (all.TryGetValue("is" + member.Name + "Set", out flagMember) && IsFlagName(flagMember, all))
                {
                    flag = new XmlMessageMember(flagMember, null);
                }

                members.Add(new XmlMessageMember(member, flag));
            }

            return members;
        }

        private static bool IsFlagName(MemberInfo member, Dictionary<string, MemberInfo> all)
        {
            Type memberType = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
            string name = member.Name;
            return memberType == typeof(bool) && name.Length > 5 && name.StartsWith("is", StringComparison.Ordinal) &&
                name.EndsWith("Set", StringComparison.Ordinal) && all.ContainsKey(name.Substring(2, name.Length - 5));
        }

        /// <summary>
        /// Strings, numbers, bools and enums: written as attributes.
        /// </summary>
        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        /// <summary>
        /// The item type when the type is a List&lt;T&gt; (or another generic IList), else null.
        /// </summary>
        public static Type GetListItemType(Type type)
        {
            if (type.IsGenericType && typeof(IList).IsAssignableFrom(type) && type.GetGenericArguments().Length == 1)
            {
                return type.GetGenericArguments()[0];
            }

            return null;
        }

        public static string ToText(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }

            if (value is Enum)
            {
                return value.ToString();
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the text into the simple type; throws FormatException, OverflowException or
        /// ArgumentException when it cannot.
        /// </summary>
        public static object FromText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
            {
                return text;
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }

            if (type == typeof(bool))
            {
                string trimmed = text.Trim();
                if (trimmed == "1" || trimmed == "0")
                {
                    return trimmed == "1";
                }

                return bool.Parse(trimmed);
            }

            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
