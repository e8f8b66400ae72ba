/*
 * Holds one FilterParameter per array index and the electrode panel layout, and reads them back
 * from XML.
 */
using System.Collections.Generic;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using BranelorUserControls;
using CaldaNor;
using LorreNia.BranelorFilterInstrument;
using YAXLib;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Settings of the filter instrument: the filter per array and its electrode panel.
    /// </summary>
    public class FilterSettings : InstrumentSettings
    {
        /// <summary>
        /// Starts with one entry under key 0, so the fallback to the first entry in
        /// GetFilterParameter finds one.
        /// </summary>
        public Dictionary<int, FilterParameter> FilterParameters { get; set; } = new Dictionary<int, FilterParameter> { { 0, new FilterParameter() } };

        public MultiwellLayoutSettings MultiwellLayoutSettings { get; set; } = new MultiwellLayoutSettings();

        public static ResultTuple FromXmlString(string xmlString, out FilterSettings settings)
        {
            // With ThrowErrorsOnly, serialization errors throw.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }
    }
}
