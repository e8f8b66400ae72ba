/*
 * Holds the digital output generator display's time resolution and moves it to and from XML
 * through YAXLib. The constructor fills a default interval at once, so a new instance never starts
 * with it null.
 */
using System.Xml.Linq;
using CaldaNor;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.DigitalOutGeneratorDisplay
{
  public class DigitalOutGeneratorDisplaySettings : ViewSettings
  {
    public DigitalOutGeneratorDisplaySettings()
    {
      Version = 1;
      SetDefaultValuesIfNull();
    }

    public TimeResolutionInterval TimeResolutionInterval { get; set; }

    public void SetDefaultValuesIfNull()
    {
      if (TimeResolutionInterval == null)
        TimeResolutionInterval = new TimeResolutionInterval(60, 18000, false);
    }

    public override string GetXmlString()
    {
      return YaxSerialization.ToXmlString(this);
    }

    public static ResultTuple FromXmlString(string xmlString, out DigitalOutGeneratorDisplaySettings settings)
    {
      return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
    }

    public ResultTuple LoadFromXmlString(string xmlString)
    {
      // Only the first child node of the outer element is deserialized. On a failed result the
      // current interval is kept, and only TimeResolutionInterval is copied from the loaded
      // object.
      var resultTuple = FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out var settings);

      if (resultTuple.IsOK())
        TimeResolutionInterval = settings.TimeResolutionInterval;

      return resultTuple;
    }
  }
}
