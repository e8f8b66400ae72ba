// Stand-in for the missing BranelorSDK library: only the members this program calls.
using System;
using CaldaNor;
using YAXLib;

namespace BranelorSDK.Utilities
{
    /// <summary>
    /// Settings to and from XML with the YAX serializer; failures come back as a failed ResultTuple.
    /// </summary>
    public static class YaxSerialization
    {
        /// <summary>
        /// The XML of an object, laid out by the object's own type.
        /// </summary>
        public static string ToXmlString(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            return new YAXSerializer(obj.GetType()).Serialize(obj);
        }

        /// <summary>
        /// The XML of an object, laid out by <typeparamref name="T"/>.
        /// </summary>
        public static string ToXmlString<T>(this T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            return new YAXSerializer(typeof(T)).Serialize(obj);
        }

        /// <summary>
        /// Reads an object of type <typeparamref name="T"/>; warnings and errors fail the read.
        /// </summary>
        public static ResultTuple FromXmlString<T>(string xmlString, out T settings)
        {
            return FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Reads an object of type <typeparamref name="T"/>. What the policy lets pass is ignored; on
        /// failure <paramref name="settings"/> is the default of T and the result carries the message.
        /// </summary>
        public static ResultTuple FromXmlString<T>(string xmlString, out T settings, YAXExceptionHandlingPolicies policy)
        {
            settings = default(T);
            if (string.IsNullOrWhiteSpace(xmlString))
            {
                return ResultTuple.CreateFailTuple($"No XML to read {typeof(T).Name} from");
            }
            try
            {
                var serializer = new YAXSerializer(typeof(T), policy);
                object value = serializer.Deserialize(xmlString);
                if (!(value is T typed))
                {
                    return ResultTuple.CreateFailTuple($"The XML holds no {typeof(T).Name}");
                }
                settings = typed;
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple($"Reading {typeof(T).Name} failed: {ex.Message}");
            }
        }
    }
}
