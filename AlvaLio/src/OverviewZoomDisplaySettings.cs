using System.Diagnostics.CodeAnalysis;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;

namespace AlvaLio
{
  /// <summary>
  /// OverviewDisplay und ZoomDisplay Settings Abstrakte Klasse für ein Channel
  /// </summary>
  [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "//This class is used via deserialization.")]
  public abstract class OverviewZoomDisplaySettings : ViewSettings
  {
    #region Constants

    /// <summary>
    /// Upper time limit used when the caller gives none.
    /// </summary>
    private const int DefaultMaxSecondsLimit = 60;

    #endregion


    #region Properties

    public TimeResolutionInterval OverviewDisplayTimeResolutionInterval { get; set; }

    public VoltageResolutionInterval OverviewDisplayVoltageResolutionInterval { get; set; }

    public TimeResolutionInterval ZoomDisplayTimeResolutionInterval { get; set; }

    public VoltageResolutionInterval ZoomDisplayVoltageResolutionInterval { get; set; }

    #endregion

    /// <summary>
    /// Initialisiert eine Instanz der <c> OverviewZoomDisplaySettings </c> Klasse
    /// </summary>
    protected OverviewZoomDisplaySettings()
    {
    }

    /// <summary>
    /// Setzt die Time-/VoltageResolution auf Standardwert, falls null
    /// </summary>
    /// <param name="maxSecondsLimit"> Neue obere Grenze für 0-Werte, sonst Standardwert </param>
    /// <param name="testMode"> für Testmode -- verringert Auswahl </param>
    public virtual void SetDefaultValuesIfNull(int maxSecondsLimit, bool testMode)
    {
      // Deserialized settings may lack any of the four intervals; each missing one is filled
      // independently, so present values are kept.
      if (OverviewDisplayTimeResolutionInterval == null)
      {
        OverviewDisplayTimeResolutionInterval = new TimeResolutionInterval(maxSecondsLimit, testMode);
      }

      if (OverviewDisplayVoltageResolutionInterval == null)
      {
        OverviewDisplayVoltageResolutionInterval = new VoltageResolutionInterval();
      }

      if (ZoomDisplayTimeResolutionInterval == null)
      {
        ZoomDisplayTimeResolutionInterval = new TimeResolutionInterval(maxSecondsLimit, testMode);
      }

      if (ZoomDisplayVoltageResolutionInterval == null)
      {
        ZoomDisplayVoltageResolutionInterval = new VoltageResolutionInterval();
      }
    }

    /// <summary>
    /// Setzt die Time-/VoltageResolution auf Standardwert, falls null
    /// </summary>
    /// <param name="testMode"> für Testmode -- verringert Auswahl </param>
    public virtual void SetDefaultValuesIfNull(bool testMode)
    {
      // Same as the overload above but with the 60 s default limit.
      if (OverviewDisplayTimeResolutionInterval == null)
      {
        OverviewDisplayTimeResolutionInterval = new TimeResolutionInterval(DefaultMaxSecondsLimit, testMode);
      }

      if (OverviewDisplayVoltageResolutionInterval == null)
      {
        OverviewDisplayVoltageResolutionInterval = new VoltageResolutionInterval();
      }

      if (ZoomDisplayTimeResolutionInterval == null)
      {
        ZoomDisplayTimeResolutionInterval = new TimeResolutionInterval(DefaultMaxSecondsLimit, testMode);
      }

      if (ZoomDisplayVoltageResolutionInterval == null)
      {
        ZoomDisplayVoltageResolutionInterval = new VoltageResolutionInterval();
      }
    }

    /// <summary>
    /// Sets the settings from given settings neuen Settings
    /// </summary>
    /// <param name="overviewZoomDisplaySettings"></param>
    public virtual void SetSettingsFromGivenSettings(OverviewZoomDisplaySettings overviewZoomDisplaySettings)
    {
      // References are shared with the source, not copied, so later changes to either object's
      // intervals affect both.
      this.OverviewDisplayTimeResolutionInterval = overviewZoomDisplaySettings.OverviewDisplayTimeResolutionInterval;
      this.OverviewDisplayVoltageResolutionInterval = overviewZoomDisplaySettings.OverviewDisplayVoltageResolutionInterval;
      this.ZoomDisplayTimeResolutionInterval = overviewZoomDisplaySettings.ZoomDisplayTimeResolutionInterval;
      this.ZoomDisplayVoltageResolutionInterval = overviewZoomDisplaySettings.ZoomDisplayVoltageResolutionInterval;
    }
  }
}
