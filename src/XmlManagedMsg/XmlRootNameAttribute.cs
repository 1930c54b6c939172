using System;

namespace XmlManagedMsg
{
    /// <summary>
    /// Gives the root element name XMLEncoder writes for a class, in place of the default
    /// Namespace_ClassName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XmlRootNameAttribute : Attribute
    {
        public XmlRootNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
