// Stand-in for the missing YAXLib library: only the members this program calls.
using System;

namespace YAXLib
{
    /// <summary>
    /// Writes the member under the given element name instead of its own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class YAXSerializeAsAttribute : Attribute
    {
        public YAXSerializeAsAttribute(string serializeAs)
        {
            SerializeAs = serializeAs;
        }

        internal string SerializeAs { get; }
    }

    /// <summary>
    /// The member is neither written nor read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class YAXDontSerializeAttribute : Attribute
    {
    }

    /// <summary>
    /// Layout of a collection member: the item element name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class YAXCollectionAttribute : Attribute
    {
        /// <summary>
        /// Recursive, the only layout there is, writes one child element per item.
        /// </summary>
        public YAXCollectionAttribute(YAXCollectionSerializationTypes serializationType)
        {
        }

        public string EachElementName { get; set; }
    }

    /// <summary>
    /// Layout of a dictionary member: pair, key and value names and whether key and value are attributes or elements.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class YAXDictionaryAttribute : Attribute
    {
        public string EachPairName { get; set; }

        public string KeyName { get; set; }

        public string ValueName { get; set; }

        public YAXNodeTypes SerializeKeyAs { get; set; } = YAXNodeTypes.Element;

        public YAXNodeTypes SerializeValueAs { get; set; } = YAXNodeTypes.Element;
    }

    /// <summary>
    /// What happens when the member's element is missing: the problem is reported with the given
    /// severity and, if a <see cref="DefaultValue"/> was given, the member gets that value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class YAXErrorIfMissedAttribute : Attribute
    {
        private object defaultValue;

        public YAXErrorIfMissedAttribute(YAXExceptionTypes treatAs)
        {
            TreatAs = treatAs;
        }

        internal YAXExceptionTypes TreatAs { get; }

        public object DefaultValue
        {
            get { return defaultValue; }
            set
            {
                defaultValue = value;
                HasDefaultValue = true;
            }
        }

        /// <summary>
        /// True once <see cref="DefaultValue"/> was set, even to null.
        /// </summary>
        internal bool HasDefaultValue { get; private set; }
    }
}
