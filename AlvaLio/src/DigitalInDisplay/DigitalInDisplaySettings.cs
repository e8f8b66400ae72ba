/*
 * Holds the digital input display's time resolution and moves it to and from XML through YAXLib.
 * The constructor only sets Version. TimeResolutionInterval therefore stays null until
 * SetDefaultValuesIfNull or LoadFromXmlString fills it.
 */
using System;
using System.Xml.Linq;
using CaldaNor;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.DigitalInDisplay
{
  public class DigitalInDisplaySettings : ViewSettings
  {
    public DigitalInDisplaySettings()
    {
      Version = 1;
    }

    public TimeResolutionInterval TimeResolutionInterval { get; set; }

    public void SetDefaultValuesIfNull()
    {
      if (TimeResolutionInterval == null)
        TimeResolutionInterval = new TimeResolutionInterval(10, 60, false);
    }

    public override string GetXmlString()
    {
      return YaxSerialization.ToXmlString(this);
    }

    public static ResultTuple FromXmlString(string xmlString, out DigitalInDisplaySettings settings)
    {
      return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
    }

    public ResultTuple LoadFromXmlString(string xmlString)
    {
      // The outer element is parsed, and only its first child node's XML is deserialized. The
      // settings must therefore sit as the first node inside a wrapper element.
      var resultTuple = FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out var settings);

      if (resultTuple.IsOK())
        TimeResolutionInterval = settings.TimeResolutionInterval;

      return resultTuple;
    }
  }
}
