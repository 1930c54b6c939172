using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XmlManagedMsg
{
    /// <summary>
    /// Reads XML written by XMLEncoder (or in its form) back into message objects.
    /// </summary>
    public static class XMLDecoder
    {
        private static readonly Dictionary<string, int> tagTypes = new Dictionary<string, int>
        {
            { "Endeavour_Notification_LiveFeedsList", TagTypes.Endeavour_Notification_LiveFeedsList },
        };

        /// <summary>
        /// Fills target from the xml and returns it. The root's name is not checked and unknown
        /// names are ignored; a value that does not parse leaves its member as it was. Returns null
        /// when the text is empty or not XML, or target is null.
        /// </summary>
        public static object ReadXml(string xml, object target)
        {
            if (string.IsNullOrWhiteSpace(xml) || target == null)
            {
                return null;
            }

            XElement root;
            try
            {
                // A DTD is refused, as XmlReader's defaults do.
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    root = XElement.Load(reader);
                }
            }
            catch (XmlException)
            {
                return null;
            }

            Fill(root, target);
            return target;
        }

        /// <summary>
        /// The TagTypes constant naming the root element of the xml; 0 when the root is not one of
        /// them or the text is not XML.
        /// </summary>
        public static int getTagType(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return 0;
            }

            try
            {
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    int tagType;
                    if (reader.MoveToContent() == XmlNodeType.Element && tagTypes.TryGetValue(reader.Name, out tagType))
                    {
                        return tagType;
                    }
                }
            }
            catch (XmlException)
            {
            }

            return 0;
        }

        private static void Fill(XElement element, object target)
        {
            foreach (XmlMessageMember member in XmlMessageMember.GetMembers(target.GetType()))
            {
                if (!member.CanWrite)
                {
                    continue;
                }

                if (XmlMessageMember.IsSimple(member.Type))
                {
                    XAttribute attribute = element.Attribute(member.Name);
                    object value;
                    if (attribute != null && TryParse(attribute.Value, member.Type, out value))
                    {
                        member.SetValue(target, value);
                    }

                    continue;
                }

                List<XElement> children = element.Elements(member.Name).ToList();
                if (children.Count == 0)
                {
                    continue;
                }

                Type itemType = XmlMessageMember.GetListItemType(member.Type);
                if (itemType != null)
                {
                    var list = (IList)Activator.CreateInstance(member.Type);
                    foreach (XElement child in children)
                    {
                        object item;
                        if (TryRead(child, itemType, out item))
                        {
                            list.Add(item);
                        }
                    }

                    member.SetValue(target, list);
                }
                else
                {
                    object value;
                    if (TryRead(children[0], member.Type, out value))
                    {
                        member.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one element as a value of the type: a simple type from its "val" attribute, a
        /// class by creating it and filling it.
        /// </summary>
        private static bool TryRead(XElement element, Type type, out object value)
        {
            value = null;
            if (XmlMessageMember.IsSimple(type))
            {
                XAttribute attribute = element.Attribute("val");
                return attribute != null && TryParse(attribute.Value, type, out value);
            }

            if (type.IsAbstract || type.IsInterface)
            {
                return false;
            }

            value = Activator.CreateInstance(type);
            Fill(element, value);
            return true;
        }

        private static bool TryParse(string text, Type type, out object value)
        {
            try
            {
                value = XmlMessageMember.FromText(text, type);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                value = null;
                return false;
            }
        }
    }
}
