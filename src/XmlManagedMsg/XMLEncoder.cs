using System;
using System.Collections;
using System.Reflection;
using System.Xml.Linq;

namespace XmlManagedMsg
{
    /// <summary>
    /// Writes a message object as XML. The root is Namespace_ClassName of the object's runtime
    /// type (or its XmlRootName); simple members are attributes, class members child elements,
    /// and a list one child element per item, all named after the member. Simple list items keep
    /// their value in the attribute "val". Null members and members whose is&lt;Name&gt;Set flag
    /// is false are left out.
    /// </summary>
    public static class XMLEncoder
    {
        public static string encode(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            XElement root = ToElement(GetRootName(obj.GetType()), obj);
            return root.ToString(SaveOptions.DisableFormatting);
        }

        private static string GetRootName(Type type)
        {
            var rootName = type.GetCustomAttribute<XmlRootNameAttribute>(false);
            if (rootName != null)
            {
                return rootName.Name;
            }

            return string.IsNullOrEmpty(type.Namespace) ? type.Name : type.Namespace + "_" + type.Name;
        }

        private static XElement ToElement(string name, object obj)
        {
            var element = new XElement(name);
            foreach (XmlMessageMember member in XmlMessageMember.GetMembers(obj.GetType()))
            {
                if (!member.CanRead || !member.IsSet(obj))
                {
                    continue;
                }

                object value = member.GetValue(obj);
                if (value == null)
                {
                    continue;
                }

                Type valueType = value.GetType();
                if (XmlMessageMember.IsSimple(valueType))
                {
                    element.SetAttributeValue(member.Name, XmlMessageMember.ToText(value));
                }
                else if (XmlMessageMember.GetListItemType(valueType) != null)
                {
                    foreach (object item in (IList)value)
                    {
                        if (item == null)
                        {
                            continue;
                        }

                        if (XmlMessageMember.IsSimple(item.GetType()))
                        {
                            element.Add(new XElement(member.Name, new XAttribute("val", XmlMessageMember.ToText(item))));
                        }
                        else
                        {
                            element.Add(ToElement(member.Name, item));
                        }
                    }
                }
                else
                {
                    element.Add(ToElement(member.Name, value));
                }
            }

            return element;
        }
    }
}
