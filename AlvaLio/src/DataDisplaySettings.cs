using CaldaNor;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using System.Xml.Linq;

namespace AlvaLio
{
  /// <summary>
  /// OverviewDisplay und ZoomDisplay Settings Klasse für ein Channel
  /// </summary>
  public class DataDisplaySettings : OverviewZoomDisplaySettings
  {
    /// <summary>
    /// Initialisiert eine Instanz der <c> DataDisplaySettings </c> Klasse
    /// </summary>
    public DataDisplaySettings()
    {
      // Version stored with the serialized settings to identify the format.
      this.Version = 1;
    }

    /// <summary>
    /// serialisiert die Klasse
    /// </summary>
    /// <returns> serialisierte Klasse </returns>
    public override string GetXmlString()
    {
      return YaxSerialization.ToXmlString<DataDisplaySettings>(this);
    }

    /// <summary>
    /// deserialisiert die Klasse
    /// </summary>
    /// <param name="xmlString"> serialisierte Klasse </param>
    public static ResultTuple FromXmlString(string xmlString, out DataDisplaySettings settings)
    {
      // Warnings and errors are both raised, so malformed XML yields a failure result instead of
      // partially filled settings.
      return YaxSerialization.FromXmlString<DataDisplaySettings>(xmlString, out settings, YAXLib.YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
    }

    /// <summary>
    /// Methode zum Einlesen aus serialisierten XML
    /// </summary>
    /// <returns> CaldaNor.ResultTuple.OK ==> OK; sonst Fehler </returns>
    public ResultTuple LoadFromXmlString(string xmlString)
    {
      DataDisplaySettings dataDisplaySettings;
      // The outer element belongs to the hosting view; only its first child holds these settings,
      // so a root with no children fails here.
      var xElement = XElement.Parse(xmlString); //Rootelement ist das von dem View (zB OverviewDisplay) -> rausschneiden
      ResultTuple result = FromXmlString(xElement.FirstNode.ToString(), out dataDisplaySettings);
      if (result.IsOK())
      {
        // Settings are copied into this instance only on success, leaving the current values
        // untouched otherwise.
        this.SetSettingsFromGivenSettings(dataDisplaySettings);
      }

      return result;
    }
  }
}
