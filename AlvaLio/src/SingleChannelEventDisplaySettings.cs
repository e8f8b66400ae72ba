/*
 * Holds the saved time-window setting for the single-channel event view and converts it to and
 * from XML with YaxSerialization. LoadFromXmlString parses a wrapped document and copies only
 * TimeResolutionInterval into this instance.
 */
using CaldaNor;
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using System.Xml.Linq;
using YAXLib;

namespace AlvaLio
{
    public class SingleChannelEventDisplaySettings : ViewSettings
    {
        public LongTimeResolutionInterval TimeResolutionInterval { get; set; }

        public SingleChannelEventDisplaySettings()
        {
            Version = 1;
        }

        /// <summary>
        /// The view model calls this before it reads the interval, so it never reads a null
        /// interval.
        /// </summary>
        public void SetDefaultValuesIfNull()
        {
            if (TimeResolutionInterval == null)
                TimeResolutionInterval = new LongTimeResolutionInterval();
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static ResultTuple FromXmlString(string xmlString, out SingleChannelEventDisplaySettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public ResultTuple LoadFromXmlString(string xmlString)
        {
            // The outer element is dropped and only its first child node is deserialized. On a
            // failed result the current interval is left unchanged.
            ResultTuple result = FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out var singleChannelEventDisplaySettings);

            if (result.IsOK())
            {
                TimeResolutionInterval = singleChannelEventDisplaySettings.TimeResolutionInterval;
            }

            return result;
        }
    }
}
