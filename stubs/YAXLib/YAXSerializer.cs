// Stand-in for the missing YAXLib library: only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using YAXLib.Serializers.ValueSerializers;

namespace YAXLib
{
    /// <summary>
    /// Writes an object of the given type to XML and reads it back.
    /// The root element carries the type's name; every public instance property with a getter and a
    /// setter (of any visibility) becomes a child element named after the property, unless it has
    /// <see cref="YAXDontSerializeAttribute"/>. Simple values are written as invariant-culture text,
    /// collections (arrays, lists) as one child element per item, dictionaries as one child element
    /// per pair, other objects by their properties in turn. A null value is an element with xsi:nil.
    /// Reading creates the object with its parameterless constructor (public or not) and sets each
    /// property found; a missing element is reported as set by <see cref="YAXErrorIfMissedAttribute"/>
    /// (an error if the property has none) and the property then gets the attribute's default value,
    /// or keeps the value the constructor gave it.
    /// </summary>
    public class YAXSerializer
    {
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Holds the type name of a value whose member type is abstract, an interface or object.
        /// </summary>
        private static readonly XNamespace TypeNs = "urn:yaxlib-standin";

        private readonly Type type;
        private readonly YAXExceptionHandlingPolicies exceptionPolicy;
        private readonly List<string> parsingErrors = new List<string>();

        /// <summary>
        /// The objects whose properties are being written, outermost first, to stop on cycles.
        /// </summary>
        private readonly List<object> writing = new List<object>();

        public YAXSerializer(Type type) : this(type, YAXExceptionHandlingPolicies.ThrowErrorsOnly)
        {
        }

        public YAXSerializer(Type type, YAXExceptionHandlingPolicies exceptionPolicy)
        {
            this.type = type ?? throw new ArgumentNullException(nameof(type));
            this.exceptionPolicy = exceptionPolicy;
        }

        /// <summary>
        /// Problems of the last <see cref="Deserialize"/> that did not throw (warnings and errors the
        /// policy lets pass), one message each; ignored ones are not listed.
        /// </summary>
        public IReadOnlyList<string> ParsingErrors => parsingErrors;

        /// <summary>
        /// Returns the XML of <paramref name="obj"/>, laid out by the serializer's type (a derived
        /// object is written with the base type's properties only).
        /// </summary>
        public string Serialize(object obj)
        {
            writing.Clear();
            XElement root = WriteValue(ElementNameOf(type), type, obj, null);
            if (root.DescendantsAndSelf().Attributes().Any(a => a.Name.Namespace == Xsi))
            {
                root.Add(new XAttribute(XNamespace.Xmlns + "xsi", Xsi.NamespaceName));
            }
            if (root.DescendantsAndSelf().Attributes().Any(a => a.Name.Namespace == TypeNs))
            {
                root.Add(new XAttribute(XNamespace.Xmlns + "yax", TypeNs.NamespaceName));
            }
            return root.ToString();
        }

        /// <summary>
        /// Reads an object of the serializer's type from <paramref name="input"/>. Throws XmlException
        /// on text that is not XML, and on the problems the policy makes throw.
        /// </summary>
        public object Deserialize(string input)
        {
            parsingErrors.Clear();
            // The root element's name is not checked: a base class may have written it under its own name.
            XElement root = XElement.Parse(input, LoadOptions.SetLineInfo);
            return ReadValue(root, type, null);
        }

        #region Writing

        private XElement WriteValue(XName name, Type declaredType, object value, PropertyInfo property)
        {
            var element = new XElement(name);
            if (value == null)
            {
                element.Add(new XAttribute(Xsi + "nil", "true"));
                return element;
            }

            Type layout = declaredType;
            if (NeedsRealType(declaredType, value.GetType()))
            {
                layout = value.GetType();
                element.Add(new XAttribute(TypeNs + "type", layout.FullName + ", " + layout.Assembly.GetName().Name));
            }

            if (SimpleValueSerializer.IsSimple(layout))
            {
                element.Value = SimpleValueSerializer.ToText(value);
            }
            else if (IsDictionary(layout, out Type keyType, out Type valueType))
            {
                WriteDictionary(element, (IDictionary)value, keyType, valueType, GetAttribute<YAXDictionaryAttribute>(property));
            }
            else if (IsCollection(layout, out Type itemType))
            {
                string itemName = GetAttribute<YAXCollectionAttribute>(property)?.EachElementName ?? ElementNameOf(itemType);
                foreach (object item in (IEnumerable)value)
                {
                    element.Add(WriteValue(itemName, itemType, item, null));
                }
            }
            else
            {
                if (writing.Any(o => ReferenceEquals(o, value)))
                {
                    throw new InvalidOperationException($"'{name.LocalName}' refers back to an object that is being written.");
                }
                writing.Add(value);
                foreach (PropertyInfo member in SerializableProperties(layout))
                {
                    element.Add(WriteValue(MemberName(member), member.PropertyType, member.GetValue(value), member));
                }
                writing.RemoveAt(writing.Count - 1);
            }
            return element;
        }

        private void WriteDictionary(XElement element, IDictionary dictionary, Type keyType, Type valueType, YAXDictionaryAttribute layout)
        {
            string pairName = layout?.EachPairName ?? "KeyValuePair";
            string keyName = layout?.KeyName ?? "Key";
            string valueName = layout?.ValueName ?? "Value";
            bool keyAsAttribute = layout != null && layout.SerializeKeyAs == YAXNodeTypes.Attribute && SimpleValueSerializer.IsSimple(keyType);
            bool valueAsAttribute = layout != null && layout.SerializeValueAs == YAXNodeTypes.Attribute && SimpleValueSerializer.IsSimple(valueType);

            foreach (DictionaryEntry entry in dictionary)
            {
                var pair = new XElement(pairName);
                if (keyAsAttribute)
                {
                    pair.Add(new XAttribute(keyName, SimpleValueSerializer.ToText(entry.Key)));
                }
                else
                {
                    pair.Add(WriteValue(keyName, keyType, entry.Key, null));
                }
                if (valueAsAttribute && entry.Value != null)
                {
                    pair.Add(new XAttribute(valueName, SimpleValueSerializer.ToText(entry.Value)));
                }
                else
                {
                    pair.Add(WriteValue(valueName, valueType, entry.Value, null));
                }
                element.Add(pair);
            }
        }

        #endregion

        #region Reading

        private object ReadValue(XElement element, Type declaredType, PropertyInfo property)
        {
            if ((string)element.Attribute(Xsi + "nil") == "true")
            {
                return null;
            }

            Type layout = declaredType;
            string realType = (string)element.Attribute(TypeNs + "type");
            if (realType != null)
            {
                Type found = Type.GetType(realType, false);
                if (found == null || !declaredType.IsAssignableFrom(found))
                {
                    Report(YAXExceptionTypes.Error, element, $"Unknown type '{realType}' for element '{element.Name.LocalName}'.");
                    return null;
                }
                layout = found;
            }

            if (SimpleValueSerializer.IsSimple(layout))
            {
                return ReadSimple(element.Value, layout, element);
            }
            if (IsDictionary(layout, out Type keyType, out Type valueType))
            {
                return ReadDictionary(element, layout, keyType, valueType, GetAttribute<YAXDictionaryAttribute>(property));
            }
            if (IsCollection(layout, out Type itemType))
            {
                return ReadCollection(element, layout, itemType);
            }

            object obj = CreateInstance(layout, element);
            if (obj == null)
            {
                return null;
            }
            foreach (PropertyInfo member in SerializableProperties(layout))
            {
                XElement child = element.Element(MemberName(member));
                if (child == null)
                {
                    ApplyMissing(obj, member, element);
                }
                else
                {
                    member.SetValue(obj, ReadValue(child, member.PropertyType, member));
                }
            }
            return obj;
        }

        private void ApplyMissing(object obj, PropertyInfo member, XElement parent)
        {
            YAXErrorIfMissedAttribute ifMissed = GetAttribute<YAXErrorIfMissedAttribute>(member);
            YAXExceptionTypes severity = ifMissed?.TreatAs ?? YAXExceptionTypes.Error;
            Report(severity, parent, $"Element '{MemberName(member)}' is missing in '{parent.Name.LocalName}'.");
            if (ifMissed != null && ifMissed.HasDefaultValue)
            {
                object value = ifMissed.DefaultValue;
                if (value == null && member.PropertyType.IsValueType && Nullable.GetUnderlyingType(member.PropertyType) == null)
                {
                    value = Activator.CreateInstance(member.PropertyType);
                }
                member.SetValue(obj, SimpleValueSerializer.ChangeType(value, member.PropertyType));
            }
        }

        private object ReadSimple(string text, Type valueType, XElement element)
        {
            try
            {
                return SimpleValueSerializer.FromText(text, valueType);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                Report(YAXExceptionTypes.Error, element, $"'{text}' in '{element.Name.LocalName}' is not a valid {valueType.Name}.");
                return valueType.IsValueType && Nullable.GetUnderlyingType(valueType) == null ? Activator.CreateInstance(valueType) : null;
            }
        }

        private object ReadCollection(XElement element, Type layout, Type itemType)
        {
            var items = new List<object>();
            foreach (XElement child in element.Elements())
            {
                items.Add(ReadValue(child, itemType, null));
            }

            if (layout.IsArray)
            {
                Array array = Array.CreateInstance(itemType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }

            Type concrete = layout.IsInterface ? typeof(List<>).MakeGenericType(itemType) : layout;
            object collection = CreateInstance(concrete, element);
            if (collection == null)
            {
                return null;
            }
            if (collection is IList list)
            {
                foreach (object item in items)
                {
                    list.Add(item);
                }
            }
            else
            {
                MethodInfo add = typeof(ICollection<>).MakeGenericType(itemType).GetMethod("Add");
                foreach (object item in items)
                {
                    add.Invoke(collection, new[] { item });
                }
            }
            return collection;
        }

        private object ReadDictionary(XElement element, Type layout, Type keyType, Type valueType, YAXDictionaryAttribute names)
        {
            string keyName = names?.KeyName ?? "Key";
            string valueName = names?.ValueName ?? "Value";
            Type concrete = layout.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : layout;
            var dictionary = (IDictionary)CreateInstance(concrete, element);
            if (dictionary == null)
            {
                return null;
            }

            foreach (XElement pair in element.Elements())
            {
                object key = ReadPairPart(pair, keyName, keyType);
                object value = ReadPairPart(pair, valueName, valueType);
                if (key == null)
                {
                    Report(YAXExceptionTypes.Error, pair, $"'{pair.Name.LocalName}' has no '{keyName}'.");
                    continue;
                }
                dictionary[key] = value;
            }
            return dictionary;
        }

        /// <summary>
        /// Reads a key or value of a pair, written either as attribute or as child element.
        /// </summary>
        private object ReadPairPart(XElement pair, string name, Type partType)
        {
            XAttribute attribute = pair.Attribute(name);
            if (attribute != null && SimpleValueSerializer.IsSimple(partType))
            {
                return ReadSimple(attribute.Value, partType, pair);
            }
            XElement child = pair.Element(name);
            if (child != null)
            {
                return ReadValue(child, partType, null);
            }
            return null;
        }

        private object CreateInstance(Type layout, XElement element)
        {
            try
            {
                return Activator.CreateInstance(layout, true);
            }
            catch (Exception e) when (e is MissingMethodException || e is MemberAccessException || e is ArgumentException)
            {
                Report(YAXExceptionTypes.Error, element, $"Cannot create {layout.Name} for '{element.Name.LocalName}': {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Lists the problem and throws if the policy says so.
        /// </summary>
        private void Report(YAXExceptionTypes severity, XElement element, string message)
        {
            if (severity == YAXExceptionTypes.Ignore)
            {
                return;
            }
            if (element is IXmlLineInfo lineInfo && lineInfo.HasLineInfo())
            {
                message += $" (line {lineInfo.LineNumber})";
            }
            if (severity == YAXExceptionTypes.Error || exceptionPolicy == YAXExceptionHandlingPolicies.ThrowWarningsAndErrors)
            {
                throw new XmlException(message);
            }
            parsingErrors.Add(severity + ": " + message);
        }

        #endregion

        #region Type layout

        /// <summary>
        /// Public instance properties with a public getter and any setter, without
        /// <see cref="YAXDontSerializeAttribute"/>; the type's own properties first, then those of each
        /// base class (reading sets them in this order, so a derived setting such as a limit is in place
        /// before a base value that depends on it); a hiding or overriding property replaces the base one.
        /// </summary>
        private static List<PropertyInfo> SerializableProperties(Type layout)
        {
            var levels = new List<List<PropertyInfo>>();
            var seen = new HashSet<string>();
            for (Type t = layout; t != null && t != typeof(object); t = t.BaseType)
            {
                var level = new List<PropertyInfo>();
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    MethodInfo getter = p.GetGetMethod();
                    if (getter != null && getter.GetBaseDefinition().DeclaringType != t && p.GetSetMethod(true) == null)
                    {
                        // An override of the getter alone: the base class level holds the setter.
                        continue;
                    }
                    if (!seen.Add(p.Name))
                    {
                        continue;
                    }
                    if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod(true) != null
                        && GetAttribute<YAXDontSerializeAttribute>(p) == null)
                    {
                        level.Add(p);
                    }
                }
                levels.Add(level);
            }
            return levels.SelectMany(l => l).ToList();
        }

        private static string MemberName(PropertyInfo member)
        {
            return GetAttribute<YAXSerializeAsAttribute>(member)?.SerializeAs ?? member.Name;
        }

        private static T GetAttribute<T>(PropertyInfo member) where T : Attribute
        {
            return member == null ? null : (T)Attribute.GetCustomAttribute(member, typeof(T), true);
        }

        private static bool NeedsRealType(Type declaredType, Type actualType)
        {
            return actualType != declaredType && Nullable.GetUnderlyingType(declaredType) != actualType
                && (declaredType.IsAbstract || declaredType.IsInterface || declaredType == typeof(object));
        }

        private static bool IsDictionary(Type t, out Type keyType, out Type valueType)
        {
            Type generic = FindGeneric(t, typeof(IDictionary<,>));
            if (generic != null && (t.IsInterface || typeof(IDictionary).IsAssignableFrom(t)))
            {
                keyType = generic.GetGenericArguments()[0];
                valueType = generic.GetGenericArguments()[1];
                return true;
            }
            keyType = null;
            valueType = null;
            return false;
        }

        private static bool IsCollection(Type t, out Type itemType)
        {
            if (t.IsArray)
            {
                itemType = t.GetElementType();
                return true;
            }
            Type generic = FindGeneric(t, typeof(ICollection<>)) ?? (t.IsInterface ? FindGeneric(t, typeof(IEnumerable<>)) : null);
            itemType = generic?.GetGenericArguments()[0];
            return generic != null;
        }

        private static Type FindGeneric(Type t, Type definition)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == definition)
            {
                return t;
            }
            return t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
        }

        /// <summary>
        /// Element name of a type: its name, for generic types e.g. ListOfRoi, for arrays ArrayOfInt32.
        /// </summary>
        private static string ElementNameOf(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t.IsArray)
            {
                return "ArrayOf" + ElementNameOf(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                string name = t.Name.Substring(0, t.Name.IndexOf('`'));
                return name + "Of" + string.Concat(t.GetGenericArguments().Select(ElementNameOf));
            }
            return t.Name;
        }

        #endregion
    }
}
