using AlvaLio.BurstAnalyzerParameterDisplay;
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.NetworkBurstAnalyzerParameterDisplay
{
  /// <summary>
  /// Network Burst Analysis Parameter Displayssettings class.
  /// </summary>
  public class NetworkBurstAnalyzerParameterDisplaySettings : ViewSettings
  {
    /// <summary>
    /// Gets or sets the time X resolution.
    /// </summary>
    public LongTimeResolutionInterval XTimeResolution { get; set; }
    /// <summary>
    /// Gets or sets the time resolution.
    /// </summary>
    public TimeResolutionInterval TimeResolution { get; set; }
    /// <summary>
    /// Gets or sets the number resolution.
    /// </summary>
    public NumberResolutionInterval NumberResolution { get; set; }
    /// <summary>
    /// Gets or sets the frequency resolution.
    /// </summary>
    public FrequencyResolutionInterval FrequencyResolution { get; set; }
    /// <summary>
    /// Gets or sets the time resolution.
    /// </summary>
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
    public TimeIbiResolutionInterval TimeIbiResolution { get; set; }

    /// <summary>
    /// Initializes a new instance of the 
    /// <see cref="NetworkBurstAnalyzerParameterDisplaySettings"/> class.
    /// </summary>
    public NetworkBurstAnalyzerParameterDisplaySettings()
    {
      // Every new instance starts at Version 2 with all five resolutions non-null.
      Version = 2;
      this.SetDefaultValuesIfNull();
    }

    /// <summary>
    /// Gets the xml string.
    /// </summary>
    /// <returns>The xml string.</returns>
    public override string GetXmlString()
    {
      return YaxSerialization.ToXmlString(this);
    }

    /// <summary>
    /// Sets the default values if null.
    /// </summary>
    public void SetDefaultValuesIfNull()
    {
      // Only null properties are filled and existing values are kept. This covers a missing
      // TimeIbiResolution element, which the attribute lets deserialization leave null instead of
      // failing.
      if (this.XTimeResolution == null)
        this.XTimeResolution = new LongTimeResolutionInterval();
      if (this.TimeResolution == null)
        this.TimeResolution = new TimeResolutionInterval();
      if (this.NumberResolution == null)
        this.NumberResolution = new NumberResolutionInterval();
      // The frequency default is built with 100, while the other resolutions use their
      // parameterless constructors.
      if (FrequencyResolution == null)
        this.FrequencyResolution = new FrequencyResolutionInterval(100);
      if (TimeIbiResolution == null)
        this.TimeIbiResolution = new TimeIbiResolutionInterval();
    }
  }
}
