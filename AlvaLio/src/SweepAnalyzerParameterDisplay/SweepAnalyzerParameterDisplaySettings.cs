/*
 * Persisted view settings for the sweep analyzer parameter display: for each quantity, one
 * resolution interval for the overview chart and one for the zoom chart. They are written to and
 * read from XML through YaxSerialization. Loading parses a wrapper element and deserializes its
 * first child into a fresh instance. It then copies that instance's interval references into this
 * one. Intervals absent from the XML can remain null; SetDefaultValuesIfNull replaces any null
 * interval with a default-constructed one.
 */
using CaldaNor;
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using System;
using System.Linq;
using YAXLib;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
  public class SweepAnalyzerParameterDisplaySettings : ViewSettings
  {
    #region Public properties
    public VoltageResolutionInterval OverviewVoltageResolution { get; set; }

    public VoltageResolutionInterval ZoomVoltageResolution { get; set; }

    public TimeResolutionInterval OverviewTimeResolution { get; set; }

    public TimeResolutionInterval ZoomTimeResolution { get; set; }

    public VoltagePerTimeResolutionInterval OverviewVoltagePerTimeResolution { get; set; }

    public VoltagePerTimeResolutionInterval ZoomVoltagePerTimeResolution { get; set; }

    /// <summary>
    /// For these four properties a missing element is ignored and the property stays null, so XML
    /// written without them still loads.
    /// </summary>
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
    public VoltageMultipleTimeResolutionInterval OverviewVoltageMultipleTimeResolution { get; set; }

    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
    public VoltageMultipleTimeResolutionInterval ZoomVoltageMultipleTimeResolution { get; set; }

    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
    public DimensionlessResolutionInterval OverviewDimensionlessResolution { get; set; }

    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
    public DimensionlessResolutionInterval ZoomDimensionlessResolution { get; set; }

    public LongTimeResolutionInterval OverviewXTimeResolution { get; set; }

    public LongTimeResolutionInterval ZoomXTimeResolution { get; set; }
    #endregion Public properties

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public SweepAnalyzerParameterDisplaySettings()
    {
      Version = 1;
    }
    #region Public methods

    /// <summary>
    /// Returns the view settings as a XML string.
    /// </summary>
    /// <returns></returns>
    public override string GetXmlString()
    {
      return YaxSerialization.ToXmlString(this);
    }

    /// <summary>
    /// Converts a XML string to view settings.
    /// </summary>
    /// <param name="xmlString">The XML string.</param>
    /// <param name="settings">The settings.</param>
    /// <returns></returns>
    public static ResultTuple FromXmlString(string xmlString, out SweepAnalyzerParameterDisplaySettings settings)
    {
      // The ThrowWarningsAndErrors policy is passed to the deserializer. The outcome comes back as
      // a ResultTuple, and the settings object is returned through the out parameter.
      return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
    }

    /// <summary>
    /// Reads the settings from the XML string and stores them in this instance.
    /// </summary>
    /// <param name="xmlString">The XML string.</param>
    /// <returns></returns>
    public ResultTuple LoadFromXmlString(string xmlString)
    {
      // XElement.Parse throws on malformed XML. That exception is not caught here, while
      // deserialization problems are reported through the returned result.
      System.Xml.Linq.XElement rootElem = System.Xml.Linq.XElement.Parse(xmlString);

      // Only the first child node of the root is deserialized, so the settings must sit inside one
      // outer element. A root with no child nodes makes FirstNode null, and the ToString call then
      // throws.
      ResultTuple result = FromXmlString(rootElem.FirstNode.ToString(), out SweepAnalyzerParameterDisplaySettings spuStimDisplaySettings);
      // On a failed result this instance is left unchanged.
      if(!result.IsOK())
        return result;
      // Properties missing from the loaded XML are copied as null too, overwriting current values;
      // SetDefaultValuesIfNull can then refill them.
      SetSettingsFromGivenSettings(spuStimDisplaySettings);
      return result;
    }

    /// <summary>
    /// Only null properties are replaced; existing intervals keep their selected entry.
    /// </summary>
    public virtual void SetDefaultValuesIfNull()
    {
      if(OverviewVoltageResolution == null)
        OverviewVoltageResolution = new VoltageResolutionInterval();
      if(ZoomVoltageResolution == null)
        ZoomVoltageResolution = new VoltageResolutionInterval();
      if(OverviewTimeResolution == null)
        OverviewTimeResolution = new TimeResolutionInterval();
      if(ZoomTimeResolution == null)
        ZoomTimeResolution = new TimeResolutionInterval();
      if(OverviewVoltagePerTimeResolution == null)
        OverviewVoltagePerTimeResolution = new VoltagePerTimeResolutionInterval();
      if(ZoomVoltagePerTimeResolution == null)
        ZoomVoltagePerTimeResolution = new VoltagePerTimeResolutionInterval();
      if(OverviewDimensionlessResolution == null)
        OverviewDimensionlessResolution = new DimensionlessResolutionInterval();
      if(ZoomDimensionlessResolution == null)
        ZoomDimensionlessResolution = new DimensionlessResolutionInterval();
      if(OverviewVoltageMultipleTimeResolution == null)
        OverviewVoltageMultipleTimeResolution = new VoltageMultipleTimeResolutionInterval();
      if(ZoomVoltageMultipleTimeResolution == null)
        ZoomVoltageMultipleTimeResolution = new VoltageMultipleTimeResolutionInterval();
      if(OverviewXTimeResolution == null)
        OverviewXTimeResolution = new LongTimeResolutionInterval();
      if(ZoomXTimeResolution == null)
        ZoomXTimeResolution = new LongTimeResolutionInterval();
    }
    /// <summary>
    /// Copies all scales, and copies them by reference, so both settings
    /// objects then share the same interval objects.
    /// </summary>
    public virtual void SetSettingsFromGivenSettings(SweepAnalyzerParameterDisplaySettings sweepAnalyzerParameterDisplaySettings)
    {
      // Since references are shared, stepping an interval of the source afterwards, for example
      // with ++, moves the same interval here.
      OverviewVoltageResolution = sweepAnalyzerParameterDisplaySettings.OverviewVoltageResolution;
      ZoomVoltageResolution = sweepAnalyzerParameterDisplaySettings.ZoomVoltageResolution;
      OverviewXTimeResolution = sweepAnalyzerParameterDisplaySettings.OverviewXTimeResolution ;
      ZoomXTimeResolution = sweepAnalyzerParameterDisplaySettings.ZoomXTimeResolution;
      OverviewTimeResolution = sweepAnalyzerParameterDisplaySettings.OverviewTimeResolution;
      ZoomTimeResolution = sweepAnalyzerParameterDisplaySettings.ZoomTimeResolution;
      OverviewVoltagePerTimeResolution = sweepAnalyzerParameterDisplaySettings.OverviewVoltagePerTimeResolution;
      ZoomVoltagePerTimeResolution = sweepAnalyzerParameterDisplaySettings.ZoomVoltagePerTimeResolution;
      OverviewVoltageMultipleTimeResolution = sweepAnalyzerParameterDisplaySettings.OverviewVoltageMultipleTimeResolution;
      ZoomVoltageMultipleTimeResolution = sweepAnalyzerParameterDisplaySettings.ZoomVoltageMultipleTimeResolution;
      OverviewDimensionlessResolution = sweepAnalyzerParameterDisplaySettings.OverviewDimensionlessResolution;
      ZoomDimensionlessResolution = sweepAnalyzerParameterDisplaySettings.ZoomDimensionlessResolution;
    }

    #endregion
  }
}
